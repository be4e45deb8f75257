/*
 * Declares the managed view of a COM recognition engine. RecognitionClass is the creatable
 * coclass, and the runtime forwards each of its extern members to the COM object by DispId.
 * Recognition is the interface that lets C# code create one, while the event interfaces and
 * delegates carry the engine's callbacks to managed handlers. Strings cross as BSTRs and handles
 * as 32-bit ints. Subscriptions made through the add_ methods go to the event provider named on
 * _IRecognitionEvents_Event, which advises one sink per handler on the engine's connection point.
 */
namespace TIGERLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with this Guid makes constructing the class create the COM object registered under
    /// that CLSID. ClassInterfaceType.None generates no class interface, so callers reach the
    /// members through IRecognition, Recognition or the event interface. ComSourceInterfaces names
    /// the interface the engine raises its events on.
    /// </summary>
    [ComImport]
    [Guid("84E06770-9FD3-11D2-BAA9-0000E8D9FDF6")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TIGERLib._IRecognitionEvents")]
    public class RecognitionClass : IRecognition, Recognition, _IRecognitionEvents_Event
    {
        /// <summary>
        /// None of these externs carries PreserveSig, so the runtime checks each call's HRESULT and
        /// throws a COMException on failure. An int or string return is the method's retval,
        /// separate from that HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x11)]
        public virtual extern int GetReturnCode();

        /// <summary>
        /// MarshalAs BStr on the return makes the runtime turn the returned BSTR into a managed
        /// string and free the BSTR.
        /// </summary>
        [DispId(0x12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetReturnString([In] int rc);

        [DispId(0x13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int Load();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x14)]
        public virtual extern void Unload();

        /// <summary>
        /// The handle and both shorts are passed by value as 32-bit and 16-bit integers, and the
        /// file name goes as a BSTR that the runtime allocates and frees around the call.
        /// </summary>
        [DispId(0x15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int RecogDIBtoFile([In] int hDIB, [In, MarshalAs(UnmanagedType.BStr)] string lpFileName, [In] short shFormat, [In] short shCode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x16)]
        public virtual extern short EnumLanguage([In] short PrevLang);

        /// <summary>
        /// lphMem is an out parameter, so the caller's earlier value is not sent and whatever the
        /// engine writes is copied back after the call.
        /// </summary>
        [DispId(0x17)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int RecogDIBtoMemory([In] int hDIB, out int lphMem, [In] short Format, [In] short Code);

        [DispId(0x18)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int RecogClipboard();

        [DispId(0x19)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int XOpen([In] int hDIB, [In, MarshalAs(UnmanagedType.BStr)] string FileName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x1a)]
        public virtual extern int XClose();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x1b)]
        public virtual extern int XRecognition([In] int bThread, [In] int context);

        [DispId(0x1c)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int XSave([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] int Format, [In] int Code);

        [DispId(0x1d)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int XPageAnalysis();

        /// <summary>
        /// DispId 30 is 0x1e, one past the 0x1d before it; DispId 40 and 50 below are likewise 0x28
        /// and 0x32.
        /// </summary>
        [DispId(30)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetLanguageString([In] int Code);

        [DispId(0x1f)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int EnumFormats([In] int prev);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x20)]
        public virtual extern string GetFormatString([In] int Code);

        [DispId(0x21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int EnumCodes([In] int Format, [In] int prev);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x22)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCodeString([In] int Code);

        [DispId(0x26)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetVersion();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern int EnumFormatMode([In] int nPrev);

        [DispId(0x29)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int EnumTableMode([In] int nPrev);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x2a)]
        public virtual extern int EnumPictureMode([In] int nPrev);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x2b)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFormatModeString([In] int nMode);

        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x2c)]
        public virtual extern string GetPictureModeString([In] int nMode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x2d)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetTableModeString([In] int nMode);

        [DispId(0x2e)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int XGetRotateDIB(out int phDIB, out int x0, out int y0);

        [DispId(0x30)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetPageSize([In] int width, [In] int height);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x31)]
        public virtual extern void RenameImageFile([In, MarshalAs(UnmanagedType.BStr)] string name);

        [DispId(50)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int XSetTemplate([In] int nLeft, [In] int nTop, [In] int nRight, [In] int nBottom);

        [DispId(0x35)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int Save([In] int hEdPage, [In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] int Format, [In] int Code, [In] int bAppend);

        [DispId(0x36)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SaveToBSTR([In] int hEdPage, [In] int Format, [In] int Code, [MarshalAs(UnmanagedType.BStr)] out string lpbstr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x37)]
        public virtual extern void DeleteEdPage([In] int hEdPage);

        [DispId(0x38)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SetSpecialProject([In] int nSpecPrj);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x39)]
        public virtual extern int XGetTemplate(out int lpnLeft, out int lpnTop, out int lpnRight, out int lpnBottom);

        /// <summary>
        /// One DispId covers both accessors, so reading and writing reach the same dispatch
        /// property as a 16-bit value.
        /// </summary>
        [DispId(0x3a)]
        public virtual extern short Language
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(0x3b)]
        public virtual extern short UnrecogChar
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Through the ComEventInterface attribute on _IRecognitionEvents_Event, the runtime
        /// handles these accessors with _IRecognitionEvents_EventProvider built over this object.
        /// Each add advises a new sink, and each remove unadvises the first sink holding an equal
        /// delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void add_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void remove_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void add_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void remove_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void add_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void remove_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void add_EndThread(_IRecognitionEvents_EndThreadEventHandler value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void remove_EndThread(_IRecognitionEvents_EndThreadEventHandler value);
    }

    /// <summary>
    /// CoClass lets C# code write new Recognition(), which the compiler turns into creating a
    /// RecognitionClass; a variable of this interface type exposes both the methods and the events.
    /// </summary>
    [ComImport]
    [Guid("229C106F-829F-11D2-BA6E-0000E8D9FDF6")]
    [CoClass(typeof(RecognitionClass))]
    public interface Recognition : IRecognition, _IRecognitionEvents_Event
    {
    }

    /// <summary>
    /// This interface is IUnknown-based and hidden and only gives the event accessors a managed
    /// home; ComEventInterface pairs the source interface with the provider type that implements
    /// them.
    /// </summary>
    [ComImport]
    [Guid("229C1070-829F-11D2-BA6E-0000E8D9FDF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComEventInterface(typeof(_IRecognitionEvents), typeof(_IRecognitionEvents_EventProvider))]
    public interface _IRecognitionEvents_Event
    {
        void add_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value);
        void remove_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value);
        void add_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value);
        void remove_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value);
        void add_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value);
        void remove_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value);
        void add_EndThread(_IRecognitionEvents_EndThreadEventHandler value);
        void remove_EndThread(_IRecognitionEvents_EndThreadEventHandler value);
    }

    /// <summary>
    /// The engine calls this dispatch interface on each advised sink and picks the method by DispId
    /// 1 to 4.
    /// </summary>
    [ComImport]
    [Guid("229C1071-829F-11D2-BA6E-0000E8D9FDF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IRecognitionEvents
    {
        /// <summary>
        /// PreserveSig keeps the int as the method's own return value instead of an HRESULT, so a
        /// handler's result reaches the engine as it is. EndThread has no PreserveSig and returns
        /// void.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        int ProgressStart();
        [DispId(2)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int ProgressFinish();
        [DispId(3)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int ProgressStep([In] int lStep, [In, MarshalAs(UnmanagedType.BStr)] string btName, [In] int lPercent);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void EndThread([In] int rc, [In] int context);
    }

    /// <summary>
    /// ComVisible(false) keeps these delegates out of what COM sees. Their parameter lists match
    /// the event methods, so a sink helper can pass the engine's values straight through.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IRecognitionEvents_EndThreadEventHandler([In] int rc, [In] int context);

    [ComVisible(false)]
    public delegate int _IRecognitionEvents_ProgressFinishEventHandler();

    [ComVisible(false)]
    public delegate int _IRecognitionEvents_ProgressStartEventHandler();

    [ComVisible(false)]
    public delegate int _IRecognitionEvents_ProgressStepEventHandler([In] int lStep, [In, MarshalAs(UnmanagedType.BStr)] string btName, [In] int lPercent);
}
