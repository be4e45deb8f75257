/*
 * Declares the engine's COM interface to the runtime: loading and unloading, recognizing an image
 * handle into a file, memory or a string, and calls that list languages, formats, codes and layout
 * modes along with their display strings. The runtime implements every method by calling into the
 * COM object, so no managed code runs here. Results come back as int return values or through out
 * parameters, and strings cross as BSTRs.
 */
namespace TIGERLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with this Guid binds the declaration to an existing COM interface, so the methods'
    /// declaration order must match its vtable; reordering or inserting members would send calls to
    /// the wrong native method. The DispId values are the IDs used for late-bound calls.
    /// </summary>
    [Guid("229C106F-829F-11D2-BA6E-0000E8D9FDF6"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IRecognition
    {
        /// <summary>
        /// No method uses PreserveSig, so the runtime treats each native return as an HRESULT: a
        /// failing HRESULT throws COMException, and a declared int result is the method's
        /// out-value.
        /// </summary>
        [DispId(0x11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int GetReturnCode();
        /// <summary>
        /// Turns a code given in rc into text; the marshaler converts the returned BSTR into a
        /// managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetReturnString([In] int rc);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x13)]
        int Load();
        [DispId(20), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Unload();
        /// <summary>
        /// Format and code cross as 16-bit shorts here but as ints in XSave and Save, so an int
        /// from EnumFormats or EnumCodes needs an explicit cast to short before it can be passed
        /// in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
        int RecogDIBtoFile([In] int hDIB, [MarshalAs(UnmanagedType.BStr), In] string lpFileName, [In] short shFormat, [In] short shCode);
        /// <summary>
        /// Takes and returns a short, unlike the other enumeration calls, which use int for both.
        /// </summary>
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        short EnumLanguage([In] short PrevLang);
        /// <summary>
        /// The result handle comes back through lphMem as a 32-bit int, separate from the int the
        /// method returns.
        /// </summary>
        [DispId(0x17), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int RecogDIBtoMemory([In] int hDIB, out int lphMem, [In] short Format, [In] short Code);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)]
        int RecogClipboard();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x19)]
        int XOpen([In] int hDIB, [MarshalAs(UnmanagedType.BStr), In] string FileName);
        [DispId(0x1a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int XClose();
        /// <summary>
        /// bThread and context are plain ints, and context has the same type as the Context
        /// argument carried by the EndThread event.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1b)]
        int XRecognition([In] int bThread, [In] int context);
        [DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int XSave([MarshalAs(UnmanagedType.BStr), In] string FileName, [In] int Format, [In] int Code);
        [DispId(0x1d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int XPageAnalysis();
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        string GetLanguageString([In] int Code);
        /// <summary>
        /// Like EnumFormatMode, EnumTableMode and EnumPictureMode, it takes one earlier value in
        /// and returns one value out, both as int.
        /// </summary>
        [DispId(0x1f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int EnumFormats([In] int prev);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x20)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFormatString([In] int Code);
        /// <summary>
        /// The only enumeration that also takes a format value besides the earlier one.
        /// </summary>
        [DispId(0x21), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int EnumCodes([In] int Format, [In] int prev);
        [DispId(0x22), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCodeString([In] int Code);
        [DispId(0x26), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVersion();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40)]
        int EnumFormatMode([In] int nPrev);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x29)]
        int EnumTableMode([In] int nPrev);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2a)]
        int EnumPictureMode([In] int nPrev);
        [DispId(0x2b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFormatModeString([In] int nMode);
        [DispId(0x2c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPictureModeString([In] int nMode);
        [DispId(0x2d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTableModeString([In] int nMode);
        /// <summary>
        /// Returns three values through out parameters: a handle in phDIB plus x0 and y0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2e)]
        int XGetRotateDIB(out int phDIB, out int x0, out int y0);
        [DispId(0x30), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetPageSize([In] int width, [In] int height);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x31)]
        void RenameImageFile([MarshalAs(UnmanagedType.BStr), In] string name);
        /// <summary>
        /// Edges go in left, top, right, bottom order, the same order in which XGetTemplate returns
        /// them.
        /// </summary>
        [DispId(50), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int XSetTemplate([In] int nLeft, [In] int nTop, [In] int nRight, [In] int nBottom);
        /// <summary>
        /// bAppend crosses as an int rather than a marshaled bool; hEdPage is the same int handle
        /// that SaveToBSTR and DeleteEdPage take.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x35)]
        int Save([In] int hEdPage, [MarshalAs(UnmanagedType.BStr), In] string FileName, [In] int Format, [In] int Code, [In] int bAppend);
        /// <summary>
        /// The marshaler converts the out BSTR into a managed string and frees the native string.
        /// </summary>
        [DispId(0x36), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int SaveToBSTR([In] int hEdPage, [In] int Format, [In] int Code, [MarshalAs(UnmanagedType.BStr)] out string lpbstr);
        [DispId(0x37), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DeleteEdPage([In] int hEdPage);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x38)]
        int SetSpecialProject([In] int nSpecPrj);
        [DispId(0x39), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int XGetTemplate(out int lpnLeft, out int lpnTop, out int lpnRight, out int lpnBottom);
        /// <summary>
        /// Appended after XGetTemplate so that no earlier vtable slot moves: the language code to
        /// recognize in, and the character written where a character cannot be read.
        /// </summary>
        [DispId(0x3a)]
        short Language { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3a)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3a)] set; }
        [DispId(0x3b)]
        short UnrecogChar { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3b)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3b)] set; }
    }
}
