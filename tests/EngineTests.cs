/*
 * Runs the OCR engine end to end. Each test gets a started Puma from Behind, sets OutputFormat,
 * recognizes a page that Behind draws from lines of text, checks the text that comes back and
 * closes the Puma at the end. Format 0 yields the engine's record stream, which Characters reads,
 * and format 1 yields one CRLF-ended line per page line. Other tests cover the language list and
 * the choice of language, the character for unreadable glyphs, progress reports, message boxes
 * after Close or on blank pages, and memory between runs.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TaldaRix;
using TalraBex;
using Xunit;

namespace Tests
{
    /// <summary>The engine jobs, through Puma as it joins clsOcrPuma and the engine.</summary>
    public class EngineTests
    {
        /// <summary>
        /// Splitting on carriage returns leaves an empty piece after the final return, which the
        /// length filter drops. For "2\ra…\rb…\r" this gives "ab".
        /// </summary>
        static string Characters(string stream)
        {
            // the first record is the count; each record starts with its character
            return string.Concat(stream.Split('\r').Skip(1).Where(record => record.Length > 0).Select(record => record[0]));
        }

        [Fact]
        public void InitStartsTheEngineAndListsItsLanguages()
        {
            Puma puma = Behind.Start();
            Assert.Contains(Behind.OcrPuma(puma).Languages, language => language.language == "English");
            puma.Close();
        }

        [Fact]
        public void RecognizeGivesTheWordsOfThePage()
        {
            Puma puma = Behind.Start();
            Bitmap page = Behind.Page("Hello brave world", "second line here");

            puma.OutputFormat = 0;
            Assert.Equal("Hello brave world \u0002second line here \u0002", Characters(Behind.Recognize(puma, page)));

            puma.OutputFormat = 1;
            Assert.Equal("Hello brave world\r\nsecond line here\r\n", Behind.Recognize(puma, page));
            puma.Close();
        }

        [Fact]
        public void RecognizeWithARectangleGivesOnlyTheWordsInside()
        {
            Puma puma = Behind.Start();
            puma.OutputFormat = 1;
            Bitmap page = Behind.Page("Hello brave world", "second line here");
            // The rectangle spans y 120 to 220 across 1000 pixels and takes in the second line
            // only, so the first line is left out.
            Assert.Equal("second line here\r\n", Behind.Recognize(puma, page, new Rectangle(0, 120, 1000, 100)));
            puma.Close();
        }

        [Fact]
        public void RecognizeFreesTheBitmapHandleThatItTakesOfThePage()
        {
            Puma puma = Behind.Start();
            puma.OutputFormat = 1;
            // On a 3000 by 3000 page, any copy left behind by a run is large enough to show in the
            // working set.
            Bitmap page = new Bitmap(3000, 3000);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.DrawImage(Behind.Page("Hello world"), 0, 0);
            }
            System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
            long first = 0;
            // The working set after the first run is the baseline, so memory that the first run
            // sets up once is not counted. Collecting and waiting for finalizers before each
            // reading lets freed copies go, and Refresh is needed because Process keeps the values
            // it read earlier.
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal("Hello world\r\n", Behind.Recognize(puma, page, new Rectangle(0, 0, 600, 120)));
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                process.Refresh();
                if (i == 0)
                {
                    first = process.WorkingSet64;
                }
            }
            puma.Close();
            // a handle left behind holds a copy of the page, 36 MB
            Assert.True(process.WorkingSet64 - first < 3000 * 3000 * 4, (process.WorkingSet64 - first) / 1048576 + " MB more");
        }

        [Fact]
        public void TheChosenLanguageIsRecognized()
        {
            Puma puma = Behind.Start();
            clsOcrPuma ocrPuma = Behind.OcrPuma(puma);
            // LanguageString maps an index to a name: 0 is English, 15 is Reserved, and 40 lies
            // past the list and gives an empty string.
            Assert.Equal("Reserved", puma.LanguageString(15));
            Assert.Equal("English", puma.LanguageString(0));
            Assert.Equal("", puma.LanguageString(40));

            puma.OutputFormat = 1;
            Bitmap page = Behind.Page("Die Straße ist grün");
            // Language takes the name in lower case and sets Puma's Language to the index that the
            // Languages list gives for it.
            ocrPuma.Language("german");
            Assert.Equal(ocrPuma.Languages.Single(language => language.language == "German").index, puma.Language);
            Assert.Contains("Straße ist grün", Behind.Recognize(puma, page));

            ocrPuma.Language("english");
            Assert.Equal(ocrPuma.Languages.Single(language => language.language == "English").index, puma.Language);
            // Read as English, the same page loses the umlaut, which shows that the chosen
            // language reaches the engine.
            Assert.DoesNotContain("grün", Behind.Recognize(puma, page));
            puma.Close();
        }

        [Fact]
        public void AnUnreadableCharacterBecomesUnrecogChar()
        {
            Puma puma = Behind.Start();
            puma.OutputFormat = 1;
            // UnrecogChar holds the character code as a short; '#' is 35.
            puma.UnrecogChar = (short)'#';
            Assert.Equal('#', (char)puma.UnrecogChar);
            // The Cyrillic letter is not in the English set, so it comes out as the chosen '#'
            // while the words around it stay.
            string text = Behind.Recognize(puma, Behind.Page("red Ж fox"));
            Assert.StartsWith("red #", text);
            Assert.EndsWith(" fox\r\n", text);
            puma.Close();
        }

        [Fact]
        public void TheProgressCallbackReceivesTheEngineSteps()
        {
            List<string> steps = new List<string>();
            // Each report is kept as step, name and percent joined by spaces, so the asserts below
            // can match whole strings.
            Puma puma = Behind.Start((step, name, percent) => steps.Add(step + " " + name + " " + percent));
            Behind.Recognize(puma, Behind.Page("Hello"));
            // beside clsOcrPuma's own reports, the engine's steps from 1 on
            Assert.Contains(steps, step => !step.StartsWith("0 "));
            Assert.Contains("0 Recognition Complete ... 100", steps);
            puma.Close();
        }

        [Fact]
        public void AfterCloseRecognizeGivesNothingAndReportsTheEngineError()
        {
            List<string> steps = new List<string>();
            Puma puma = Behind.Start((step, name, percent) => steps.Add(name));
            puma.Close();

            string text = null;
            // ClosingMessageBoxes runs the call, closes the message boxes that the call opens and
            // returns them. So a closed engine must give an empty string and exactly one box.
            List<string> boxes = Behind.ClosingMessageBoxes(() => text = Behind.Recognize(puma, Behind.Page("Hello")));
            Assert.Equal("", text);
            Assert.Single(boxes);
            TIGERLib.RecognitionClass engine = Behind.OcrPuma(puma).OCREngine;
            // The engine's own return string, with three dots added, is one of the names that the
            // progress callback received.
            Assert.Contains(engine.GetReturnString(engine.GetReturnCode()) + "...", steps);
        }

        [Fact]
        public void ABlankPageGivesNothingAndOneMessageInTheFormattedFormats()
        {
            Puma puma = Behind.Start();
            // Only the formatted outputs 2 and 3 are checked. Each must show exactly one message
            // for a page with no text and return an empty string.
            foreach (short format in new short[] { 2, 3 })
            {
                puma.OutputFormat = format;
                string text = null;
                Assert.Single(Behind.ClosingMessageBoxes(() => text = Behind.Recognize(puma, Behind.Page())));
                Assert.Equal("", text);
            }
            puma.Close();
        }

        [Fact]
        public void OutsideADebuggerTheEvaluationCheckRefuses()
        {
            // This Puma is built without Behind.Start, so Init runs the evaluation check itself
            // and, outside a debugger, returns false after one box.
            Puma puma = new Puma();
            bool started = true;
            Assert.Equal(new[] { "TaldaRix" }, Behind.ClosingMessageBoxes(() => started = puma.Init()));
            Assert.False(started);

            string text = null;
            // Recognize without a successful Init meets the same check and gives an empty string.
            Assert.Equal(new[] { "TaldaRix" }, Behind.ClosingMessageBoxes(() => text = puma.Recognize(Behind.Page("Hello"))));
            Assert.Equal("", text);
        }

        [Fact]
        public void ANullBitmapGivesNothing()
        {
            // A null bitmap returns an empty string with no engine started and no Init.
            Assert.Equal("", new clsOcrPuma().Recognize((Bitmap)null, new Rectangle()));
        }
    }
}
