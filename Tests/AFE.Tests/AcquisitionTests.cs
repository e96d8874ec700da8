/*
 * Tests acquisition through the main window. Each test points CYUSB_STUB_DAQFILE at a file of
 * generated spills, which the board then streams. The tests start a run with a DaqOptions mode and
 * either stop it once every byte has arrived or let it end by itself. They then read the summary
 * in lblDaqEnd and compare the written .daq file with the generated stream. xunit builds a new
 * instance for each test, so each test gets its own temp directory and sets and clears the
 * variable itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AFE_JalbeniaFrontEnd;
using AFE_JalbeniaFrontEnd.src;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Acquisition to a .daq file from the stand-in board's stream. </summary>
    public class AcquisitionTests : IDisposable
    {
        readonly string m_dir = AppHarness.TempDir();
        /// <summary>
        /// Three spills of 30 triggers over channels 1, 5 and 40. Each trigger has a header, three
        /// words per channel and two trailer words, which makes 12 words. Each spill adds a header
        /// and two trailer words, so 363 words, or 1452 bytes, per spill. The whole stream is 1089
        /// words, or 4356 bytes.
        /// </summary>
        readonly byte[] m_stream = DaqData.Spills(3, 30, 1, 5, 40);

        public AcquisitionTests()
        {
            // Set before the window is created by AppHarness, so the board that window opens
            // already streams this file.
            Environment.SetEnvironmentVariable("CYUSB_STUB_DAQFILE", DaqData.Write(m_dir, "stream.daq", m_stream));
        }

        public void Dispose()
        {
            // Cleared so that tests in other classes, which run later in the same process, see no
            // stream file.
            Environment.SetEnvironmentVariable("CYUSB_STUB_DAQFILE", null);
        }

        /// <summary>
        /// Starts a run and asserts that StartAcquisition hands back the file name. When x_stop is
        /// set, it stops only after lblXferBytes shows the whole stream length. It always waits for
        /// the transfer to end, then returns the end summary text.
        /// </summary>
        string Run(AppHarness x_app, string x_file, DaqOptions x_options, bool x_stop)
        {
            Assert.Equal(x_file, x_app.Form.StartAcquisition(x_file, x_options, true));
            if (x_stop)
            {
                Assert.True(x_app.Form.IsTransferingData);
                // As a user does, stop once the stream has been read.
                AppHarness.WaitFor(() => x_app.Ui(() => x_app.Find<Label>("lblXferBytes").Text) == "Bytes: " + m_stream.Length, 10000);
                x_app.Form.StopAcquisition();
            }
            AppHarness.WaitFor(() => !x_app.Form.IsTransferingData, 10000);
            return x_app.Ui(() => x_app.Find<Label>("lblDaqEnd").Text);
        }

        [Fact]
        public void StopDrainsTheStreamAndChecksTheStopAnswer()
        {
            using (var l_app = new AppHarness())
            {
                // With StopOnTimeout off, the run cannot end on its own before StopAcquisition is
                // called.
                l_app.Form.SetVariable("board.usbparam.StopOnTimeout", false);
                string l_file = Path.Combine(m_dir, "stopped.daq");
                // The file holds the 4356 stream bytes plus a 4-byte stop answer, so the summary
                // reads "4360 bytes, 0 errors.".
                Assert.Equal((m_stream.Length + 4) + " bytes, 0 errors.", Run(l_app, l_file, DaqOptions.ResetFifo, true));
                var l_bytes = File.ReadAllBytes(l_file);
                Assert.Equal(m_stream, l_bytes.Take(m_stream.Length));
                // The last four bytes, read little-endian, must be the stop answer 0x80000001.
                Assert.Equal(0x80000001u, BitConverter.ToUInt32(l_bytes, m_stream.Length));
                Assert.Equal(l_file, l_app.Form.DAQFilename);
            }
        }

        [Fact]
        public void RunEndsByItselfOnTimeoutOrWhenTheFileIsFull()
        {
            using (var l_app = new AppHarness())
            {
                string l_file = Path.Combine(m_dir, "timeout.daq");
                // With no stop, the run ends on a timeout, and the file equals the stream exactly,
                // with no stop answer after it.
                Assert.Equal(m_stream.Length + " bytes, timeout, 0 errors.", Run(l_app, l_file, DaqOptions.None, false));
                Assert.Equal(m_stream, File.ReadAllBytes(l_file));

                // The byte limit stops the run; it counts what was read, so the file holds it all.
                l_app.Form.SetVariable("board.usbparam.FileLimit", 1);
                Assert.Contains("file full", Run(l_app, Path.Combine(m_dir, "full.daq"), DaqOptions.None, false));
                // With timeout checks a timeout is counted, one every Timeout ms also where a
                // timeout does not stop the run, and the run goes on until stopped.
                l_app.Form.SetVariable("board.usbparam.FileLimit", 1024);
                l_app.Form.SetVariable("board.usbparam.Timeout", 200);
                l_app.Form.SetVariable("board.usbparam.StopOnTimeout", false);
                // A non-null return is enough here, because the run is stopped by hand below.
                Assert.True(l_app.Form.StartAcquisition(Path.Combine(m_dir, "errors.daq"), DaqOptions.TimeoutErrorChecks, true) != null);
                // 700 ms at a 200 ms timeout allows about three timeouts; the pattern below
                // accepts two or more to leave room for timing.
                System.Threading.Thread.Sleep(700);
                l_app.Form.StopAcquisition();
                AppHarness.WaitFor(() => !l_app.Form.IsTransferingData, 10000);
                Assert.Matches(@"^\d+ bytes, ([2-9]|\d{2,}) errors\.", l_app.Ui(() => l_app.Find<Label>("lblDaqEnd").Text));
            }
        }

        [Fact]
        public void RamCheckOnlyWritesTheCheckFile()
        {
            using (var l_app = new AppHarness())
            {
                string l_file = Path.Combine(m_dir, "ram.daq");
                // The result is not checked, because this mode writes check values instead of the
                // stream.
                Run(l_app, l_file, DaqOptions.RamCheckOnly, false);
                // Encoding.Unicode is UTF-16 little-endian; the check file holds "Name=;value"
                // entries in that encoding.
                string l_text = System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(l_file));
                Assert.StartsWith("Start=;", l_text);
                Assert.Contains("XferBytes=;" + m_stream.Length, l_text);
            }
        }
    }
}
