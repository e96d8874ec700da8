/*
 * Runs the DAQ-file tools on generated acquisition files, both through the main window and by
 * calling AFE_DaqUtil directly. Window runs go through RunTool. It shows the board tab, clicks a
 * tool button with the input and output paths handed to the harness, and polls the end label until
 * it leaves its Converting text. Direct runs pass a callback that receives the end message, which
 * is empty on success. Each test writes its files into the directory held by m_dir, and the
 * amplitude tool's plot window is then driven through its own buttons and checked through its
 * public state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using AFE_JalbeniaFrontEnd.src;
using Xunit;

namespace AFE.Tests
{
    /// <summary> The DAQ-file tools as the window joins them, and the rules of AFE_DaqUtil. </summary>
    public class DaqToolTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so this field is set again for each
        /// one.
        /// </summary>
        readonly string m_dir = AppHarness.TempDir();

        static string RunTool(AppHarness x_app, string x_button, string x_in, string x_out)
        {
            // PerformClick raises no Click for a button that can't be selected, as on a hidden tab
            // page, so the board tab is shown first.
            x_app.Ui(() => { var l_tabs = x_app.Find<TabControl>("tabControl"); l_tabs.SelectedTab = l_tabs.TabPages["tabBoard"]; });
            x_app.Drive(() => x_app.Find<Button>(x_button).PerformClick(), x_in, x_out);
            string l_end = null;
            // The lambda stores each label text it reads, so after the wait l_end holds the text
            // that ended it; the tool gets up to 20 seconds.
            AppHarness.WaitFor(() => !(l_end = x_app.Ui(() => x_app.Find<Label>("lblDaqToolEnd").Text)).StartsWith("Converting"), 20000);
            return l_end;
        }

        [Fact]
        public void ConvertsToCsvAndHistogramsAndShowsTheAmplitudes()
        {
            string l_daq = DaqData.Write(m_dir, "run.daq", DaqData.Spills(2, 5, 1, 5, 40));
            using (var l_app = new AppHarness())
            {
                string l_csv = Path.Combine(m_dir, "run.csv");
                Assert.Equal("Written: " + l_csv, RunTool(l_app, "butDaqToCsv", l_daq, l_csv));
                // One CSV row per 4-byte word plus one header row: a 40-byte file would give 11
                // lines.
                Assert.Equal(new FileInfo(l_daq).Length / 4 + 1, File.ReadAllLines(l_csv).Length);

                string l_ampl = Path.Combine(m_dir, "ampl.csv");
                Assert.Equal("Written: " + l_ampl, RunTool(l_app, "butAmplitudeHisto", l_daq, l_ampl));
                // Single also checks that the tool opened exactly one plot window.
                var l_plot = l_app.Ui(() => Application.OpenForms.OfType<AFE_AmplHistoPlot>().Single());
                Assert.Equal(10ul, l_plot.NbBinEvents[5]);
                Assert.Equal(10ul, l_plot.Data[40][1400]);
                Assert.False(l_plot.Errors);
                Assert.Contains("CH40[NB=10]", File.ReadLines(l_ampl).First());
                // The window's own buttons on that data: next channels, autoscale, copy.
                bool l_copied = l_app.Ui(() =>
                {
                    // All four clicks run in one UI call, so the clipboard is read right after
                    // Copy, on the UI thread.
                    foreach (string l_button in new[] { "butNext", "butAutoscaleX", "butAutoscaleY", "butCopy" })
                        ((Button)l_plot.Controls.Find(l_button, true)[0]).PerformClick();
                    return Clipboard.ContainsImage();
                });
                // Next moved the four slots on to channels 4 to 7, and Autoscale Y set the top to
                // the largest count, 10.
                Assert.Equal(new[] { 4, 5, 6, 7 }, l_plot.ChannelPlots.Select(p => (int)p.m_channel));
                Assert.Equal(10ul, l_plot.Ymax);
                Assert.True(l_copied);
                // Next past an emptied unchecked slot; a slot taking the channel that slot still
                // names; log on after a linear autoscale (Ymin 0).
                var l_chart = l_app.Ui(() =>
                {
                    Func<string, Control> l_find = n => l_plot.Controls.Find(n, true)[0];
                    ((CheckBox)l_plot.Controls.Find("chkCh0", true)[3]).Checked = false;
                    l_find("txtCh3").Text = "";
                    ((Button)l_find("butNext")).PerformClick();
                    l_find("txtCh0").Text = "7";
                    ((CheckBox)l_find("chkLogY")).Checked = false;
                    ((Button)l_find("butAutoscaleY")).PerformClick();
                    ((CheckBox)l_find("chkLogY")).Checked = true;
                    ((Button)l_find("butPlot")).PerformClick();
                    return (Chart)l_find("chart");
                });
                // Next left slots 1 and 2 on channels 9 and 10, and slot 0 was typed to 7, the
                // channel slot 3 still holds.
                Assert.Equal(new[] { 7, 9, 10 }, l_plot.ChannelPlots.Take(3).Select(p => (int)p.m_channel));
                Assert.Equal(4, l_chart.Series.Select(s => s.Name).Distinct().Count());
                // A logarithmic axis can't start at 0, so the chart takes 1 as its minimum.
                Assert.Equal(1.0, l_chart.ChartAreas[0].AxisY.Minimum);
                l_app.Ui(() => l_plot.Close());

                // TimeDiff is chosen in the window before the time tool is run.
                l_app.Ui(() => l_app.Find<ComboBox>("cbEdgeType").SelectedItem = "TimeDiff");
                string l_time = Path.Combine(m_dir, "time.csv");
                Assert.Equal("Written: " + l_time, RunTool(l_app, "butTimeHisto", l_daq, l_time));
                // The pulse of channel 5 lasts 105 clock counts: bin 105 holds its 10 hits (+1).
                Assert.Equal("11", File.ReadLines(l_time).ElementAt(106).Split(';')[6]);
            }
        }

        [Fact]
        public void WordsAreDecodedByTheirId()
        {
            // Each word becomes one CSV row in order, so row i below comes from word i; two words
            // are built by DaqData.Word, the others are written in hex.
            uint[] l_words = { 0x00A40007, 0x1000002A, DaqData.Word(2, 3, 5, 2, 8, 77), DaqData.Word(3, 3, 5, 2, 5, 4095),
                0x4000002A, 0x50000100, 0x60A00009, 0x60B12345, 0x70000010, 0xF0210000 };
            var l_bytes = new byte[l_words.Length * 4];
            // BlockCopy lays the words out in the machine's byte order, the order in which the
            // tool decodes them.
            Buffer.BlockCopy(l_words, 0, l_bytes, 0, l_bytes.Length);
            string l_daq = DaqData.Write(m_dir, "words.daq", l_bytes), l_csv = Path.Combine(m_dir, "words.csv");
            string l_end = null;
            new AFE_DaqUtil().startDaqToCsv(l_daq, l_csv, e => l_end = e);
            // Called directly, the tool reports success with an empty end message, where the
            // window shows Written: and the path.
            Assert.Equal("", l_end);
            // Skip(1) drops the header row; columns are separated by semicolons.
            var l_rows = File.ReadAllLines(l_csv).Skip(1).Select(r => r.Split(';')).ToArray();
            Assert.Equal(new[] { "SpillHeader", "7", "5", "1" }, new[] { l_rows[0][0], l_rows[0][1], l_rows[0][2], l_rows[0][3] });
            Assert.Equal("42", l_rows[1][7]);
            // Column 0 holds the row type; columns 9 to 13 hold the hit fields.
            Assert.Equal(new[] { "HitTime", "3", "2", "5", "FallingEdge", "77" }, l_rows[2].Skip(9).Take(5).Prepend(l_rows[2][0]));
            Assert.Equal(new[] { "HitAmplitude", "BaselineLG", "4095" }, new[] { l_rows[3][0], l_rows[3][14], l_rows[3][15] });
            Assert.Equal("256", l_rows[5][8]);
            Assert.Equal(new[] { "SpillTrailer1A", "9" }, new[] { l_rows[6][0], l_rows[6][1] });
            Assert.Equal(new[] { "SpillTrailer1B", "291", "69" }, new[] { l_rows[7][0], l_rows[7][5], l_rows[7][6] });
            Assert.Equal("16", l_rows[8][4]);
            Assert.Equal("Special / DAQ END", l_rows[9][0]);
        }

        [Fact]
        public void EdgesOutOfOrderAreCountedAndAMissingFileIsReported()
        {
            // Rising 10 then rising 20 is the first fault; the falling edge at 30 pairs with the
            // rising edge at 20, a time difference of 10; the falling edge at 40 is the second
            // fault.
            uint[] l_words = { DaqData.Word(2, 2, 1, 0, 0, 10), DaqData.Word(2, 2, 1, 0, 0, 20),   // rising after rising
                DaqData.Word(2, 2, 1, 0, 8, 30), DaqData.Word(2, 2, 1, 0, 8, 40),                    // pair, then falling after falling
                DaqData.Word(2, 2, 1, 0, 0, 50), DaqData.Word(2, 2, 3, 2, 8, 60) };                  // tag two steps apart
            var l_bytes = new byte[l_words.Length * 4];
            Buffer.BlockCopy(l_words, 0, l_bytes, 0, l_bytes.Length);
            string l_daq = DaqData.Write(m_dir, "edges.daq", l_bytes), l_csv = Path.Combine(m_dir, "edges.csv");
            var l_util = new AFE_DaqUtil();
            string l_end = null;
            // The last argument picks channel 2, whose counters and histogram are read below.
            l_util.startDaqToTimeHisto(l_daq, l_csv, e => l_end = e, AFE_DaqUtil.EdgeType.TimeDiff, 2);
            Assert.Equal("", l_end);
            // One count for each of the three faults built above, none in the fourth counter.
            Assert.Equal(new ulong[] { 1, 1, 1, 0 }, l_util.BinErrors[2]);
            // Bin 10 holds the single clean pair, 30 − 20.
            Assert.Equal(1ul, l_util.DataHisto[2][10]);
            bool l_errors;
            // writeErrors returns null here, sets l_errors and writes an error file named after
            // the output, edges.ErrorBin.csv.
            Assert.Null(l_util.writeErrors(out l_errors));
            Assert.True(l_errors);
            Assert.Contains("RISING_AFTER_RISING;1", File.ReadAllText(Path.Combine(m_dir, "edges.ErrorBin.csv")));

            // Again on the same tool, with a clean pair, in a file an acquisition still holds open.
            l_words = new[] { DaqData.Word(2, 2, 1, 0, 0, 10), DaqData.Word(2, 2, 1, 0, 8, 30) };
            l_bytes = new byte[l_words.Length * 4];
            Buffer.BlockCopy(l_words, 0, l_bytes, 0, l_bytes.Length);
            string l_pair = DaqData.Write(m_dir, "pair.daq", l_bytes), l_pairCsv = Path.Combine(m_dir, "pair.csv");
            // This handle holds write access, so the tool can read the file only if it opens it
            // sharing both read and write.
            using (new FileStream(l_pair, FileMode.Open, FileAccess.ReadWrite))
                l_util.startDaqToTimeHisto(l_pair, l_pairCsv, e => l_end = e, AFE_DaqUtil.EdgeType.TimeDiff, 2);
            Assert.Equal("", l_end);
            // Only channel 2 gets a column, and NB counts its one pair.
            Assert.Equal("Index;CH2[NB=1]", File.ReadLines(l_pairCsv).First());
            // The same tool now reports no errors, so each run starts with cleared counters.
            Assert.Null(l_util.writeErrors(out l_errors));
            Assert.False(l_errors);
            // The default channel (all) of a 96-channel tool is beyond a 32-channel one.
            Assert.Throws<Exception>(() => new AFE_DaqUtil(32).startDaqToAmplitudeHisto(l_pair, Path.Combine(m_dir, "ch.csv"), e => l_end = e, AFE_DaqUtil.AmplitudeId.ComputeHG));

            // A missing input is reported through the end message and not thrown.
            new AFE_DaqUtil().startDaqToAmplitudeHisto(Path.Combine(m_dir, "none.daq"), Path.Combine(m_dir, "none.csv"), e => l_end = e, AFE_DaqUtil.AmplitudeId.ComputeHG);
            Assert.Equal("Input file doesn't exist anymore, impossible to convert", l_end);
        }
    }
}
