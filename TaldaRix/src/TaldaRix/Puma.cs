/*
 * Wraps a TalraBex OCR object so a caller can recognize a Bitmap or Image and get text back. Init
 * and both Recognize overloads first pass through RunAllowed, which lets them proceed only while a
 * debugger is attached. Init keeps the caller's optional progress callback and gives the engine
 * the private ProgressStep, which forwards to it. RecognizeEx picks its path by OutputFormat:
 * formats 2 and 3 recognize as format 0 and then reshape the text through clsTextFormat with the
 * shared frmG.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using TalraBex;

namespace TaldaRix
{
    public class Puma
    {
        /// <summary>public delegate definition for the Progress Step Callback.</summary>
        public delegate void ProgressStepPtr(int step, string stepName, int lPercent);

  
        //Evaluation Version.
        private const bool evalVersion = true;
        /// <summary>
        /// Used as the caption of the message box that RunAllowed shows.
        /// </summary>
        private const string AppName = "TaldaRix";

        //internal objects
        private TalraBex.clsOcrPuma ocrPuma;
        /// <summary>
        /// Created once in the constructor and passed to every clsTextFormat call for formats 2 and
        /// 3.
        /// </summary>
        private TalraBex.frmGraphics frmG;

        //delegeate variables
        private ProgressStepPtr ProgressStepSub;

        public Int16 UnrecogChar
        {
            get { return ocrPuma.OCREngine.UnrecogChar; }
            set { ocrPuma.OCREngine.UnrecogChar = value; }
        }

        public Int16 OutputFormat
        {
            get { return ocrPuma.OutputFormat; }
            set { ocrPuma.OutputFormat = value; }
        }

        public Int16 Language
        {
            get { return ocrPuma.language; }
            set { ocrPuma.language = value; }
        }

        public string LanguageString(Int16 index)
        {
            // Indexes 15 to 18 give "Reserved" without asking the engine, and any other index
            // below 28, negatives included, is looked up. An index of 28 or more gives an empty
            // string: 20 goes to the engine, while 30 returns "".
            switch(index)
            {
                case 15:
                case 16:
                case 17:
                case 18:
                    return "Reserved"; 
                default:
                    if (index < 28) return ocrPuma.OCREngine.GetLanguageString(index);
                    break;
            }
            return "";
        }

        public Puma()
        {
            frmG = new TalraBex.frmGraphics();
            ocrPuma = new TalraBex.clsOcrPuma();
        }

        /// <summary> optional Initialization of Progress Step External Function</summary>
        public bool Init(ProgressStepPtr pStep = null)
        {
            if (!RunAllowed())
            {
                return false;
            }

            ProgressStepSub = pStep;

            return ocrPuma.Init(ProgressStep);
        }

        public void Close()
        {
            ocrPuma.Close();
        }

        /// <summary>OCR an Image. Scanning an entire scroll or a section defined with sRect.</summary>
        public string Recognize(Image SrcImg, Rectangle sRect=new Rectangle())
        {
            if (!RunAllowed())
            {
                return "";
            }

            // A Bitmap is used as it is, and any other Image, such as a Metafile, is first copied
            // into a new Bitmap. The check has already run, so this calls RecognizeEx directly
            // rather than the Bitmap overload.
            return RecognizeEx(SrcImg as Bitmap ?? new Bitmap(SrcImg), sRect);
        }

        /// <summary>OCR an Image. Scanning the complete image or a section defined with sRect</summary>
        public string Recognize(Bitmap SrcBmp, Rectangle sRect = new Rectangle())
        {
            if (!RunAllowed())
            {
                return "";
            }
            return RecognizeEx(SrcBmp, sRect);
        }

        private bool RunAllowed()
        {
            // Each refused call shows its own message box, so three Recognize calls without a
            // debugger show three boxes and return three empty strings.
            if (Debugger.IsAttached)
            {
                return true;
            }
            else
            {
                MessageBox.Show("Evaluation version of TaldaRix only works in your development environment. To obtain a registered version that can run standalone please visit us at www.ocr-vendor.example",AppName);
            }

            return false;
        }

        //Recognize a bitmap and return a string
        private string RecognizeEx(Bitmap SrcBmp, Rectangle sRect = new Rectangle())
        {
            string txtOut;
            TalraBex.clsTextFormat clsTxt;

            Int16 saveOutputFormat;


            switch (ocrPuma.OutputFormat)
            {
                case 0: // text file ASCII
                default:
                    txtOut = ocrPuma.Recognize(SrcBmp, sRect);
                    break;
                case 1: // text file UNICODE
                    txtOut = ocrPuma.Recognize(SrcBmp, sRect);
                    break;
                case 2: // formatted plain text
                    // OutputFormat is 0 only for the recognition call, so the formatter receives
                    // the plain result; the saved value is written back before the method returns.
                    saveOutputFormat = ocrPuma.OutputFormat;
                    ocrPuma.OutputFormat = 0;
                    txtOut = ocrPuma.Recognize(SrcBmp, sRect);
                    clsTxt = new TalraBex.clsTextFormat();
                    // The resolution is truncated to an int, so 300.7 dpi is passed as 300.
                    txtOut = clsTxt.FormatTextPlain(frmG, txtOut, (int)SrcBmp.VerticalResolution);
                    ocrPuma.OutputFormat = saveOutputFormat;
                    break;
                case 3: // formatted RTF text
                    saveOutputFormat = ocrPuma.OutputFormat;
                    ocrPuma.OutputFormat = 0;
                    txtOut = ocrPuma.Recognize(SrcBmp, sRect);
                    clsTxt = new TalraBex.clsTextFormat();
                    txtOut = clsTxt.FormatTextRtf(frmG, txtOut, SrcBmp, true);
                    ocrPuma.OutputFormat = saveOutputFormat;
                    break;


            }
            return txtOut;
        }


        //internal progress step function
        void ProgressStep(int step, string stepName, int lPercent)
        {
            // ProgressStepSub is null when Init was called without a callback, and engine progress
            // is then ignored.
            if (ProgressStepSub != null)
            {
                ProgressStepSub(step, stepName, lPercent);
            }
        }
    }
}
