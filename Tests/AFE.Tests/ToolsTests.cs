/*
 * Drives tool windows and menu entries of the main window through AppHarness. These cover the
 * serial debug window sending and reading back text, loading a programmer image into the USB
 * chip's RAM and writing an EEPROM from it, the USB chip info box and LED, and the config
 * description and memory-layout exports. Menu clicks go through ClickMenu with any file path and
 * dialog answer to give, and the tests read the texts it returns. Image builds the firmware files
 * so that the checksum and the signature can each be spoiled on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AFE_JalbeniaFrontEnd.src;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Serial debug window, USB-chip firmware and info, and config export, from the menus. </summary>
    public class ToolsTests
    {
        readonly string m_dir = AppHarness.TempDir();

        [Fact]
        public void SerialDebugWindowEchoesWhatIsSent()
        {
            using (var l_app = new AppHarness())
            {
                l_app.ClickMenu("Tools", "Serial debug");
                var l_serial = l_app.Ui(() => Application.OpenForms.OfType<AFE_DebugSerialForm>().Single());
                // l_find runs the lookup on the UI thread and searches nested controls too.
                Func<string, Control> l_find = x_name => l_app.Ui(() => l_serial.Controls.Find(x_name, true)[0]);
                // 1500 bytes are read back as a whole 1024-byte packet and the rest.
                string l_text = string.Concat(Enumerable.Range(0, 300).Select(i => (i % 100).ToString("D5")));
                l_app.Ui(() =>
                {
                    l_find("txtDebugSerialTX").Text = l_text;
                    // 1500 to read arrives as 1024 bytes and then 476.
                    l_find("txtDebugSerialRXLevel").Text = "1500";
                    ((Button)l_find("butDebugSerialSend")).PerformClick();
                    ((Button)l_find("butDebugSerialReceive")).PerformClick();
                });
                // What is received is what was sent.
                Assert.Equal(l_text, l_app.Ui(() => l_find("txtDebugSerialRX").Text));

                l_app.Ui(() => ((CheckBox)l_find("chkDebugSerialAutoRX")).Checked = true);
                l_app.Ui(() => ((Button)l_find("butDebugSerialSend")).PerformClick());
                // With auto-receive on, the echoed text arrives unprompted and is appended to the
                // box.
                AppHarness.WaitFor(() => l_app.Ui(() => l_find("txtDebugSerialRX").Text) == l_text + l_text, 10000);
                // Read a byte at a time, characters of more than one byte still come whole.
                l_app.Ui(() =>
                {
                    ((CheckBox)l_find("chkDebugSerialAutoRX")).Checked = false;
                    l_find("txtDebugSerialRXLevel").Text = "1";
                    ((CheckBox)l_find("chkDebugSerialAutoRX")).Checked = true;
                    // In UTF-8, µ and é take two bytes each and € three, seven bytes in all.
                    l_find("txtDebugSerialTX").Text = "µé€";
                    ((Button)l_find("butDebugSerialSend")).PerformClick();
                });
                AppHarness.WaitFor(() => l_app.Ui(() => l_find("txtDebugSerialRX").Text) == l_text + l_text + "µé€", 10000);
                // So do they on Receive, a byte at a time.
                l_app.Ui(() => ((CheckBox)l_find("chkDebugSerialAutoRX")).Checked = false);
                System.Threading.Thread.Sleep(300);
                l_app.Ui(() =>
                {
                    ((Button)l_find("butDebugSerialSend")).PerformClick();
                    // Seven Receive clicks, one byte each, read the seven bytes of the text.
                    for (int i = 0; i < 7; i++) ((Button)l_find("butDebugSerialReceive")).PerformClick();
                });
                Assert.Equal(l_text + l_text + "µé€µé€", l_app.Ui(() => l_find("txtDebugSerialRX").Text));
                l_app.Ui(() => l_serial.Close());
            }
        }

        /// <summary> An image of two sections, x_data less its last word and that word; the checksum covers both. </summary>
        static byte[] Image(string x_signature, uint x_checksumDelta, params uint[] x_data)
        {
            // Each section is a word count, a load address and its words; 100 data words split
            // into 99 and 1.
            var l_words = new List<uint> { (uint)x_data.Length - 1, 0x40000000 };
            l_words.AddRange(x_data.Take(x_data.Length - 1));
            l_words.AddRange(new uint[] { 1, 0x40008000, x_data.Last() });
            // A section of count 0 closes the image, followed by the checksum: the sum of all data
            // words, taken in 64 bits and cut to 32, plus x_checksumDelta.
            l_words.AddRange(new uint[] { 0, 0x40000010, (uint)x_data.Sum(w => (long)w) + x_checksumDelta });
            // Four leading bytes hold the signature and the rest the words: 4 + 4 × 107 = 432
            // bytes for 100 data words.
            var l_image = new byte[4 + 4 * l_words.Count];
            System.Text.Encoding.ASCII.GetBytes(x_signature).CopyTo(l_image, 0);
            Buffer.BlockCopy(l_words.ToArray(), 0, l_image, 4, 4 * l_words.Count);
            return l_image;
        }

        [Fact]
        public void ProgrammerLoadedIntoRamProgramsTheEeprom()
        {
            // These 100 words sum past 32 bits, so the checksum wraps.
            var l_data = Enumerable.Range(0, 100).Select(i => (uint)(i * 0x01010101)).ToArray();
            string l_bad = DaqData.Write(m_dir, "badsum.img", Image("CY", 1, l_data));
            string l_prog = DaqData.Write(m_dir, "prog.img", Image("CY", 0, l_data));
            string l_noSignature = DaqData.Write(m_dir, "nosig.img", Image("XX", 0, l_data));
            // Set before the harness starts and cleared in finally, so no other test sees it.
            Environment.SetEnvironmentVariable("CYUSB_STUB_MODE", "bootloader");
            try
            {
                using (var l_app = new AppHarness())
                {
                    Func<string> l_device = () => l_app.Ui(() => l_app.Find<ComboBox>("cbDevice").Text);
                    Assert.Contains("0x00F3", l_device());
                    // The image whose checksum is one too high is refused; the second text
                    // returned carries the reason.
                    Assert.Contains("Checkum computed is different", l_app.ClickMenu("Tools", "USB chip: load programmer into RAM", l_bad, "OK")[1]);

                    l_app.ClickMenu("Tools", "USB chip: load programmer into RAM", l_prog);
                    // The device list changes to 0x4720 once the programmer runs, within 10
                    // seconds.
                    AppHarness.WaitFor(() => l_device().Contains("0x4720"), 10000);

                    Assert.Contains("I2C EEPROM firmware programming succeded", l_app.ClickMenu("Tools", "USB chip: program I2C EEPROM", l_prog, "OK")[1]);
                    // Without the CY signature the image is refused.
                    Assert.Contains("CY signature not found", l_app.ClickMenu("Tools", "USB chip: program I2C EEPROM", l_noSignature, "OK")[1]);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYUSB_STUB_MODE", null);
            }
        }

        [Fact]
        public void UsbChipInfoAndLed()
        {
            using (var l_app = new AppHarness())
            {
                // 16 packets of 1024 bytes give 16384.
                Assert.Contains("Dma buffer size = 16 x PacketSize = 16384", l_app.ClickMenu("Tools", "USB chip info", "OK").Single());
                l_app.ClickMenu("Tools", "USB chip LED on");
                Assert.Equal("USB chip LED on", l_app.Ui(() => l_app.Find<Label>("lblStatus").Text));
            }
        }

        [Fact]
        public void ExportsFollowTheConfig()
        {
            using (var l_app = new AppHarness())
            {
                l_app.Form.SetVariable("fpga.globalcontrol.L1HoldHG_Delay", 4321);
                // The form is refreshed from the config before exporting.
                l_app.Form.UpdateFormFromConfig();
                string l_json = Path.Combine(m_dir, "desc.json");
                l_app.ClickMenu("File", "Export config description", l_json);
                // The description takes the value just set as its default.
                Assert.Contains("\"Default\": 4321", File.ReadAllText(l_json));

                // The one name given yields a file per part, layout.FPGA.csv and layout.ASIC.csv.
                l_app.ClickMenu("File", "Export memory layout", Path.Combine(m_dir, "layout.csv"));
                var l_fpga = File.ReadAllLines(Path.Combine(m_dir, "layout.FPGA.csv"));
                Assert.StartsWith("Order;Check;Start Index", l_fpga[0]);
                Assert.Contains(l_fpga, l => l.Contains(";432;445;") && l.Contains("L1HoldHG_Delay"));
                Assert.Contains(File.ReadAllLines(Path.Combine(m_dir, "layout.ASIC.csv")), l => l.Contains("HG_SH_TimeConstant"));
            }
        }
    }
}
