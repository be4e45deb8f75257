/*
 * Checks the plain text and RTF formatters, both end to end through Puma with output formats 2 and
 * 3 and directly on hand-built engine streams. Record and Stream build those streams. Lines runs
 * clsTextFormat's private layout steps through reflection to get gTextOut, and Field and
 * Characters read private results back. The tests hold both formatters to that stream: equal item
 * counts and characters, 0-based edges, line boxes, word ends at line breaks, the bad-character
 * rule, and the RTF fallback for lines wider than the page.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TaldaRix;
using TalraBex;
using Xunit;

namespace Tests
{
    /// <summary>Formatted plain text and RTF, and the rules their layout rests on.</summary>
    public class FormatTests
    {
        /// <summary>
        /// These flags reach the private instance members that hold the layout steps and their
        /// results.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void PlainTextKeepsTheLinesTheGapAndTheIndent()
        {
            Puma puma = Behind.Start();
            puma.OutputFormat = 2;
            string[] lines = Behind.Recognize(puma, Behind.Page("first line of text", "second line here", "", "", "          indented third line"))
                .Split(new[] { "\r\n" }, StringSplitOptions.None).SkipWhile(line => line == "").ToArray();
            puma.Close();

            Assert.Equal("first line of text", lines[0]);
            int second = Array.IndexOf(lines, "second line here");
            int third = Array.FindIndex(lines, line => line.Trim() == "indented third line");
            // The third line lying more than one step after the second means the two-line gap
            // survives as at least one blank line.
            Assert.True(second > 0 && third > second + 1, string.Join("|", lines));
            Assert.Equal("", lines[third - 1]);
            // The third line was drawn after ten spaces, so it must still start with a space.
            Assert.StartsWith(" ", lines[third]);
        }

        [Fact]
        public void RtfIsADocumentOfThePageSizeWithTheWordsAndLineBreaks()
        {
            Puma puma = Behind.Start();
            puma.OutputFormat = 3;
            System.Drawing.Bitmap page = Behind.Page("first line of text", "second line here", "", "", "third line");
            string rtf = Behind.Recognize(puma, page);
            puma.Close();

            Assert.StartsWith("{\\rtf1", rtf);
            Assert.EndsWith("}", rtf);
            // Paper size is in twips at 96 pixels per inch and 1440 twips to the inch, so a width
            // of 1000 pixels would give \paperw15000.
            Assert.Contains("\\paperw" + page.Width * 1440 / 96 + "\\paperh" + page.Height * 1440 / 96, rtf);
            // Puma collapses the margins: the wide gap becomes one blank line
            Assert.Matches(new Regex("first line of text\\\\par\r\n(\\\\par\r\n)?second line here\\\\par\r\n\\\\par\r\n *third line}"), rtf);
        }

        static string Record(char chr, int left, int top, int right, int bottom)
        {
            return string.Join("\u0001", chr, left, top, right, bottom, 0, 0, 0);
        }

        static string Stream(params string[] records)
        {
            // A stream starts with its record count, and each record ends in a carriage return.
            // Two records give "2\r" followed by each record and its return.
            return records.Length + "\r" + string.Concat(records.Select(record => record + "\r"));
        }

        static T Field<T>(object owner, string name)
        {
            // This reads a private instance field by name and casts it to the type the caller asks
            // for.
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        static string Characters(Array items)
        {
            // Each result item keeps its character as a short in the public OCRCha field, which is
            // cast to a char.
            return string.Concat(items.Cast<object>().Select(item => (char)(short)item.GetType().GetField("OCRCha").GetValue(item)));
        }

        /// <summary>The steps that FormatTextPlain and FormatTextRtf take before they hand gTextOut on.</summary>
        static clsTextFormat Lines(string engine)
        {
            clsTextFormat format = new clsTextFormat();
            // The load step returns a bool, which must be true before the line steps run on what
            // it loaded.
            Assert.True((bool)typeof(clsTextFormat).GetMethod("CharsWordsAndLineFragsLoad", Private).Invoke(format, new object[] { engine }));
            foreach (string step in new[] { "LineFragsSortTopToBottom", "LineFragsToParagraphs", "LineFragsMergeIntoLines", "LineFragsSortInLinesLeftToRight" })
            {
                typeof(clsTextFormat).GetMethod(step, Private).Invoke(format, null);
            }
            // The average height is taken before LinesGet_TOCRRESULTS writes gTextOut, the stream
            // that the formatters then load.
            format.LinesGetAvgHeight();
            format.LinesGet_TOCRRESULTS();
            return format;
        }

        [Fact]
        public void WhatLinesGetTocrResultsWritesBothFormattersReadWhole()
        {
            // two lines as the engine gives them: "ab cd" and "ef", 20 pixels high
            string engine = Stream(Record('a', 11, 1, 20, 20), Record('b', 21, 1, 30, 20), Record(' ', 11, 1, 30, 20),
                                   Record('c', 41, 1, 50, 20), Record('d', 51, 1, 60, 20), Record(' ', 41, 1, 60, 20), Record('\u0002', 11, 1, 60, 20),
                                   Record('e', 11, 41, 20, 60), Record('f', 21, 41, 30, 60), Record(' ', 11, 41, 30, 60), Record('\u0002', 11, 41, 30, 60));
            // The count at the head of gTextOut is what both formatters must report as NumItems.
            string tocr = Field<string>(Lines(engine), "gTextOut");
            int count = int.Parse(tocr.Split('\r')[0]);

            clsTextFormatPlain plain = new clsTextFormatPlain();
            Assert.True(plain.LoadResults(tocr));
            clsTextFormatPlain.TOCRRESULTS plainResults = Field<clsTextFormatPlain.TOCRRESULTS>(plain, "gResults");
            Assert.Equal(count, plainResults.Hdr.NumItems);
            // Both lines come back with their space and line-break records, so loading drops
            // nothing from gTextOut.
            Assert.Equal("ab cd \u0002ef \u0002", Characters(plainResults.Item));

            clsTextFormatRtf rtf = new clsTextFormatRtf();
            Assert.True(rtf.LoadResults(tocr));
            clsTextFormatRtf.TOCRRESULTS rtfResults = Field<clsTextFormatRtf.TOCRRESULTS>(rtf, "Results");
            Assert.Equal(count, rtfResults.Hdr.NumItems);
            clsTextFormatRtf.TOCRRESULTSITEM[] items = rtfResults.Item;
            Assert.Equal("ab cd \u0002ef \u0002", Characters(items));
            // edges come back 0-based, sizes spanning both edges
            Assert.Equal(new short[] { 10, 0, 10, 20 }, new[] { items[0].XPos, items[0].YPos, items[0].XDim, items[0].YDim });
        }

        [Fact]
        public void ALineTakesTheBoxOfAllItsFragmentsAndAOneLinePageItsHeight()
        {
            // two pieces of one line, the second reaching 6 pixels lower
            clsTextFormat format = Lines(Stream(Record('a', 11, 1, 20, 20), Record('b', 21, 1, 30, 20), Record(' ', 11, 1, 30, 20), Record('\u0002', 11, 1, 30, 20),
                                                Record('c', 101, 5, 110, 26), Record('d', 111, 5, 120, 26), Record(' ', 101, 5, 120, 26), Record('\u0002', 101, 5, 120, 26)));
            // The line's box joins both fragments: left 11 and top 1 from the first, right 120 and
            // bottom 26 from the second.
            Assert.EndsWith(string.Join("\u0001", '\u0002', 11, 1, 120, 26, 0, 0, 0) + "\r", Field<string>(format, "gTextOut"));
            // With a single line, the average is that line's height without padding.
            Assert.Equal(26, Field<int>(format, "AvgLineHeightNoPadding"));
        }

        static string RtfBody(string rtf)
        {
            // The document body is the text after the last \fs20 and its space, six characters in
            // all.
            return rtf.Substring(rtf.LastIndexOf("\\fs20 ") + 6);
        }

        [Fact]
        public void BothFormattersEndAWordAtALineBreakAndTakeCharacter255()
        {
            // no space record before the line breaks
            string engine = Stream(Record('a', 11, 1, 20, 20), Record('b', 21, 1, 30, 20), Record('\u0002', 11, 1, 30, 20),
                                   Record('c', 11, 41, 20, 60), Record('d', 21, 41, 30, 60), Record('\u0002', 11, 41, 30, 60),
                                   Record('\u00ff', 11, 81, 20, 100), Record('\u0002', 11, 81, 20, 100));
            using (frmGraphics frm = new frmGraphics())
            {
                string plain = new clsTextFormatPlain().FormatText(frm, engine, 96, 20);
                // Without space records, each line break still ends the word. Blank entries are
                // dropped from the split.
                Assert.Equal(new[] { "ab", "cd", "\u00ff" }, plain.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                string rtf = RtfBody(new clsTextFormatRtf().FormatText(frm, engine, Behind.Page(), 20));
                Assert.Equal(new[] { "ab", "cd", "\\u255?}" }, rtf.Split(new[] { "\\par\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void RtfFallsBackToPlainTextWhenALineIsFarWiderThanThePage()
        {
            // a short line and one of 200 characters, which Courier New needs 1600 of the page's 1000 pixels for
            string[] shortLine = { Record('a', 501, 1, 510, 20), Record(' ', 501, 1, 510, 20), Record('\u0002', 501, 1, 510, 20) };
            // The 200 characters sit 4 pixels apart from x 11 to 810, so the line fits on the page
            // but not when set in Courier New.
            string[] wideLine = Enumerable.Range(0, 200).Select(i => Record('m', 11 + 4 * i, 41, 14 + 4 * i, 60))
                .Concat(new[] { Record(' ', 11, 41, 810, 60), Record('\u0002', 11, 41, 810, 60) }).ToArray();
            using (frmGraphics frm = new frmGraphics())
            {
                // Both orders are tried, so the fallback must hold whether the wide line comes
                // first or last.
                foreach (string[][] lines in new[] { new[] { wideLine, shortLine }, new[] { shortLine, wideLine } })
                {
                    string engine = Stream(lines[0].Concat(lines[1]).ToArray());
                    string rtf = RtfBody(new clsTextFormatRtf().FormatText(frm, engine, Behind.Page(), 20));
                    // The short line starts at pixel 501, yet it comes out with no leading spaces,
                    // so its place on the page is not kept.
                    Assert.Contains("a \\par\r\n", rtf);
                    Assert.DoesNotContain(" a", rtf);
                }
            }
        }

        [Fact]
        public void IsBadCharFlagsHeightsOffTheLineAndCharactersInItsList()
        {
            // with an average line height of 20, heights 10 to 30 pass
            string stream = Stream(Record('a', 1, 1, 10, 20), Record('a', 1, 1, 10, 5), Record('a', 1, 1, 10, 40),
                                   Record('l', 1, 1, 10, 20), Record('#', 1, 1, 10, 20));
            // A 1 marks a bad character. The heights 5 and 40 fall outside 10 to 30, and 'l' and
            // '#' are flagged even though their heights pass.
            int[] expected = { 0, 1, 1, 1, 1 };

            clsTextFormatPlain plain = new clsTextFormatPlain();
            plain.LoadResults(stream);
            // Both formatters apply the same rule, item by item, to the same loaded stream.
            Assert.Equal(expected, Enumerable.Range(0, 5).Select(item => plain.isBadChar(20, item)));

            clsTextFormatRtf rtf = new clsTextFormatRtf();
            rtf.LoadResults(stream);
            Assert.Equal(expected, Enumerable.Range(0, 5).Select(item => rtf.isBadChar(20, item)));
        }
    }
}
