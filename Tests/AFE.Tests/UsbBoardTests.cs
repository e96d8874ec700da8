using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UFE_DramedorFrontEnd.Bootloader;
using UFE_DramedorFrontEnd.Protocol;
using UFE_DramedorFrontEnd.Thread;
using UFE_DramedorFrontEnd.USB;
using Xunit;

namespace AFE.Tests
{
    /// <summary>
    /// The project's USB, protocol, serial, readout and bootloader classes on the simulated board
    /// of the CyUSB stand-in (stubs/CyUSB).
    /// </summary>
    public class UsbBoardTests
    {
        // The program takes device indexes 0-3; these tests use 6 and 7 only.
        static readonly DeviceIndexList.DeviceIndex s_dev6 = new DeviceIndexList.DeviceIndex(6, 8);
        static readonly DeviceIndexList.DeviceIndex s_dev7 = new DeviceIndexList.DeviceIndex(7, 4);

        /// <summary> Sets the stand-in's settings for one test and restores them afterwards. </summary>
        sealed class StubSettings : IDisposable
        {
            static readonly string[] s_names = { "CYUSB_STUB_MODE", "CYUSB_STUB_DAQFILE", "CYUSB_STUB_TOP_VERSION" };
            readonly string[] m_saved = s_names.Select(Environment.GetEnvironmentVariable).ToArray();

            public StubSettings(string x_mode, string x_daqFile = null, string x_topVersion = null)
            {
                Environment.SetEnvironmentVariable(s_names[0], x_mode);
                Environment.SetEnvironmentVariable(s_names[1], x_daqFile);
                Environment.SetEnvironmentVariable(s_names[2], x_topVersion);
            }

            public void Dispose()
            {
                for (int i = 0; i < s_names.Length; i++)
                    Environment.SetEnvironmentVariable(s_names[i], m_saved[i]);
            }
        }

        static UFE_USB SelectBoard(bool x_onSerial = false)
        {
            var l_usb = new UFE_USB(() => { }, () => { }, b => { }, x_onSerial);
            l_usb.selectDevice(0);
            return l_usb;
        }

        static void Pump(Func<bool> x_done, int x_msTimeout = 10000)
        {
            var l_end = DateTime.Now.AddMilliseconds(x_msTimeout);
            while (!x_done())
            {
                if (DateTime.Now > l_end)
                    throw new TimeoutException("Condition not reached in time");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void NoDeviceModeListsNothing()
        {
            using (new StubSettings("none"))
            using (var l_usb = SelectBoard())
            {
                Assert.Equal(0, l_usb.Devices.Count);
                Assert.Null(l_usb.Device);
            }
        }

        [Fact]
        public void ApplicationBoardAnswersVersionsConfigAndStatus()
        {
            using (new StubSettings("app", null, "3.2"))
            using (var l_usb = SelectBoard())
            {
                Assert.True(l_usb.IsApplicationPIDrunning);
                Assert.Equal("0.2", l_usb.FX3FwVersion.ToString());
                Assert.True(l_usb.enableLed(true));
                string l_dma;
                Assert.True(l_usb.getDmaSize(out l_dma));
                Assert.Contains("Dma buffer size = 16 x PacketSize = 16384", l_dma);

                var l_protocol = new UFE_Protocol(l_usb, 0);
                Assert.Equal("3.2", l_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.TOP_DESIGN_FW).ToString());
                Assert.Equal("1.0", l_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.LIBRARY_FW).ToString());

                // Config: sent, read back, validated, applied; two devices kept apart.
                int[] l_config6 = { 0x12345678, unchecked((int)0x9ABCDEF0), 0x00010002, 0x7FFF8000 };
                int[] l_config7 = { 0x0BADF00D, 0x00000001 };
                l_protocol.sendConfig(s_dev6, l_config6);
                l_protocol.sendConfig(s_dev7, l_config7);
                Assert.Equal(l_config6, l_protocol.getConfig(s_dev6));
                Assert.Equal(l_config7, l_protocol.getConfig(s_dev7));
                l_protocol.validConfig(s_dev6);
                l_protocol.applyConfig((byte)s_dev6.Flag);
                // Device 7 was not validated: the board refuses to apply it.
                var l_ex = Assert.Throws<ProtocolException>(() => l_protocol.applyConfig((byte)(s_dev6.Flag | s_dev7.Flag)));
                Assert.Contains("Valid word not validated", l_ex.Message);

                // Status: GlobalTrigEn (direct bit 7) and HvOn (direct bit 9) come back as status bits 0 and 11.
                l_protocol.setDirectParam(0x0280);
                Assert.Equal(0x0801, l_protocol.readStatus());
                l_protocol.setDirectParam(0x0000);
                Assert.Equal(0x0000, l_protocol.readStatus());

                // Another board address gets no answer: the host times out.
                l_protocol.Board = 5;
                l_ex = Assert.Throws<ProtocolException>(() => l_protocol.readStatus());
                Assert.Contains("timeout", l_ex.Message);
                l_protocol.Board = 0;
                Assert.Equal("3.2", l_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.TOP_DESIGN_FW).ToString());
            }
        }

        [Fact]
        public void ReadoutStreamsTheDaqFileThenTheStopAnswer()
        {
            string l_dir = Path.Combine(Path.GetTempPath(), "afe-usb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_dir);
            try
            {
                byte[] l_daq = new byte[10 * 2048];
                new Random(7).NextBytes(l_daq);
                string l_daqFile = Path.Combine(l_dir, "in.daq");
                File.WriteAllBytes(l_daqFile, l_daq);
                string l_outFile = Path.Combine(l_dir, "out.daq");

                using (new StubSettings("app", l_daqFile))
                using (var l_usb = SelectBoard())
                {
                    var l_protocol = new UFE_Protocol(l_usb, 0);
                    bool l_ended = false;
                    using (var l_out = new FileStream(l_outFile, FileMode.Create))
                    {
                        var l_thread = new UFE_ThreadUniSyncIO(l_usb, (t, f) => l_ended = true);
                        l_protocol.startReadout(0);
                        l_thread.start(new UFE_ThreadSyncWriteFile(l_out, (ulong)l_daq.Length));
                        SpinWait.SpinUntil(() => l_ended, 10000);
                        Assert.True(l_ended);
                        l_protocol.stopReadout();
                        l_thread.close();
                    }
                    byte[] l_read = File.ReadAllBytes(l_outFile);
                    Assert.Equal(l_daq.Length + 4, l_read.Length);
                    Assert.Equal(l_daq, l_read.Take(l_daq.Length).ToArray());
                    l_protocol.checkStopReadout(BitConverter.ToUInt32(l_read, l_daq.Length), 1);
                }
            }
            finally
            {
                Directory.Delete(l_dir, true);
            }
        }

        [Fact]
        public void SerialLinkLoopsBackWhatIsWritten()
        {
            using (new StubSettings("app"))
            using (var l_usb = SelectBoard(true))
            {
                Assert.True(l_usb.OnSerialDetected);
                byte[] l_sent = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();
                Assert.True(l_usb.m_serial.Write(l_sent, 0, l_sent.Length));
                byte[] l_received = new byte[l_sent.Length];
                Assert.Equal(l_sent.Length, l_usb.m_serial.Read(l_received, 0, l_received.Length));
                Assert.Equal(l_sent, l_received);

                // The automatic reader reads on its own thread while this one writes.
                var l_text = new StringBuilder();
                using (new AutomaticReader(l_usb.m_serial, s => { lock (l_text) l_text.Append(s); }))
                {
                    foreach (char c in "hello board")
                        Assert.True(l_usb.m_serial.Write((byte)c));
                    Assert.True(SpinWait.SpinUntil(() => { lock (l_text) return l_text.ToString() == "hello board"; }, 10000));
                }
            }
        }

        /// <summary>
        /// A .img file: "CY", 2 header bytes, sections [length in words][address][data], a
        /// zero-length section whose address is the entry point, then the sum of all data words.
        /// </summary>
        static string WriteImage(string x_dir, string x_name, int x_checksumDelta = 0)
        {
            var l_words = new List<uint> { 0x1CB0 << 16 | 'Y' << 8 | 'C' };
            uint l_sum = 0;
            foreach (var l_section in new[] { new { Addr = 0x40000000u, Len = 40 }, new { Addr = 0x40008000u, Len = 3 } })
            {
                l_words.Add((uint)l_section.Len);
                l_words.Add(l_section.Addr);
                for (int i = 0; i < l_section.Len; i++)
                {
                    uint l_data = l_section.Addr * 7 + (uint)i * 0x01010101u;
                    l_words.Add(l_data);
                    l_sum += l_data;
                }
            }
            l_words.AddRange(new[] { 0u, 0x40000000u, l_sum + (uint)x_checksumDelta });
            byte[] l_bytes = new byte[l_words.Count * 4];
            Buffer.BlockCopy(l_words.ToArray(), 0, l_bytes, 0, l_bytes.Length);
            string l_path = Path.Combine(x_dir, x_name);
            File.WriteAllBytes(l_path, l_bytes);
            return l_path;
        }

        [Fact]
        public void BootloaderLoadsTheProgrammerWhichProgramsTheEeprom()
        {
            string l_dir = Path.Combine(Path.GetTempPath(), "afe-usb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_dir);
            var l_oldContext = SynchronizationContext.Current;
            var l_form = new Form();
            try
            {
                IntPtr l_handle = l_form.Handle;
                // As on the program's UI thread: device events arrive on this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                string l_good = WriteImage(l_dir, "good.img");
                string l_bad = WriteImage(l_dir, "bad.img", 1);
                int l_removed = 0, l_attached = 0, l_eventThread = -1;

                using (new StubSettings("bootloader"))
                using (var l_usb = new UFE_USB(() => { l_attached++; l_eventThread = Thread.CurrentThread.ManagedThreadId; },
                    () => l_removed++, b => { }))
                {
                    l_usb.selectDevice(0);
                    string l_end = null;
                    var l_boot = new UFE_Bootloader(l_form, l_usb, s => l_end = s, (b, s) => { });
                    Assert.True(l_boot.checkBootLoader());
                    Assert.True(((UFE_ICyFX3Device)l_usb.Device).IsBootLoaderRunning);

                    using (var l_file = File.OpenRead(l_good))
                        l_boot.downloadRAM(l_file);
                    Pump(() => l_attached > 0);
                    Assert.Equal(1, l_removed);
                    Assert.Equal(Thread.CurrentThread.ManagedThreadId, l_eventThread);

                    l_usb.selectDevice(0);
                    Assert.Equal(0x4720, l_usb.Device.ProductID);
                    Assert.False(l_boot.checkBootLoader());

                    using (var l_file = File.OpenRead(l_good))
                    {
                        Assert.True(l_boot.downloadFw(l_file));
                        Pump(() => l_end != null);
                    }
                    Assert.Equal("I2C EEPROM firmware programming succeded", l_end);

                    l_end = null;
                    using (var l_file = File.OpenRead(l_bad))
                    {
                        Assert.True(l_boot.downloadFw(l_file));
                        Pump(() => l_end != null);
                    }
                    Assert.Contains("Checkum computed is different", l_end);
                    l_boot.Dispose();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(l_oldContext);
                l_form.Dispose();
                Directory.Delete(l_dir, true);
            }
        }
    }
}
