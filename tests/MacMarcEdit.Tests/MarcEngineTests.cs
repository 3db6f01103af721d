using System;
using System.IO;
using System.Text;
using Xunit;

namespace MacMarcEdit.Tests
{
    /// <summary>
    /// The MARC engine's rules that MARC Tools, MARC Utilities, UNIMARC and the console rest on,
    /// through the engine's public calls.
    /// </summary>
    public class MarcEngineTests
    {
        const string Record =
            "=LDR  00000nam  2200000 a 4500\n=001  ocm1\n=245  10$aCaf{acute}e /$cA. Writer {dollar}5.\n=650  \\0$aCoffee.\n\n";

        static mengine60.mengine60 Engine()
        {
            mengine60.mengine60 me = new mengine60.mengine60();
            me.UTFNormalization = NormalizationForm.FormC;
            return me;
        }

        [Fact]
        public void LeaderAndDirectoryHoldTheLengthsAndOffsets()
        {
            int lError;
            // mode 3: MARC-8, one char per byte
            string rec = Engine().ReadMnemonicString(Record, out lError, 3);
            Assert.Equal(0, lError);

            int baseAddress = 24 + 3 * 12 + 1;
            Assert.Equal(rec.Length.ToString("D5"), rec.Substring(0, 5));
            Assert.Equal("nam  22", rec.Substring(5, 7));
            Assert.Equal(baseAddress.ToString("D5"), rec.Substring(12, 5));
            Assert.Equal(" a 4500", rec.Substring(17, 7));
            Assert.Equal('\u001E', rec[baseAddress - 1]);
            Assert.Equal('\u001D', rec[rec.Length - 1]);

            string[] tags = { "001", "245", "650" };
            int expectedStart = 0;
            for (int i = 0; i < 3; i++)
            {
                string entry = rec.Substring(24 + i * 12, 12);
                int length = int.Parse(entry.Substring(3, 4));
                int start = int.Parse(entry.Substring(7, 5));
                Assert.Equal(tags[i], entry.Substring(0, 3));
                Assert.Equal(expectedStart, start);
                // each field ends with its terminator, counted in its length
                Assert.Equal('\u001E', rec[baseAddress + start + length - 1]);
                expectedStart += length;
            }
            Assert.Equal(rec.Length - 1, baseAddress + expectedStart);
            Assert.Equal("ocm1\u001E", rec.Substring(baseAddress, 5));
        }

        [Fact]
        public void IndicatorsAndSubfieldsAreKeptBothWays()
        {
            mengine60.mengine60 me = Engine();
            int lError;
            string rec = me.ReadMnemonicString(Record, out lError, 3);
            // indicators first, blank as a space; each subfield after 0x1F; '$' in data is data
            Assert.Contains("\u001E10\u001FaCaf\u00E2e /\u001FcA. Writer $5.\u001E", rec);
            Assert.Contains("\u001E 0\u001FaCoffee.\u001E\u001D", rec);

            string text = me.MarcBreak(rec, 1, out lError);
            Assert.Equal(0, lError);
            Assert.Contains("=245  10$aCaf{acute}e /$cA. Writer {dollar}5.\r\n", text);
            Assert.Contains("=650  \\0$aCoffee.\r\n", text);
            Assert.StartsWith("=LDR  " + rec.Substring(0, 5) + "nam\\\\22", text);
        }

        [Fact]
        public void Marc8AndUtf8ConvertACombiningMark()
        {
            mengine60.mengine60 me = Engine();
            // MARC-8 writes the combining acute (0xE2) before its letter; Unicode after it.
            Assert.Equal("Caf\u00E9", me.ConvertMARC8String("Caf\u00E2e"));
            Assert.Equal("Caf\u00E2e", me.ConvertUTF8String("Caf\u00E9"));

            // Whole records: to UTF-8 (leader/09 'a') and back to MARC-8 (leader/09 blank).
            int lError;
            string utf8 = me.ReadMnemonicString(Record, out lError, 2);
            Assert.Equal('a', utf8[9]);
            Assert.Contains("Caf\u00E9 /", utf8);
            Assert.Equal(Encoding.UTF8.GetByteCount(utf8).ToString("D5"), utf8.Substring(0, 5));

            using (var run = new ProgramRunner())
            {
                string src = run.TempFile("u.mrc");
                string mrk = run.TempFile("m.mrk");
                File.WriteAllBytes(src, Encoding.UTF8.GetBytes(utf8));
                Assert.Equal(1, me.ReadMarc(ref src, ref mrk, out lError, 5));
                string text = File.ReadAllText(mrk);
                Assert.Contains("=LDR  " + utf8.Substring(0, 5) + "nam\\\\22", text);
                Assert.Contains("$aCaf{acute}e /", text);
            }
        }

        [Fact]
        public void BadLengthIsReadLooselyAndNoRecordIsAnError()
        {
            mengine60.mengine60 me = Engine();
            int lError;
            string rec = me.ReadMnemonicString(Record, out lError, 3);
            using (var run = new ProgramRunner())
            {
                // A wrong record length: the record is still broken, and the loose reading is reported.
                string bad = run.TempFile("bad.mrc");
                string dest = run.TempFile("bad.mrk");
                File.WriteAllBytes(bad, Encoding.GetEncoding(28591).GetBytes("00999" + rec.Substring(5) + rec));
                Assert.Equal(2, me.ReadMarc(ref bad, ref dest, out lError));
                Assert.Equal(0, lError);
                Assert.True(me.UsedErrorHander);
                string text = File.ReadAllText(dest);
                Assert.Equal(2, ProgramRunner.Count(text, "=245  10$aCaf{acute}e /$cA. Writer {dollar}5."));

                // A good file clears the flag.
                string good = run.TempFile("good.mrc");
                File.WriteAllBytes(good, Encoding.GetEncoding(28591).GetBytes(rec));
                Assert.Equal(1, me.ReadMarc(ref good, ref dest, out lError));
                Assert.False(me.UsedErrorHander);

                // Text that holds no record gives the invalid format error; a missing file its own.
                string junk = run.TempFile("junk.mrc");
                File.WriteAllText(junk, "not a record\u001D");
                Assert.Equal(-11, me.ReadMarc(ref junk, ref dest, out lError));
                Assert.Equal(-11, lError);
                string missing = run.TempFile("none.mrc");
                Assert.Equal(-4, me.ReadMarc(ref missing, ref dest, out lError));
            }
        }
    }
}
