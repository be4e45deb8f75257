/*
 * Wraps a COM recognition engine that turns a bitmap, or a region of it, into text. Init must run
 * first: it loads the engine, routes the engine's progress events to the caller's callback and
 * fills Languages with the index and name of each language the engine enumerates. The Language
 * overloads set the index that Recognize hands to the engine before each run. Every Recognize
 * overload ends in the Bitmap and Rectangle one, which converts the bitmap to a DIB, opens it in
 * the engine, optionally limits it to a rectangle, recognizes, saves the result to a temp file in
 * the format chosen by OutputFormat and reads that file back as the returned text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;

using TIGERLib;
using System.Windows.Forms;


namespace TalraBex
{
    internal partial class clsOcrPuma
    {
        // Win32 API
        [DllImport("dibapi.dll")]
        static extern IntPtr BitmapToDIB(IntPtr hBitmap, IntPtr hPallete);

        [DllImport("dibapi.dll")]
        static extern void DestroyDIB(IntPtr hDIB);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Filled only by Init, so a name lookup through Language(string) before Init matches
        /// nothing and leaves the index at 0.
        /// </summary>
        public List<ocrLanguage> Languages = new List<ocrLanguage>();

        public RecognitionClass OCREngine;
        /// <summary>
        /// Selects the output layout; GetFileFormat maps it to OutputFileFormat and OutputEncoding
        /// on every successful recognition.
        /// </summary>
        public short OutputFormat;
        private short OutputFileFormat;
        private short OutputEncoding;
        private const string PUMA_AppName = "PUMA OCR Engine";
        /// <summary>
        /// Engine language index, copied into the engine at the start of each Recognize; 0 is also
        /// what Language(string) leaves when no name matches.
        /// </summary>
        public short language = 0;

        //Callback Functions
        public delegate void ProgressStepPtr(int step,string stepName,int lPercent);
        /// <summary>
        /// Called both by ProgressStep for engine events and directly by Recognize for its own
        /// status and error messages, so Recognize expects Init to have stored a callback.
        /// </summary>
        private ProgressStepPtr ProgressStepSub;

        /// <summary>set the Language</summary>
        public void Language(short lang)
        {
            language = lang;
        }

        /// <summary>set the Language</summary>
        public void Language(string lang)
        {
            // Both sides are lowered before comparing, so a name differing only in case from an
            // entry matches it; the first match wins.
            string lowerLang = lang.ToLower();
            language = 0;

            foreach (ocrLanguage ocrlang in Languages)
            {
                if (lowerLang == ocrlang.language.ToLower())
                {
                    language = ocrlang.index;
                    break;
                }
            }
        }

        /// <summary>create and load the engine, register the progress step and list the languages</summary>
        public bool Init(ProgressStepPtr pStep)
        {
            // Stored before loading, so it is set even when Init returns false.
            ProgressStepSub = pStep;

            OCREngine = new RecognitionClass();
            // A Load result of 0 means failure; Init then returns false with no progress handler
            // attached and Languages left empty.
            if (OCREngine.Load() == 0)
            {
                return false;
            }

            // Engine progress goes through ProgressStep, which forwards to the stored callback.
            OCREngine.add_ProgressStep(ProgressStep);

            // Enumeration starts at -1 and feeds each returned code back in to get the next one,
            // stopping when the engine returns -1.
            for (short code = OCREngine.EnumLanguage(-1); code != -1; code = OCREngine.EnumLanguage(code))
            {
                ocrLanguage ocrlang;
                ocrlang.index = code;
                ocrlang.language = OCREngine.GetLanguageString(code);
                Languages.Add(ocrlang);
            }

            return true;
        }

        /// <summary>Close()</summary>
        public void Close()
        {
            OCREngine.Unload();
        }

        /// <summary>OCR an Image. Scanning the complete image</summary>
        public string Recognize(Image SrcImg, Rectangle sRect = new Rectangle())
        {
            string txtOut = "";
            Bitmap SrcBmp = null;

            if (SrcImg != null)
            {
                // A Bitmap is used as is, any other Image is copied into a new Bitmap; a null
                // image gives "".
                SrcBmp = SrcImg as Bitmap ?? new Bitmap(SrcImg);
                txtOut = this.Recognize(SrcBmp, sRect);
            }

            return txtOut;
        }


        /// <summary>OCR a Select Region in an Image. </summary>
        public string Recognize(Image SrcImg, RectangleF sRectF=new RectangleF())
        {
            string txtOut = "";
            Bitmap SrcBmp = null;
            Rectangle sRect;

            if (SrcImg != null)
            {
                // The casts truncate toward zero, e.g. Left 10.7 becomes 10 and Width 50.9 becomes
                // 50.
                sRect = new Rectangle((int)sRectF.Left, (int)sRectF.Top, (int)sRectF.Width, (int)sRectF.Height);
                SrcBmp = SrcImg as Bitmap ?? new Bitmap(SrcImg);
                txtOut = this.Recognize(SrcBmp, sRect);
            }

            return txtOut;
        }

        /// <summary>OCR a Select Region in a Bitmap. </summary>
        public string Recognize(Bitmap SrcBmp, RectangleF sRectF = new RectangleF())
        {
            string txtOut = "";
            Rectangle sRect;

            sRect = new Rectangle((int)sRectF.Left, (int)sRectF.Top, (int)sRectF.Width, (int)sRectF.Height);
            txtOut = this.Recognize(SrcBmp, sRect);
            return txtOut;
        }

        /// <summary>OCR an Image. Scanning the complete image or a section</summary>
        public string Recognize(Bitmap SrcBmp, Rectangle sRect=new Rectangle())
        {
            int returnCode;
            string tempFileName;
            string txtOut = "";

            if (SrcBmp == null)
            {
                return "";
            }

            // Applied on every call, so a Language change takes effect on the next recognition.
            OCREngine.Language = this.language;

            // GetHbitmap creates a separate GDI bitmap; it is deleted right after conversion
            // because only the DIB goes to the engine, and the DIB itself is freed at the end of
            // this method.
            IntPtr hBitmap = SrcBmp.GetHbitmap();
            IntPtr ptrDIB = BitmapToDIB(hBitmap, IntPtr.Zero);
            DeleteObject(hBitmap);

            //when not debugging report the start of the recognition
            if (!Debugger.IsAttached)
            {
                ProgressStepSub(0, "Recognizing in Debug ...",0);
            }

            //start recognition
            returnCode = this.OCREngine.XOpen((int)ptrDIB,"");

            //if there is a recognition error
            if (returnCode == 0)
            {
                // XOpen returned 0, meaning failure; a nonzero engine code is turned into the
                // engine's message, otherwise a generic text is reported.
                int errNum = this.OCREngine.GetReturnCode();

                string errString = "Recognition Error ";

                if (errNum != 0)
                {
                    errString = OCREngine.GetReturnString(errNum);
                }

                ProgressStepSub(0, errString + "...", 0);

                if (!Debugger.IsAttached)
                {
                    MessageBox.Show("You are running in Release mode. When in the IDE you" +
                                    " must run the app in the Debug mode.");
                }
            }
            else
            {
                //apply a rectangle to the to segment the area of the Image to OCR
                if (sRect.Width >0 || sRect.Height >0)
                {
                    // Applied only when width or height is positive, so the empty default
                    // rectangle means the whole image. Right and Bottom are Left+Width and
                    // Top+Height, e.g. (10, 20, 100, 50) gives 10, 20, 110, 70.
                    this.OCREngine.XSetTemplate(sRect.Left, sRect.Top, sRect.Right, sRect.Bottom);
                }

                //Start the Recognition. 
                try
                {
                    // A result of 0 means failure and is reported through the callback like an
                    // XOpen error, but without a message box.
                    returnCode = OCREngine.XRecognition(0, 0);

                    ProgressStepSub(0, "Recognition Complete ...", 100);

                    if (returnCode == 0)
                    {
                        int errNum = this.OCREngine.GetReturnCode();

                        string errString = "Recognition Error ";

                        if (errNum != 0)
                        {
                            errString = OCREngine.GetReturnString(errNum);
                        }

                        ProgressStepSub(0, errString + "...", 0);
                    }
                    else
                    {
                        //write the recognized characters to a file.
                        tempFileName = Path.GetTempFileName();

                        // Resolved on each run, so a change to OutputFormat applies to the next
                        // recognition.
                        GetFileFormat(this.OutputFormat, ref this.OutputFileFormat, ref this.OutputEncoding);
                        this.OCREngine.XSave(tempFileName, this.OutputFileFormat, this.OutputEncoding);

                        //read the output file into a string
                        txtOut = File.ReadAllText(tempFileName);
                        // An IOException while deleting is ignored because the text has already
                        // been read.
                        try
                        {
                            File.Delete(tempFileName);
                        }
                        catch (IOException) { }
                    }
                }
                catch (COMException ex)
                {
                    // A COM error whose message contains "Empty page" counts as no text; every COM
                    // error returns "" because txtOut is never set on that path.
                    if (ex.Message.Contains("Empty page"))
                    {
                        MessageBox.Show("No text was found.", PUMA_AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        txtOut = "";
                    }
                    else
                    {
                        MessageBox.Show("PUMA OCREngine Error." + ex.Message, PUMA_AppName,MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }

            // Frees the DIB made from the bitmap on both the XOpen failure path and the
            // recognition path.
            if (ptrDIB != IntPtr.Zero)
            {
                DestroyDIB(ptrDIB);
            }

            return txtOut;
        }

        //translate the OutputFormat to an OutputFileFormat and File Encoding
        private static void GetFileFormat(short format, ref short fileFormat, ref short encoding)
        {
            // Cases 1 to 9 set both values and return; 0 and any other value fall through to the
            // standard pair 2 and 1, e.g. format 2 gives 8 and 2, format 12 gives 2 and 1.
            switch (format)
            {
                case 0: // text file ASCII
                    break;
                case 1: // text file UNICODE
                    fileFormat = 4;
                    encoding = 1;
                    return;
                case 2: // XML file UTF-8
                    fileFormat = 8;
                    encoding = 2;
                    return;
                case 3: // XML file UTF-16
                    fileFormat = 8192;
                    encoding = 2;
                    return;
                case 4: // XML file BIG Endian
                    fileFormat = 8192;
                    encoding = 8;
                    return;
                case 5: // XML file UTF-16 LE
                    fileFormat = 8192;
                    encoding = 4;
                    return;
                case 6: // ALTO XML
                    fileFormat = 256;
                    encoding = 2;
                    return;
                case 7: // PDF / A#
                    fileFormat = 4;
                    encoding = 2;
                    return;
                case 8: // RTF file
                    fileFormat = 4;
                    encoding = 8;
                    return;
                case 9: // MS-word file
                    fileFormat = 4;
                    encoding = 4;
                    return;
            }

            // Standard format
            fileFormat = 2;
            encoding = 1;

            return;
        }

        /// <summary>
        /// Handler attached to the engine in Init; it forwards each event unchanged and returns 1
        /// to the engine.
        /// </summary>
        private int ProgressStep(int step,string stepName,int lPercent)
        {
            ProgressStepSub(step, stepName, lPercent);
            return 1;
        }

    }
}
