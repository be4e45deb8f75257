/*
 * Stand-in for the OCR engine's COM server (Windows), which this machine does not have. It is not
 * an engine: the recognition itself is handed to Debian's tesseract command (hOCR with character
 * boxes), and its lines, words and characters are kept and saved in the formats that clsOcrPuma
 * asks for. Register() registers its class factory for RecognitionClass's CLSID with the ole32
 * stand-in, the part that installing the engine plays on Windows. Members that nothing calls throw
 * NotImplementedException; COM needs the whole interface.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using TIGERLib;

namespace TIGER
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class RecognitionEngine : IRecognition, _IRecognitionEvents_Event
    {
        /// <summary>
        /// Characters that tesseract reads with a confidence under this are written as UnrecogChar.
        /// Its LSTM reads clean print at 98 and above; a glyph that the language has no letter for
        /// still comes out as some letter, only less sure.
        /// </summary>
        public const float MinConfidence = 98f;

        // The stand-in's language table: the code is the index; a language is listed when its pack is installed.
        static readonly string[] languageNames = { "English", "German", "French", "Spanish", "Italian", "Russian" };
        static readonly string[] languagePacks = { "eng", "deu", "fra", "spa", "ita", "rus" };

        const int ErrNotLoaded = 1, ErrBadHandle = 2, ErrTesseract = 3, ErrNoPage = 4, ErrFormat = 5;
        static readonly string[] errorTexts = { "", "The engine is not loaded", "Unknown image handle",
            "tesseract could not recognize the page", "No page is open", "Unknown output format" };

        class OcrChar { public char Chr; public Rectangle Box; }
        class OcrWord { public Rectangle Box; public List<OcrChar> Chars = new List<OcrChar>(); public string Text = ""; }
        class OcrLine { public Rectangle Box; public List<OcrWord> Words = new List<OcrWord>(); }

        bool loaded;
        int returnCode;
        List<string> installedPacks;
        Bitmap page;
        Rectangle template;
        List<OcrLine> lines;
        List<_IRecognitionEvents_ProgressStepEventHandler> progressSteps = new List<_IRecognitionEvents_ProgressStepEventHandler>();

        public short Language { get; set; }
        public short UnrecogChar { get; set; } = (short)'~';

        [DllImport("ole32.dll")]
        static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        [DllImport("dibapi.dll")]
        static extern IntPtr GlobalLock(IntPtr hMem);

        /// <summary>Registers the class factory for RecognitionClass's CLSID, as installing the engine does.</summary>
        public static void Register()
        {
            Guid clsid = typeof(RecognitionClass).GUID;
            uint cookie;
            Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, new ClassFactory(), 4, 1, out cookie));
        }

        int Fail(int code)
        {
            returnCode = code;
            return 0;
        }

        public int GetReturnCode() { return returnCode; }

        public string GetReturnString(int rc) { return rc >= 0 && rc < errorTexts.Length ? errorTexts[rc] : ""; }

        public int Load()
        {
            loaded = true;
            return 1;
        }

        public void Unload()
        {
            loaded = false;
            page = null;
            lines = null;
        }

        public short EnumLanguage(short PrevLang)
        {
            if (installedPacks == null)
            {
                installedPacks = new List<string>(RunTesseract("--list-langs").Split('\n'));
            }
            for (int code = PrevLang + 1; code < languagePacks.Length; code++)
            {
                if (installedPacks.Contains(languagePacks[code]))
                {
                    return (short)code;
                }
            }
            return -1;
        }

        public string GetLanguageString(int Code) { return Code >= 0 && Code < languageNames.Length ? languageNames[Code] : ""; }

        /// <summary>Takes the page from the packed DIB (BITMAPINFOHEADER and 32-bit rows) behind the handle.</summary>
        public int XOpen(int hDIB, string FileName)
        {
            if (!loaded)
            {
                return Fail(ErrNotLoaded);
            }
            IntPtr dib = GlobalLock(new IntPtr(hDIB));
            if (dib == IntPtr.Zero || Marshal.ReadInt16(dib, 14) != 32)
            {
                return Fail(ErrBadHandle);
            }
            int width = Marshal.ReadInt32(dib, 4);
            int height = Marshal.ReadInt32(dib, 8);
            page = new Bitmap(width, Math.Abs(height), PixelFormat.Format32bppRgb);
            BitmapData data = page.LockBits(new Rectangle(0, 0, width, page.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            byte[] row = new byte[width * 4];
            for (int y = 0; y < page.Height; y++)
            {
                // rows are stored bottom-up when the height is positive
                Marshal.Copy(dib + Marshal.ReadInt32(dib) + (height > 0 ? page.Height - 1 - y : y) * row.Length, row, 0, row.Length);
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            page.UnlockBits(data);
            template = new Rectangle(0, 0, width, page.Height);
            lines = null;
            return 1;
        }

        public int XSetTemplate(int nLeft, int nTop, int nRight, int nBottom)
        {
            template = Rectangle.Intersect(Rectangle.FromLTRB(nLeft, nTop, nRight, nBottom), new Rectangle(Point.Empty, page.Size));
            return 1;
        }

        /// <summary>Runs tesseract on the template's part of the page and keeps its lines, words and characters.</summary>
        public int XRecognition(int bThread, int context)
        {
            if (!loaded || page == null)
            {
                return Fail(loaded ? ErrNoPage : ErrNotLoaded);
            }
            Progress(1, "Preparing the page", 10);
            string baseName = Path.Combine(Path.GetTempPath(), "tiger-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (Bitmap part = page.Clone(template, PixelFormat.Format32bppRgb))
                {
                    part.Save(baseName + ".png", ImageFormat.Png);
                }
                Progress(2, "Recognizing", 30);
                RunTesseract(baseName + ".png " + baseName + " -l " + languagePacks[Language] + " -c hocr_char_boxes=1 hocr");
                Progress(3, "Reading the results", 90);
                lines = ReadHocr(baseName + ".hocr");
            }
            catch (Exception)
            {
                return Fail(ErrTesseract);
            }
            finally
            {
                File.Delete(baseName + ".png");
                File.Delete(baseName + ".hocr");
            }
            if (lines.Count == 0)
            {
                // no character on the page: the engine fails the call with this message
                lines = null;
                throw new COMException("Empty page");
            }
            return 1;
        }

        void Progress(int step, string name, int percent)
        {
            foreach (_IRecognitionEvents_ProgressStepEventHandler handler in progressSteps)
            {
                handler(step, name, percent);
            }
        }

        static string RunTesseract(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("tesseract", arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process tesseract = Process.Start(start))
            {
                string output = tesseract.StandardOutput.ReadToEnd();
                tesseract.StandardError.ReadToEnd();
                tesseract.WaitForExit();
                if (tesseract.ExitCode != 0)
                {
                    throw new IOException("tesseract exited with " + tesseract.ExitCode);
                }
                return output;
            }
        }

        /// <summary>Reads the ocrx_word spans with their ocrx_cinfo characters, grouped by their line.</summary>
        List<OcrLine> ReadHocr(string fileName)
        {
            XmlDocument hocr = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                hocr.Load(reader);
            }
            List<OcrLine> result = new List<OcrLine>();
            XmlNode lastParent = null;
            foreach (XmlElement word in hocr.SelectNodes("//*[@class='ocrx_word']"))
            {
                OcrWord ocrWord = new OcrWord();
                foreach (XmlElement cinfo in word.SelectNodes(".//*[@class='ocrx_cinfo']"))
                {
                    // title='x_bboxes L T R B; x_conf C', counted from 0 in the part that was recognized
                    string[] fields = cinfo.GetAttribute("title").Replace(";", "").Split(' ');
                    if (cinfo.InnerText.Length == 0)
                    {
                        continue;
                    }
                    OcrChar chr = new OcrChar();
                    chr.Box = Rectangle.FromLTRB(int.Parse(fields[1]) + template.X, int.Parse(fields[2]) + template.Y,
                                                 int.Parse(fields[3]) + template.X, int.Parse(fields[4]) + template.Y);
                    chr.Chr = float.Parse(fields[6], System.Globalization.CultureInfo.InvariantCulture) < MinConfidence ? (char)UnrecogChar : cinfo.InnerText[0];
                    ocrWord.Box = ocrWord.Chars.Count == 0 ? chr.Box : Rectangle.Union(ocrWord.Box, chr.Box);
                    ocrWord.Chars.Add(chr);
                    ocrWord.Text += chr.Chr;
                }
                if (ocrWord.Chars.Count == 0)
                {
                    continue;
                }
                if (word.ParentNode != lastParent)
                {
                    lastParent = word.ParentNode;
                    result.Add(new OcrLine { Box = ocrWord.Box });
                }
                OcrLine line = result[result.Count - 1];
                line.Box = Rectangle.Union(line.Box, ocrWord.Box);
                line.Words.Add(ocrWord);
            }
            return result;
        }

        /// <summary>Saves the results: 2 the character stream, 4 text, 8 and 8192 XML, 256 ALTO XML; code 4 UTF-16 LE, 8 UTF-16 BE, else UTF-8.</summary>
        public int XSave(string FileName, int Format, int Code)
        {
            if (lines == null)
            {
                return Fail(ErrNoPage);
            }
            Encoding encoding = Code == 4 ? Encoding.Unicode : Code == 8 ? Encoding.BigEndianUnicode : (Encoding)new UTF8Encoding(false);
            string text;
            switch (Format)
            {
                case 2:
                    text = CharacterStream();
                    break;
                case 4:
                    text = PlainText();
                    break;
                case 8:
                case 8192:
                case 256:
                    text = "<?xml version=\"1.0\" encoding=\"" + encoding.WebName + "\"?>\r\n" + (Format == 256 ? Alto() : Xml());
                    break;
                default:
                    return Fail(ErrFormat);
            }
            File.WriteAllText(FileName, text, encoding);
            return 1;
        }

        /// <summary>
        /// The record count, then one CR-ended record a character: char, left, top, right, bottom (1-based
        /// page pixels), font height, attributes and number, split by \x01; a space record ends every word
        /// and a \x02 record every line.
        /// </summary>
        string CharacterStream()
        {
            StringBuilder records = new StringBuilder();
            int count = 0;
            foreach (OcrLine line in lines)
            {
                foreach (OcrWord word in line.Words)
                {
                    foreach (OcrChar chr in word.Chars)
                    {
                        AppendRecord(records, chr.Chr, chr.Box);
                    }
                    AppendRecord(records, ' ', word.Box);
                    count += word.Chars.Count + 1;
                }
                AppendRecord(records, '\x02', line.Box);
                count++;
            }
            return count + "\r" + records;
        }

        static void AppendRecord(StringBuilder records, char chr, Rectangle box)
        {
            records.AppendFormat("{0}\u0001{1}\u0001{2}\u0001{3}\u0001{4}\u0001{5}\u00010\u00010\r", chr, box.Left + 1, box.Top + 1, box.Right, box.Bottom, box.Height);
        }

        string PlainText()
        {
            StringBuilder text = new StringBuilder();
            foreach (OcrLine line in lines)
            {
                text.Append(string.Join(" ", line.Words.ConvertAll(word => word.Text)) + "\r\n");
            }
            return text.ToString();
        }

        string Xml()
        {
            StringBuilder xml = new StringBuilder("<page width=\"" + page.Width + "\" height=\"" + page.Height + "\">\r\n");
            foreach (OcrLine line in lines)
            {
                xml.AppendFormat("  <line left=\"{0}\" top=\"{1}\" right=\"{2}\" bottom=\"{3}\">\r\n", line.Box.Left, line.Box.Top, line.Box.Right, line.Box.Bottom);
                foreach (OcrWord word in line.Words)
                {
                    xml.AppendFormat("    <word left=\"{0}\" top=\"{1}\" right=\"{2}\" bottom=\"{3}\">{4}</word>\r\n", word.Box.Left, word.Box.Top, word.Box.Right, word.Box.Bottom, Escape(word.Text));
                }
                xml.Append("  </line>\r\n");
            }
            return xml.Append("</page>\r\n").ToString();
        }

        string Alto()
        {
            StringBuilder alto = new StringBuilder("<alto xmlns=\"http://www.loc.gov/standards/alto/ns-v3#\">\r\n"
                + "<Description><MeasurementUnit>pixel</MeasurementUnit></Description>\r\n"
                + "<Layout><Page ID=\"page1\" PHYSICAL_IMG_NR=\"1\" WIDTH=\"" + page.Width + "\" HEIGHT=\"" + page.Height + "\"><PrintSpace><TextBlock ID=\"block1\">\r\n");
            for (int l = 0; l < lines.Count; l++)
            {
                Rectangle box = lines[l].Box;
                alto.AppendFormat("<TextLine ID=\"line{0}\" HPOS=\"{1}\" VPOS=\"{2}\" WIDTH=\"{3}\" HEIGHT=\"{4}\">", l + 1, box.X, box.Y, box.Width, box.Height);
                for (int w = 0; w < lines[l].Words.Count; w++)
                {
                    box = lines[l].Words[w].Box;
                    alto.AppendFormat("{0}<String CONTENT=\"{1}\" HPOS=\"{2}\" VPOS=\"{3}\" WIDTH=\"{4}\" HEIGHT=\"{5}\"/>", w > 0 ? "<SP/>" : "", Escape(lines[l].Words[w].Text), box.X, box.Y, box.Width, box.Height);
                }
                alto.Append("</TextLine>\r\n");
            }
            return alto.Append("</TextBlock></PrintSpace></Page></Layout>\r\n</alto>\r\n").ToString();
        }

        static string Escape(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public void add_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value) { progressSteps.Add(value); }

        public void remove_ProgressStep(_IRecognitionEvents_ProgressStepEventHandler value) { throw new NotImplementedException(); }
        public void add_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value) { throw new NotImplementedException(); }
        public void remove_ProgressStart(_IRecognitionEvents_ProgressStartEventHandler value) { throw new NotImplementedException(); }
        public void add_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value) { throw new NotImplementedException(); }
        public void remove_ProgressFinish(_IRecognitionEvents_ProgressFinishEventHandler value) { throw new NotImplementedException(); }
        public void add_EndThread(_IRecognitionEvents_EndThreadEventHandler value) { throw new NotImplementedException(); }
        public void remove_EndThread(_IRecognitionEvents_EndThreadEventHandler value) { throw new NotImplementedException(); }
        public int RecogDIBtoFile(int hDIB, string lpFileName, short shFormat, short shCode) { throw new NotImplementedException(); }
        public int RecogDIBtoMemory(int hDIB, out int lphMem, short Format, short Code) { throw new NotImplementedException(); }
        public int RecogClipboard() { throw new NotImplementedException(); }
        public int XClose() { throw new NotImplementedException(); }
        public int XPageAnalysis() { throw new NotImplementedException(); }
        public int EnumFormats(int prev) { throw new NotImplementedException(); }
        public string GetFormatString(int Code) { throw new NotImplementedException(); }
        public int EnumCodes(int Format, int prev) { throw new NotImplementedException(); }
        public string GetCodeString(int Code) { throw new NotImplementedException(); }
        public string GetVersion() { throw new NotImplementedException(); }
        public int EnumFormatMode(int nPrev) { throw new NotImplementedException(); }
        public int EnumTableMode(int nPrev) { throw new NotImplementedException(); }
        public int EnumPictureMode(int nPrev) { throw new NotImplementedException(); }
        public string GetFormatModeString(int nMode) { throw new NotImplementedException(); }
        public string GetPictureModeString(int nMode) { throw new NotImplementedException(); }
        public string GetTableModeString(int nMode) { throw new NotImplementedException(); }
        public int XGetRotateDIB(out int phDIB, out int x0, out int y0) { throw new NotImplementedException(); }
        public void SetPageSize(int width, int height) { throw new NotImplementedException(); }
        public void RenameImageFile(string name) { throw new NotImplementedException(); }
        public int Save(int hEdPage, string FileName, int Format, int Code, int bAppend) { throw new NotImplementedException(); }
        public int SaveToBSTR(int hEdPage, int Format, int Code, out string lpbstr) { throw new NotImplementedException(); }
        public void DeleteEdPage(int hEdPage) { throw new NotImplementedException(); }
        public int SetSpecialProject(int nSpecPrj) { throw new NotImplementedException(); }
        public int XGetTemplate(out int lpnLeft, out int lpnTop, out int lpnRight, out int lpnBottom) { throw new NotImplementedException(); }
    }

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
        [PreserveSig]
        int LockServer(bool fLock);
    }

    /// <summary>Creates a RecognitionEngine for each CoCreateInstance of RecognitionClass.</summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class ClassFactory : IClassFactory
    {
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(new RecognitionEngine());
            int hr = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            Marshal.Release(unknown);
            return hr;
        }

        public int LockServer(bool fLock) { return 0; }
    }
}
