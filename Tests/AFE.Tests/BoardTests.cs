/*
 * Tests board jobs of the main window, each against a fresh window from AppHarness. Device
 * detection and the versions label are checked first, including a device list swapped by
 * reflection to include a device of another vendor. Further tests cover sending, verifying and
 * applying the config, direct parameters and status bits, probe setting, and a board ID the board
 * does not answer. Tests that set CYUSB_STUB_* variables clear them in finally, so a failing
 * assertion cannot leak a mode into the next window. Message boxes that an action opens are
 * answered through Drive, and their texts are checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using UFE_DramedorFrontEnd;
using UFE_DramedorFrontEnd.USB;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Board jobs of the main window on the stand-in board. </summary>
    public class BoardTests
    {
        /// <summary>
        /// Variable path used to make the config differ from what was sent to the board.
        /// </summary>
        const string Gain = "asics.asic1.channels[7].LG_Gain";

        /// <summary> A device list that adds a device of another vendor to the window's. </summary>
        class OtherVendorList : UFE_IUsbDeviceList, UFE_IUsbDevice
        {
            readonly UFE_IUsbDeviceList m_list;
            public OtherVendorList(UFE_IUsbDeviceList x_list) { m_list = x_list; }
            /// <summary>
            /// The empty accessors drop any handler, so the window never hears attach or remove
            /// events from this list.
            /// </summary>
            public event UsbAddRemoveHandler DeviceAttached { add { } remove { } }
            public event UsbAddRemoveHandler DeviceRemoved { add { } remove { } }
            public int Count { get { return m_list.Count + 1; } }
            /// <summary>
            /// Any index from the wrapped count upward returns this object. With the one listed
            /// board, selectDevice(1) therefore reaches the foreign device.
            /// </summary>
            public UFE_IUsbDevice this[int x_index] { get { return x_index < m_list.Count ? m_list[x_index] : this; } }
            /// <summary>
            /// Only the wrapped list holds resources, so disposal is passed on to it.
            /// </summary>
            public void Dispose() { m_list.Dispose(); }
            public string FriendlyName { get { return "Other device"; } }
            public UFE_IUsbTreeNode UsbTree { get { return null; } }
            public ushort ProductID { get { return 0x0001; } }
            public ushort VendorID { get { return 0x1234; } }
            public byte UsbAddress { get { return 2; } }
        }

        [Fact]
        public void DeviceAndVersionsShowOnStart()
        {
            // The top design's minor version comes from the low 4 bits of the board's answer.
            Environment.SetEnvironmentVariable("CYUSB_STUB_TOP_VERSION", "3.2");
            try
            {
                using (var l_app = new AppHarness())
                {
                    Assert.Contains("0x0C00", l_app.Ui(() => l_app.Find<ComboBox>("cbDevice").Text));
                    // Expected order is PID, top design, hardware, then library version, with the
                    // top design showing the 3.2 set above.
                    Assert.Equal("Versions (PID/top/hw/lib): 0 / 3.2 / 0 / 1", l_app.Ui(() => l_app.Find<Label>("lblFWversion").Text));
                    Assert.True(l_app.Ui(() => l_app.Find<Button>("butConfigure").Enabled));

                    // A listed device of another vendor is no board: the board selected before is
                    // dropped, and a handler never added is removed without harm.
                    var l_usb = l_app.Form.Usb;
                    l_usb.Devices.DeviceRemoved -= () => { };
                    // Replaces the window's device list in place, so the next selection sees the
                    // extra device.
                    typeof(UFE_USB).GetProperty("Devices").SetValue(l_usb, new OtherVendorList(l_usb.Devices));
                    Assert.Contains("no device", l_app.Ui(() => l_usb.selectDevice(1)));
                    // A refused selection must leave neither a device flag nor a readout endpoint
                    // behind.
                    Assert.False(l_app.Form.HasDevice || l_usb.ReadoutEPIn != null);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYUSB_STUB_TOP_VERSION", null);
            }
        }

        [Fact]
        public void WithoutDeviceTheBoardControlsAreDisabled()
        {
            // In this mode no device is listed, so the window must open without a board.
            Environment.SetEnvironmentVariable("CYUSB_STUB_MODE", "none");
            try
            {
                using (var l_app = new AppHarness())
                {
                    Assert.False(l_app.Form.HasDevice);
                    Assert.False(l_app.Ui(() => l_app.Find<Button>("butConfigure").Enabled || l_app.Find<Button>("butStartDaq").Enabled));
                    Assert.Contains("no device", l_app.Ui(() => l_app.Form.Text));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYUSB_STUB_MODE", null);
            }
        }

        [Fact]
        public void ConfigureSendsVerifiesAndAppliesAndVerifyCatchesAChange()
        {
            using (var l_app = new AppHarness())
            {
                Assert.False(l_app.Form.IsConfigSent);
                // A mode picked on the FPGA tab stays through a switch of its ASIC and is sent.
                l_app.Ui(() => { l_app.Find<ComboBox>("cbL1ThresholdMode").SelectedIndex = 1; l_app.Find<ComboBox>("cbFPGAAsicNum").SelectedIndex = 1; });
                // PerformClick runs the handler synchronously on the UI thread, so the status
                // label already holds its result.
                Assert.Contains("done", l_app.Ui(() => { l_app.Find<Button>("butConfigure").PerformClick(); return l_app.Find<Label>("lblStatus").Text; }));
                Assert.True(l_app.Form.IsConfigSent);
                Assert.Equal(1, l_app.Form.GetEnumVariable("fpga.globalcontrol.L1ThresholdMode"));
                Assert.True(l_app.Form.VerifyConfig());

                // Changing a variable and refreshing the form marks the config as no longer sent.
                l_app.Form.SetVariable(Gain, 33);
                l_app.Form.UpdateFormFromConfig();
                Assert.False(l_app.Form.IsConfigSent);
                bool l_same = true;
                // VerifyConfig shows a message box when it finds a difference, so it runs through
                // Drive, which answers OK and returns the box text.
                var l_boxes = l_app.Drive(() => l_same = l_app.Form.VerifyConfig(), "OK");
                Assert.False(l_same);
                Assert.Contains("LG_Gain=33", l_boxes.Single());

                // BoardConfigure with no argument both sends and applies, after which verification
                // passes again.
                Assert.True(l_app.Form.BoardConfigure());
                Assert.True(l_app.Form.VerifyConfig());
                // The board reports every device validated once the config is applied.
                Assert.True(l_app.Form.ReadStatus());
                // The four valid words cover the three ASICs and the FPGA.
                Assert.True(new[] { "ValidWordAsic0", "ValidWordAsic1", "ValidWordAsic2", "ValidWordFPGA" }.All(v => l_app.Form.GetBoolVariable("board.statusparam." + v)));

                // A value just set for the ASIC on the tab is compared, not the tab's older one.
                l_app.Form.SetVariable("asics.asic0.channels[3].HG_Gain", 5);
                l_boxes = l_app.Drive(() => l_same = l_app.Form.VerifyConfig(), "OK");
                Assert.Contains("HG_Gain=5", l_boxes.Single());
            }
        }

        [Fact]
        public void ApplyNeedsTheConfigSentFirst()
        {
            using (var l_app = new AppHarness())
            {
                bool l_applied = true;
                // Apply on its own, before any send, is refused with a "Wrong valid word" box. The
                // combined flags send first and then apply, which succeeds.
                var l_boxes = l_app.Drive(() => l_applied = l_app.Form.BoardConfigure(UFE_MainFormBase.SendMode.Apply), "OK");
                Assert.False(l_applied);
                Assert.Contains("Wrong valid word", l_boxes.Single());
                Assert.True(l_app.Form.BoardConfigure(UFE_MainFormBase.SendMode.Send | UFE_MainFormBase.SendMode.Apply));
            }
        }

        [Fact]
        public void DirectParametersAreSentAndStatusBitsComeBack()
        {
            using (var l_app = new AppHarness())
            {
                l_app.Form.SetVariable("board.directparam.GlobalTrigEn", true);
                l_app.Form.SetVariable("board.directparam.L0FifoReset", true);
                // The FIFO reset is one-shot: after sending, both the variable and its checkbox
                // read false again.
                Assert.True(l_app.Form.SetDirectParameters());
                Assert.False(l_app.Form.GetBoolVariable("board.directparam.L0FifoReset"));
                Assert.False(l_app.Ui(() => l_app.Form.Controls.Find("chkL0FifoReset_CH3", true).Cast<CheckBox>().Single().Checked));

                Assert.True(l_app.Form.ReadStatus());
                // GlobalTrigEn, set above, comes back in the status, while AsicEventEn, which was
                // never set, stays false.
                Assert.True(l_app.Form.GetBoolVariable("board.statusparam.GlobalTrigEn"));
                Assert.False(l_app.Form.GetBoolVariable("board.statusparam.AsicEventEn"));
                // Filtered on groupStatus, so the status copy of the checkbox is checked and not
                // another control of that name.
                Assert.True(l_app.Ui(() => l_app.Form.Controls.Find("chkGlobalTrigEn_CH0", true).Cast<CheckBox>().First(c => c.Parent.Name == "groupStatus").Checked));
            }
        }

        [Fact]
        public void ProbeIsSetAndAWrongAsicIsRefused()
        {
            using (var l_app = new AppHarness())
            {
                l_app.Ui(() => { l_app.Find<TextBox>("txtProbeAsicNum").Text = "2"; l_app.Find<TextBox>("txtProbeChannel").Text = "223"; });
                // No answers are given because no box is expected; Drive still waits until the
                // click handler returns.
                l_app.Drive(() => l_app.Find<Button>("butSetProbe").PerformClick());
                Assert.Equal("Probe set", l_app.Ui(() => l_app.Find<Label>("lblStatus").Text));

                l_app.Ui(() => l_app.Find<TextBox>("txtProbeAsicNum").Text = "3");
                // ASIC number 3 is out of range, so a box is opened and answered OK.
                var l_boxes = l_app.Drive(() => l_app.Find<Button>("butSetProbe").PerformClick(), "OK");
                Assert.Contains("Asic number must be set within the range", l_boxes.Single());
            }
        }

        [Fact]
        public void BoardIdForAnotherBoardTimesOutAndTheWindowStaysUsable()
        {
            using (var l_app = new AppHarness())
            {
                l_app.Ui(() => l_app.Find<NumericUpDown>("numBoardId").Value = 5);
                // Changing the numeric box changes the board ID the protocol addresses.
                Assert.Equal(5, l_app.Form.Protocol.Board);
                // No board answers ID 5, so ReadStatus reports a timeout in a box instead of
                // hanging.
                var l_boxes = l_app.Drive(() => l_app.Form.ReadStatus(), "OK");
                Assert.Contains("timeout or wrong board ID", l_boxes.Single());

                // 200 is above the maximum, so the ID is refused with a box.
                l_boxes = l_app.Drive(() => l_app.Form.SetBoardId(200), "OK");
                Assert.Contains("greater than maximum allowed board", l_boxes.Single());
                l_app.Form.SetBoardId(0);
                // Going back to ID 0 makes the board answer again, which shows the window was left
                // usable.
                Assert.True(l_app.Form.ReadStatus());
            }
        }
    }
}
