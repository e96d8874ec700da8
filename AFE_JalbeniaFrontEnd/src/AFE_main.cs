/*
 * Main window of the front end. It builds an AFE_FEBconfig and an AFE_Graphical that mirrors it
 * onto the ASIC, FPGA and Board tabs, gives UFE_File the callbacks for config files and recent
 * menus, and stacks UFE_USB, AFE_Protocol and UFE_Bootloader for the board. Config moves from the
 * tabs into m_config through setConfigFromAllTab, then into packed buffers through
 * setVarToConfigBuffer before it is sent or compared; m_sentConfig keeps a copy of the last full
 * send. An acquisition opens a .daq file and runs a UFE_ThreadUniSyncIO whose end is marshalled
 * back to endAcquisition, while timerDaq polls that thread and any background AFE_DaqUtil
 * conversion. The Do... overrides are reached through UFE_MainFormBase's own methods, such as
 * BoardConfigure from butConfigure.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UFE_DramedorFrontEnd;
using UFE_DramedorFrontEnd.Bootloader;
using UFE_DramedorFrontEnd.Config;
using UFE_DramedorFrontEnd.File;
using UFE_DramedorFrontEnd.Protocol;
using UFE_DramedorFrontEnd.Thread;
using UFE_DramedorFrontEnd.USB;

namespace AFE_JalbeniaFrontEnd.src
{
    /// <summary>
    /// Main window: builds the config, its tabs and the file menu, and joins them to the board.
    /// </summary>
    public partial class AFE_main : UFE_MainFormBase
    {
        /// <summary>
        /// Name of the application settings file handed to UFE_File; it is read once in the
        /// constructor through readAppConfigFile.
        /// </summary>
        private const string m_appConfigFileName = "AFE_JalbeniaFrontEnd.AppConfig.xml";

        private AFE_FEBconfig m_config;
        private AFE_Graphical m_graphical;
        private UFE_File m_file;
        private UFE_USB m_usb;
        private AFE_Protocol m_protocol;
        private UFE_Bootloader m_bootloader;
        /// <summary>
        /// Buttons that need the application firmware; boardSelected enables or disables all of
        /// them together.
        /// </summary>
        private Control[] m_boardControls;
        /// <summary>
        /// True while listDevices attaches or removes, so that combo changes made by UFE_USB do not
        /// re-enter listDevices through cbDevice_SelectedIndexChanged.
        /// </summary>
        private bool m_listingDevices;
        /// <summary>
        /// Deep copies of the four buffers from the last send that reached every device. It is null
        /// before any send and after a send that failed part way, so IsConfigSent is then false.
        /// </summary>
        private int[][] m_sentConfig;
        /// <summary>
        /// Non-null exactly while a run is active: IsTransferingData, the start guard and timerDaq
        /// all test it, and endAcquisition clears it.
        /// </summary>
        private UFE_ThreadUniSyncIO m_daqThread;
        /// <summary>
        /// Opened ReadWrite so that endAcquisition can read the last word the board sent back out
        /// of it.
        /// </summary>
        private FileStream m_daqFile;
        private string m_daqFileName;
        /// <summary>
        /// Options of the current run, read again at its end to decide whether the stop answer is
        /// checked.
        /// </summary>
        private DaqOptions m_daqOptions;
        /// <summary>
        /// Set when a stop is asked for. It tells endAcquisition that stopReadout has already gone
        /// to the board, and it makes a second stop request do nothing.
        /// </summary>
        private bool m_daqStopRequested;
        /// <summary>
        /// The one running DAQ file conversion. While it is non-null, startDaqTool refuses to start
        /// another.
        /// </summary>
        private AFE_DaqUtil m_daqUtil;
        /// <summary>
        /// Image stream kept open while the background EEPROM download reads it. eepromProgrammed
        /// closes it, or menuProgramEeprom closes it at once when the download does not start.
        /// </summary>
        private FileStream m_eepromImage;

        public AFE_main()
        {
            InitializeComponent();
            Text = AFE_FEBconfig.GlobalConst.FORM_TITLE;

            // The config must exist before AFE_Graphical is built on it and lays out its controls
            // from it.
            m_config = new AFE_FEBconfig();
            m_graphical = new AFE_Graphical(this, m_config);
            m_graphical.buildDynamicControls(m_config);
            // Ten ASIC row names at x = 5. They line up with the rows that AFE_Graphical lays out
            // from y = 48.
            addRowLabels(tabAsic, 5, 48, "DAC4bTrigger_t", "DAC4bTrigger", "inputDAC", "HG_Gain", "LG_Gain", "inputDAC_En", "HG_CTest", "LG_CTest", "PA_DIS", "DiscriMask");
            // x = 0 is the cue addRowLabels uses to switch to the 7 pt font for the FPGA tab.
            addRowLabels(tabFPGA, 0, 48, "HitEn", "HG_En", "LG_En", "OR96tAdcEn");
            addRowLabels(tabFPGA, 0, 119, "TempEn");
            butAsicCopyToAll.Click += m_graphical.butCopyToAll_onClick;
            butFPGACopyToAll.Click += m_graphical.butCopyToAll_onClick;
            // Shows the default config before any file is read.
            setAllTabFromConfig(false);

            // UFE_File owns file names and recent lists and works only through these callbacks. It
            // reads and writes through m_config, keeps the tabs and config in step, and refreshes
            // the label.
            m_file = new UFE_File(readConfigFile, m_config.writeToFile,
                menuRecentFiles, menuRecentFiles_Click, menuRecentScripts, menuRecentScripts_Click,
                m_graphical.clearChanged, updateFileLabel, m_config.setDefault,
                setAllTabFromConfig, setConfigFromAllTab, m_appConfigFileName);
            m_file.readAppConfigFile();
            // m_file is now assigned, so the label shows its file name, or "(new config)" when the
            // name is empty.
            updateFileLabel(false);

            // "None" and "All" are left out so only single options can be ticked;
            // butStartDaq_Click parses the ticked names back and ORs them.
            clbDaqOptions.Items.AddRange(Enum.GetNames(typeof(DaqOptions)).Where(n => n != "None" && n != "All").ToArray());
            cbAmplitudeId.Items.AddRange(Enum.GetNames(typeof(AFE_DaqUtil.AmplitudeId)).Where(n => n != "None").ToArray());
            // Starts with the first entry selected so the histogram buttons always have a choice
            // to read.
            cbAmplitudeId.SelectedIndex = 0;
            cbEdgeType.Items.AddRange(Enum.GetNames(typeof(AFE_DaqUtil.EdgeType)).Where(n => n != "None").ToArray());
            cbEdgeType.SelectedIndex = 0;
            m_boardControls = new Control[] { butConfigure, butVerifyConfig, butReadStatus, butSetDirectParam, butSetProbe, butStartDaq };
            m_usb = new UFE_USB(usbDeviceAttached, usbDeviceRemoved, boardSelected);
            m_protocol = new AFE_Protocol(m_usb);
            // Progress is shown as step, then percent: a step "Erase" at 40 reads "Erase 40 %".
            m_bootloader = new UFE_Bootloader(this, m_usb, eepromProgrammed, (x_percent, x_step) => lblStatus.Text = x_step + " " + x_percent + " %");
            // Lists the devices once at start, so a board that is already plugged in is picked up
            // without an attach event.
            listDevices(UFE_USB.SetDevice.ATTACH);
        }

        //------------------------------------
        // Config and tabs
        //------------------------------------

        /// <summary>
        /// Names the rows of per-channel controls that AFE_Graphical lays out 17 px apart. The
        /// FPGA tab's boxes start at 60 px, so its labels take a smaller font to show whole there.
        /// </summary>
        private static void addRowLabels(Control x_tab, int x_x, int x_y, params string[] x_names)
        {
            // Label i sits at x_y + 17 * i. For tabAsic the tenth name, DiscriMask (i = 9), lands
            // at 48 + 153 = 201.
            for (int i = 0; i < x_names.Length; i++)
                x_tab.Controls.Add(new Label { Text = x_names[i], Location = new System.Drawing.Point(x_x, x_y + 17 * i), AutoSize = true,
                    Font = x_x == 0 ? new System.Drawing.Font(x_tab.Font.FontFamily, 7f) : x_tab.Font });
        }

        /// <summary>
        /// Shows the config file name, with a star while it has unsaved changes.
        /// </summary>
        public void updateFileLabel(bool x_changed)
        {
            // m_file can still be null here, because this method is handed to UFE_File's
            // constructor before the field is assigned. For a file "run.xml" with changes, the
            // label reads "Config: run.xml *".
            string l_name = m_file == null || m_file.m_fileName == "" ? "(new config)" : m_file.m_fileName;
            lblFileName.Text = "Config: " + l_name + (x_changed ? " *" : "");
        }

        private bool readConfigFile(string x_fileName)
        {
            bool l_migrated;
            // A non-null message is a warning about the file's content, shown here. The migrated
            // flag is what goes back to UFE_File.
            string l_message = m_config.readFromFile(x_fileName, out l_migrated);
            if (l_message != null)
                ShowMessageBox(l_message, "Config file read", MessageSeverity.Warning);
            return l_migrated;
        }

        /// <summary>
        /// Parsed from the combo text each time it is read; text that is not a number from 0 to 255
        /// makes Convert.ToByte throw.
        /// </summary>
        private byte AsicNum { get { return Convert.ToByte(cbAsicNum.Text); } }
        private byte FPGAAsicNum { get { return Convert.ToByte(cbFPGAAsicNum.Text); } }

        private void setAllTabFromConfig(bool x_forceChange)
        {
            // Only the ASIC chosen in cbAsicNum is shown, and the FPGA tab shows the part of the
            // FPGA config that belongs to cbFPGAAsicNum.
            m_graphical.setAsicTabFromConfig(AsicNum, m_config.m_asics.getAsic(AsicNum), x_forceChange);
            m_graphical.setFPGATabFromConfig(FPGAAsicNum, m_config.m_fpga, x_forceChange);
            m_graphical.setBoardTabFromConfig(m_config.m_board, x_forceChange);
        }

        private void setConfigFromAllTab()
        {
            // Only the selected ASIC's page is taken from the tab. Callers still need
            // setVarToConfigBuffer before the buffers reflect it.
            var l_asic = m_config.m_asics.getAsic(AsicNum);
            m_graphical.setConfigFromAsicTab(AsicNum, ref l_asic);
            m_graphical.setConfigFromFPGATab(FPGAAsicNum, ref m_config.m_fpga);
            m_graphical.setConfigFromBoardTab(ref m_config.m_board);
        }

        //------------------------------------
        // Menus
        //------------------------------------

        private void menuNew_Click(object sender, EventArgs e)
        {
            // The Changed flag of the tabs is passed so UFE_File knows whether there are unsaved
            // edits.
            m_file.newFileMenu(m_graphical.Changed);
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            m_file.openFileMenu(m_graphical.Changed);
        }

        private void menuSave_Click(object sender, EventArgs e)
        {
            m_file.saveFileMenu();
        }

        private void menuSaveAs_Click(object sender, EventArgs e)
        {
            m_file.saveFileMenu(true);
        }

        private void menuRecentFiles_Click(object sender, EventArgs e)
        {
            // The text of a recent-files item is the path itself.
            m_file.openFileMenu(m_graphical.Changed, ((MenuItem)sender).Text);
        }

        private void menuRunScript_Click(object sender, EventArgs e)
        {
            string l_script = askFile(new OpenFileDialog(), "C# scripts (*.cs)|*.cs", UFE_File.DirectoryCategory.Script);
            if (l_script != null)
                runScript(l_script);
        }

        private void menuRecentScripts_Click(object sender, EventArgs e)
        {
            runScript(((MenuItem)sender).Text);
        }

        private void runScript(string x_script)
        {
            // The script goes into the recent list before it runs, so it is listed even if running
            // it fails.
            m_file.updateMenuRecent(x_script, "RecentScriptFiles", menuRecentScripts, menuRecentScripts_Click);
            RunScript(x_script);
        }

        private void menuExportJson_Click(object sender, EventArgs e)
        {
            string l_file = askFile(new SaveFileDialog(), "JSON files (*.json)|*.json", UFE_File.DirectoryCategory.ConfigExport);
            if (l_file == null)
                return;
            try
            {
                // Takes the tabs first so the exported JSON matches what the window shows.
                setConfigFromAllTab();
                File.WriteAllText(l_file, UFE_ConfigToJson.CreateConfigDescJson(m_config));
                lblStatus.Text = "Written: " + l_file;
            }
            catch (Exception ex)
            {
                showError(ex, "Config export");
            }
        }

        /// <summary>
        /// Writes the memory layout of an ASIC and of the FPGA, next to the chosen name.
        /// </summary>
        private void menuExportCsv_Click(object sender, EventArgs e)
        {
            string l_file = askFile(new SaveFileDialog(), "CSV files (*.csv)|*.csv", UFE_File.DirectoryCategory.ConfigExport);
            if (l_file == null)
                return;
            try
            {
                // ChangeExtension replaces the chosen extension: "run.csv" gives "run.ASIC.csv"
                // and "run.FPGA.csv". The ASIC layout is taken from ASIC 0.
                UFE_ConfigToCsv.WriteMemoryLayout(Path.ChangeExtension(l_file, ".ASIC.csv"), m_config.m_asics.getAsic(0));
                UFE_ConfigToCsv.WriteMemoryLayout(Path.ChangeExtension(l_file, ".FPGA.csv"), m_config.m_fpga);
                lblStatus.Text = "Written: " + Path.ChangeExtension(l_file, ".ASIC.csv") + ", .FPGA.csv";
            }
            catch (Exception ex)
            {
                showError(ex, "Config export");
            }
        }

        private void menuSerialDebug_Click(object sender, EventArgs e)
        {
            new AFE_DebugSerialForm(m_usb).Show();
        }

        /// <summary>
        /// Loads a programmer image into the USB chip's RAM while the chip runs its bootloader; it
        /// then comes back under the programmer's identity.
        /// </summary>
        private void menuLoadRam_Click(object sender, EventArgs e)
        {
            try
            {
                // HasDevice is tested first, so checkBootLoader is not called without a device.
                // Throwing routes the failure through the same showError as a failed download.
                if (!HasDevice || !m_bootloader.checkBootLoader())
                    throw new InvalidOperationException("The USB chip is not running its bootloader");
                string l_image = askFile(new OpenFileDialog(), "USB chip images (*.img)|*.img", UFE_File.DirectoryCategory.EepromImage);
                if (l_image == null)
                    return;
                // This download is synchronous, so the image can be closed as soon as it returns.
                using (var l_file = File.OpenRead(l_image))
                    m_bootloader.downloadRAM(l_file);
                lblStatus.Text = "Programmer loaded into the USB chip's RAM";
            }
            catch (Exception ex)
            {
                showError(ex, "USB chip firmware");
            }
        }

        /// <summary>
        /// Programs the USB chip's I2C EEPROM with an image; the download runs in the background.
        /// </summary>
        private void menuProgramEeprom_Click(object sender, EventArgs e)
        {
            string l_image = askFile(new OpenFileDialog(), "USB chip images (*.img)|*.img", UFE_File.DirectoryCategory.EepromImage);
            // The file is asked for before the device is checked; with no device, the method
            // returns without a message.
            if (l_image == null || !HasDevice)
                return;
            m_eepromImage = File.OpenRead(l_image);
            // downloadFw works on in the background, so the stream stays open in m_eepromImage. A
            // false return means nothing will read it, so it is closed here.
            if (!m_bootloader.downloadFw(m_eepromImage))
                m_eepromImage.Close();
        }

        private void eepromProgrammed(string x_message)
        {
            // Null-conditional, since the callback can come without an open image.
            m_eepromImage?.Close();
            lblStatus.Text = x_message;
            ShowMessageBox(x_message, "USB chip firmware", MessageSeverity.Information);
        }

        private void menuUsbInfo_Click(object sender, EventArgs e)
        {
            try
            {
                string l_info;
                // A false return becomes an exception so it is reported through the same catch as
                // a thrown error.
                if (!m_usb.getDmaSize(out l_info))
                    throw new InvalidOperationException("The USB chip did not give its DMA layout");
                ShowMessageBox(l_info, "USB chip info", MessageSeverity.Information);
            }
            catch (Exception ex)
            {
                showError(ex, "USB chip info");
            }
        }

        private void menuLed_Click(object sender, EventArgs e)
        {
            try
            {
                // One handler serves both LED items; the sender decides on or off. A false return
                // from enableLed means the firmware has no LED control.
                bool l_on = sender == menuLedOn;
                lblStatus.Text = m_usb.enableLed(l_on) ? "USB chip LED " + (l_on ? "on" : "off") : "The USB chip's firmware has no LED control";
            }
            catch (Exception ex)
            {
                showError(ex, "USB chip LED");
            }
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        //------------------------------------
        // Board
        //------------------------------------

        private void usbDeviceAttached()
        {
            listDevices(UFE_USB.SetDevice.ATTACH);
        }

        private void usbDeviceRemoved()
        {
            listDevices(UFE_USB.SetDevice.REMOVE);
        }

        private void cbDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_listingDevices)
                listDevices(UFE_USB.SetDevice.SELECT);
        }

        /// <summary>
        /// Fills or reads the device combo through UFE_USB and shows the selected board in the title.
        /// </summary>
        private void listDevices(UFE_USB.SetDevice x_type)
        {
            // True only for ATTACH and REMOVE; a SELECT comes from the user's own choice in the
            // combo.
            m_listingDevices = x_type != UFE_USB.SetDevice.SELECT;
            try
            {
                // setDevice fills or reads cbDevice, and its returned text is added to the title.
                Text = AFE_FEBconfig.GlobalConst.FORM_TITLE + " - " + m_usb.setDevice(x_type, cbDevice);
            }
            catch (Exception ex)
            {
                showError(ex, "USB device");
            }
            finally
            {
                // Cleared in any case, so a failed listing does not block later user selections.
                m_listingDevices = false;
            }
        }

        /// <summary>
        /// Called by UFE_USB after each selection: the board controls work only with the application
        /// firmware, whose versions are then read.
        /// </summary>
        private void boardSelected(bool x_applicationRunning)
        {
            // Without the application firmware (for instance while the bootloader runs), every
            // board button is disabled.
            foreach (Control l_control in m_boardControls)
                l_control.Enabled = x_applicationRunning;
            // Reset before the early return, so a board without the application shows no stale
            // version.
            lblFWversion.Text = "FW Version :";
            if (!x_applicationRunning)
                return;
            try
            {
                // The top design version is kept apart because it is also checked against the
                // config's minimum.
                var l_top = m_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.TOP_DESIGN_FW);
                m_graphical.firmwareVersion(m_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.PID), l_top,
                    m_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.LIBRARY_FW),
                    m_protocol.firmwareVersion(UFE_Protocol.UFE_Command.FirmwareVersionId.HW));
                // A board that is too old only gets a warning; the board controls stay enabled.
                if (l_top < m_config.MinFpgaVersion)
                    ShowMessageBox(String.Format("The board's top design {0} ({1}) is older than {2}, the oldest this config fits.",
                        l_top, AFE_FEBconfig.FirmwareVIds.Ids.GetIdentifier(l_top.MajorVersion, l_top.MinorVersion).FriendlyName, m_config.MinFpgaVersion),
                        "Firmware version", MessageSeverity.Warning);
            }
            catch (Exception ex)
            {
                showError(ex, "Firmware version");
            }
        }

        /// <summary>
        /// Shows an error of the protocol or USB layers; during a script the exception is passed on
        /// to it.
        /// </summary>
        private static void showError(Exception x_ex, string x_caption)
        {
            ShowMessageBox(x_ex.Message, x_caption, MessageBoxButtons.OK, DialogResult.OK, MessageSeverity.Error, x_ex);
        }

        private void numBoardId_ValueChanged(object sender, EventArgs e)
        {
            // SetBoardId ends in DoSetBoardId, which writes numBoardId.Value back; the value is
            // the same, so ValueChanged does not fire again.
            SetBoardId((byte)numBoardId.Value);
        }

        private void butConfigure_Click(object sender, EventArgs e)
        {
            // Each ticked box adds one flag. With none ticked the mode is None, and
            // DoBoardConfigure does none of send, verify or apply.
            var l_mode = (chkSend.Checked ? SendMode.Send : SendMode.None) | (chkVerify.Checked ? SendMode.Verify : SendMode.None) | (chkApply.Checked ? SendMode.Apply : SendMode.None);
            lblStatus.Text = "Configure (" + l_mode + ")" + (BoardConfigure(l_mode) ? " done" : " failed");
        }

        private void butVerifyConfig_Click(object sender, EventArgs e)
        {
            lblStatus.Text = VerifyConfig() ? "The board holds the window's config" : "The board's config differs or could not be read";
        }

        private void butReadStatus_Click(object sender, EventArgs e)
        {
            ReadStatus();
        }

        private void butSetDirectParam_Click(object sender, EventArgs e)
        {
            SetDirectParameters();
        }

        private void butSetProbe_Click(object sender, EventArgs e)
        {
            try
            {
                // Both boxes are parsed as bytes; text that is not a number throws and is shown as
                // a Set probe error.
                m_protocol.setProbe(Convert.ToByte(m_graphical.m_txtProbeAsic.Text), Convert.ToByte(m_graphical.m_txtProbeCh.Text));
                lblStatus.Text = "Probe set";
            }
            catch (Exception ex)
            {
                showError(ex, "Set probe");
            }
        }

        //------------------------------------
        // Acquisition and DAQ files
        //------------------------------------

        /// <summary>
        /// Starts an acquisition to x_fileName (asked with a dialog when empty) with the given options;
        /// unless x_async, a script waits for its end.
        /// </summary>
        public string StartAcquisition(String x_fileName, DaqOptions x_options = DaqOptions.None, bool x_async = false)
        {
            // Forwards to the base class overload with the options as UInt16.
            return StartAcquisition(x_fileName, (UInt16)x_options, x_async);
        }

        private void butStartDaq_Click(object sender, EventArgs e)
        {
            DaqOptions l_options = DaqOptions.None;
            // Ticked names are parsed back into flags and ORed; with nothing ticked the options
            // stay None.
            foreach (string l_name in clbDaqOptions.CheckedItems)
                l_options |= (DaqOptions)Enum.Parse(typeof(DaqOptions), l_name);
            // Passing null as the file name makes DoStartAcquisition ask for the file with a
            // dialog.
            DoStartAcquisition(null, (UInt16)l_options);
        }

        private void butStopDaq_Click(object sender, EventArgs e)
        {
            StopAcquisition();
        }

        /// <summary> Called by the readout thread when it ends. </summary>
        private void daqThreadEnded(bool x_timeout, bool x_full)
        {
            // Runs on the readout thread. BeginInvoke queues endAcquisition on the UI thread,
            // which it needs to touch controls, and does not block the ending thread.
            BeginInvoke(new Action(() => endAcquisition(x_timeout, x_full)));
        }

        /// <summary>
        /// Stops the board's readout if the thread ended by itself (timeout or file full), drains
        /// the last data and reports the run. After a stop asked for, the board's data end with the
        /// stop answer, which is checked; otherwise what is left on the endpoint is dropped.
        /// </summary>
        private void endAcquisition(bool x_timeout, bool x_full)
        {
            string l_end = "";
            bool l_answerRead = false;
            try
            {
                // After a requested stop, DoStopAcquisition has already sent stopReadout, so it is
                // sent here only when the thread ended by itself.
                if (!m_daqStopRequested)
                    m_protocol.stopReadout();
                // The thread is closed before the file is read, so the check sees the final data.
                m_daqThread.close();
                if (m_daqStopRequested && !m_daqOptions.HasFlag(DaqOptions.RamCheckOnly))
                {
                    var l_word = new byte[4];
                    // The last four bytes written are the board's stop answer, taken in the
                    // machine's byte order.
                    m_daqFile.Seek(-4, SeekOrigin.End);
                    m_daqFile.Read(l_word, 0, 4);
                    m_protocol.checkStopReadout(BitConverter.ToUInt32(l_word, 0), 1);
                    l_answerRead = true;
                }
            }
            catch (Exception ex)
            {
                l_end = " " + ex.Message;
            }
            // When the answer was not checked (no stop request, a RAM check run, or an exception),
            // data left on endpoint 1 is dropped, but only if a device is still present.
            if (!l_answerRead && m_usb.Device != null)
                m_usb.resetEPxInDMA(1);
            m_daqFile.Close();
            lblXferBytes.Text = "Bytes: " + m_daqThread.XferBytes;
            // For 2048 bytes, a timeout and no errors this reads "2048 bytes, timeout, 0 errors.",
            // followed by any exception message.
            lblDaqEnd.Text = String.Format("{0} bytes{1}{2}, {3} errors.{4}", m_daqThread.XferBytes, x_timeout ? ", timeout" : "", x_full ? ", file full" : "", m_daqThread.Errors, l_end);
            // Clearing the thread ends IsTransferingData and lets timerDaq stop itself.
            m_daqThread = null;
            butStopDaq.Enabled = false;
            // Start is enabled again only if the application firmware is still running.
            butStartDaq.Enabled = m_usb.IsApplicationPIDrunning;
        }

        private void timerDaq_Tick(object sender, EventArgs e)
        {
            if (m_daqThread != null)
            {
                lblXferBytes.Text = "Bytes: " + m_daqThread.XferBytes;
                lblXferRate.Text = "Rate: " + m_daqThread.XferRate + " kB/s";
            }
            if (m_daqUtil != null)
                progressDaqTool.Value = (int)(100 * Math.Min(1.0, m_daqUtil.ProgressValue));
            // The timer is shared by runs and conversions and stops only when neither is active.
            if (m_daqThread == null && m_daqUtil == null)
                timerDaq.Stop();
        }

        private string askFile(FileDialog x_dialog, string x_filter, UFE_File.DirectoryCategory x_folder)
        {
            // The dialog passed in is disposed here.
            using (x_dialog)
            {
                // An "All files" entry is always added after the given filter.
                x_dialog.Filter = x_filter + "|All files (*.*)|*.*";
                x_dialog.InitialDirectory = m_file.GetLastDirectory(x_folder);
                if (x_dialog.ShowDialog() != DialogResult.OK)
                    return null;
                // The folder is remembered per category, so DAQ, script and export dialogs each
                // reopen where they were last used.
                m_file.SetLastDirectory(x_folder, Path.GetDirectoryName(x_dialog.FileName));
                return x_dialog.FileName;
            }
        }

        private void butDaqToCsv_Click(object sender, EventArgs e)
        {
            // The empty suffix tells daqToolEnded this is a plain CSV, not a histogram.
            startDaqTool("", (x_util, x_in, x_out, x_end) => x_util.startDaqToCsv(x_in, x_out, x_end, 0, true));
        }

        private void butAmplitudeHisto_Click(object sender, EventArgs e)
        {
            // The combo index is cast straight to the enum, and the enum name becomes the file
            // suffix.
            var l_amplitude = (AFE_DaqUtil.AmplitudeId)cbAmplitudeId.SelectedIndex;
            startDaqTool("." + l_amplitude, (x_util, x_in, x_out, x_end) => x_util.startDaqToAmplitudeHisto(x_in, x_out, x_end, l_amplitude, (byte)numHistoChannel.Value, 0, true));
        }

        private void butTimeHisto_Click(object sender, EventArgs e)
        {
            var l_edge = (AFE_DaqUtil.EdgeType)cbEdgeType.SelectedIndex;
            startDaqTool("." + l_edge, (x_util, x_in, x_out, x_end) => x_util.startDaqToTimeHisto(x_in, x_out, x_end, l_edge, (byte)numHistoChannel.Value, 0, true));
        }

        /// <summary>
        /// Asks for the .daq file and the CSV to write, then runs the conversion in the background.
        /// </summary>
        private void startDaqTool(string x_suffix, Action<AFE_DaqUtil, string, string, Action<string>> x_start)
        {
            // Only one conversion at a time; a second click while one runs is ignored without a
            // message.
            if (m_daqUtil != null)
                return;
            string l_in = askFile(new OpenFileDialog(), "DAQ files (*.daq)|*.daq", UFE_File.DirectoryCategory.DAQ);
            if (l_in == null)
                return;
            // The default output name is built from the input: "run.daq" with the suffix ".X"
            // proposes "run.X.csv".
            string l_out = askFile(new SaveFileDialog { FileName = Path.GetFileNameWithoutExtension(l_in) + x_suffix + ".csv" }, "CSV files (*.csv)|*.csv", UFE_File.DirectoryCategory.DAQ);
            if (l_out == null)
                return;
            var l_util = new AFE_DaqUtil();
            // The local l_util is captured by the end callback, so daqToolEnded gets this
            // conversion's object even after m_daqUtil is cleared.
            m_daqUtil = l_util;
            lblDaqToolEnd.Text = "Converting " + Path.GetFileName(l_in) + "...";
            timerDaq.Start();
            try
            {
                // The end callback may come from another thread; BeginInvoke moves the report onto
                // the UI thread.
                x_start(l_util, l_in, l_out, x_end => BeginInvoke(new Action(() => daqToolEnded(l_util, x_end, x_suffix != ""))));
            }
            catch (Exception ex)
            {
                // Cleared on failure so a new conversion can start; the timer stops itself on its
                // next tick.
                m_daqUtil = null;
                showError(ex, "DAQ file");
            }
        }

        /// <summary>
        /// Reports the end of a conversion; a histogram also writes its bin errors, and an
        /// amplitude histogram opens in the histogram window.
        /// </summary>
        private void daqToolEnded(AFE_DaqUtil x_util, string x_end, bool x_histogram)
        {
            // Cleared first, so a new conversion may be started from this point.
            m_daqUtil = null;
            progressDaqTool.Value = 100;
            // An empty end message means success; any other text is the report itself.
            string l_report = x_end == "" ? "Written: " + x_util.FilenameOut : x_end;
            bool l_errors = false;
            if (x_histogram)
            {
                // writeErrors may return null, which adds nothing. Its out flag says whether bin
                // errors were found.
                l_report += x_util.writeErrors(out l_errors) ?? "";
                if (l_errors)
                    l_report += " (bin errors written next to it)";
            }
            lblDaqToolEnd.Text = l_report;
            // The plot window opens only when the util reports an amplitude selection.
            if (x_util.AmplitudeIdSelected != AFE_DaqUtil.AmplitudeId.None)
            {
                // The plot is flagged as having errors when bins had errors or the conversion
                // ended with a message.
                var l_plot = new AFE_AmplHistoPlot(x_util.NbChannels, x_util.NbBins) { Data = x_util.DataHisto, NbBinEvents = x_util.NbBinEvents, Errors = l_errors || x_end != "" };
                l_plot.SelectedChannel = x_util.SelectedChannel;
                l_plot.FigureName = Path.GetFileNameWithoutExtension(x_util.FilenameOut);
                l_plot.Show();
                l_plot.plot();
            }
        }

        /// <summary> The config buffers of the ASICs, then the FPGA's, as AFE_FEBconfig packs them. </summary>
        private int[][] ConfigBuffers
        {
            // A new outer array on each call, but the inner arrays belong to m_config;
            // m_sentConfig therefore stores clones. The order must match ConfigDevices index for
            // index.
            get { return new[] { m_config.m_asicsConfigBuffer[0], m_config.m_asicsConfigBuffer[1], m_config.m_asicsConfigBuffer[2], m_config.m_fpgaConfigBuffer }; }
        }

        private static DeviceIndexList.DeviceIndex[] ConfigDevices
        {
            // Same order as ConfigBuffers: the three ASICs, then the FPGA.
            get { return new[] { AFE_FEBconfig.ConfigDevices.Asic0, AFE_FEBconfig.ConfigDevices.Asic1, AFE_FEBconfig.ConfigDevices.Asic2, AFE_FEBconfig.ConfigDevices.FPGA }; }
        }

        //------------------------------------
        // UFE_MainFormBase
        //------------------------------------

        public override Object Config { get { return m_config; } }

        protected override void DoUpdateFormFromConfig()
        {
            // The redraw is forced after the config has been changed through the base class, and
            // the label is then marked as changed.
            setAllTabFromConfig(true);
            updateFileLabel(true);
        }

        protected override void DoNewConfig()
        {
            m_file.newFileMenu(m_graphical.Changed);
        }

        protected override bool DoOpenConfigFile(String x_FileName)
        {
            return m_file.openFileMenu(m_graphical.Changed, x_FileName);
        }

        protected override bool DoSaveConfigFile(String x_FileName = null)
        {
            // A given name replaces the current file name before saving; null or empty saves under
            // the current name.
            if (!String.IsNullOrEmpty(x_FileName))
                m_file.m_fileName = x_FileName;
            return m_file.saveFileMenu();
        }

        public override UFE_USB Usb { get { return m_usb; } }
        public override UFE_Protocol Protocol { get { return m_protocol; } }
        public override UFE_Bootloader Bootloader { get { return m_bootloader; } }

        /// <summary>
        /// Whether the config in the window, as last taken from its tabs, is the one sent to the
        /// board.
        /// </summary>
        public override bool IsConfigSent
        {
            get
            {
                return GuiCall(() =>
                {
                    // Refreshes the buffers from the config's values so the comparison sees
                    // current edits that are already in m_config; the tabs are not read here.
                    m_config.setVarToConfigBuffer();
                    // Zip pairs each current buffer with its sent copy, and every pair must be
                    // equal element by element. A null copy means nothing was fully sent.
                    return m_sentConfig != null && ConfigBuffers.Zip(m_sentConfig, (a, b) => a.SequenceEqual(b)).All(x => x);
                });
            }
        }

        protected override void DoSetBoardId(Byte x_id)
        {
            try
            {
                // The protocol is set first; if it throws, the numeric box keeps its old value.
                m_protocol.Board = x_id;
                numBoardId.Value = x_id;
            }
            catch (Exception ex)
            {
                showError(ex, "Board ID");
            }
        }

        /// <summary>
        /// Takes the tabs into the config and, per the mode, sends it to the ASICs and the FPGA,
        /// reads it back to compare, and validates and applies it.
        /// </summary>
        protected override bool DoBoardConfigure(SendMode x_mode = SendMode.SendVerifyApply)
        {
            try
            {
                setConfigFromAllTab();
                // Packs the values just taken from the tabs into the buffers that are sent and
                // compared.
                m_config.setVarToConfigBuffer();
                var l_buffers = ConfigBuffers;
                if (x_mode.HasFlag(SendMode.Send))
                {
                    // Cleared before sending, so a send that fails part way leaves no copy and
                    // IsConfigSent reads false.
                    m_sentConfig = null;
                    for (int i = 0; i < ConfigDevices.Length; i++)
                        m_protocol.sendConfig(ConfigDevices[i], l_buffers[i]);
                    // Clones keep the copy fixed when later edits change the live buffers.
                    m_sentConfig = l_buffers.Select(b => (int[])b.Clone()).ToArray();
                }
                if (x_mode.HasFlag(SendMode.Verify))
                {
                    for (int i = 0; i < ConfigDevices.Length; i++)
                    {
                        int[] l_read = m_protocol.getConfig(ConfigDevices[i]);
                        // Compared word by word over what the board returns. For example, a
                        // mismatch at word 5 reports both values in hexadecimal and stops the
                        // configure.
                        for (int w = 0; w < l_read.Length; w++)
                            if (l_read[w] != l_buffers[i][w])
                                throw new ProtocolException(String.Format("Verify config: device {0} holds 0x{1:X8} at word {2} where the window holds 0x{3:X8}",
                                    ConfigDevices[i].Index, l_read[w], w, l_buffers[i][w]));
                    }
                }
                if (x_mode.HasFlag(SendMode.Apply))
                {
                    // Every device is validated before either applyConfig call.
                    foreach (var l_device in ConfigDevices)
                        m_protocol.validConfig(l_device);
                    m_protocol.applyConfig(false);
                    m_protocol.applyConfig(true);
                }
                // On any exception, false is returned after the message; steps that already
                // succeeded on the board are not undone.
                return true;
            }
            catch (Exception ex)
            {
                showError(ex, "Board configure");
                return false;
            }
        }

        /// <summary>
        /// Reads the config back from the board and compares it with the one in the window.
        /// </summary>
        protected override bool DoVerifyConfig()
        {
            try
            {
                // A separate config object receives the board's buffers, so the window's config is
                // not overwritten.
                var l_board = new AFE_FEBconfig();
                for (int i = 0; i < AFE_FEBconfig.GlobalConst.NB_ASIC; i++)
                    l_board.m_asicsConfigBuffer[i] = m_protocol.getConfig(AFE_FEBconfig.ConfigDevices.Asics[i]);
                l_board.m_fpgaConfigBuffer = m_protocol.getConfig(AFE_FEBconfig.ConfigDevices.FPGA);
                // Unpacks the raw words into values so they can be compared field by field.
                l_board.getVarFromConfigBuffer();
                // Takes the tabs first so the comparison uses what the window shows. The outcome
                // of compare is left to AFE_FEBconfig; this method returns true whenever all reads
                // succeed.
                setConfigFromAllTab();
                m_config.compare(ref l_board);
                return true;
            }
            catch (Exception ex)
            {
                showError(ex, "Verify config");
                return false;
            }
        }

        protected override bool DoReadStatus()
        {
            try
            {
                // The raw status word is stored in the config first, then decoded onto the Board
                // tab.
                m_config.m_board.m_statusParam.ParamValue = m_protocol.readStatus();
                m_graphical.getStatus(m_config.m_board.m_statusParam);
                return true;
            }
            catch (Exception ex)
            {
                showError(ex, "Read status");
                return false;
            }
        }

        /// <summary>
        /// Sends the Board tab's direct parameters, then unticks the bits that reset themselves.
        /// </summary>
        protected override bool DoSetDirectParameters()
        {
            try
            {
                m_graphical.setConfigFromBoardTab(ref m_config.m_board);
                m_protocol.setDirectParam(m_config.m_board.m_directParam.ParamValue);
                m_graphical.clearDirectParamResetBits();
                // The tab is read a second time so the config also holds the reset bits as
                // cleared.
                m_graphical.setConfigFromBoardTab(ref m_config.m_board);
                return true;
            }
            catch (Exception ex)
            {
                showError(ex, "Set direct parameters");
                return false;
            }
        }

        public override String DAQFilename { get { return m_daqFileName; } }
        public override bool IsTransferingData { get { return m_daqThread != null; } }

        /// <summary>
        /// Sends the options' resets through the direct parameters, starts the board's readout and
        /// the thread that writes what it sends to the .daq file.
        /// </summary>
        protected override String DoStartAcquisition(String x_FileName = null, UInt16 x_daqOptions = 0)
        {
            // A start while a run is active returns null and does nothing else.
            if (m_daqThread != null)
                return null;
            try
            {
                m_daqOptions = (DaqOptions)x_daqOptions;
                // A missing file part brings up the dialog: null, "" and ".daq" all have an empty
                // name without extension.
                if (String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(x_FileName ?? "")))
                    x_FileName = askFile(new SaveFileDialog(), "DAQ files (*.daq)|*.daq", UFE_File.DirectoryCategory.DAQ);
                if (x_FileName == null)
                    return null;
                // "run" becomes "run.daq"; a name that already has an extension, such as
                // "run.bin", is kept.
                if (Path.GetExtension(x_FileName) == "")
                    x_FileName += ".daq";

                m_graphical.setConfigFromBoardTab(ref m_config.m_board);
                var l_direct = m_config.m_board.m_directParam.m_varStruct;
                // Each option maps to its reset bits: ResetFifo together with ResetCounters sets
                // five bits.
                var l_resets = new[] { m_daqOptions.HasFlag(DaqOptions.ResetFifo) ? new[] { "L0FifoReset", "L1FifoReset", "L2FifoReset" } : new string[0],
                    m_daqOptions.HasFlag(DaqOptions.ResetCounters) ? new[] { "SpillCntReset", "TriggerCntReset" } : new string[0],
                    m_daqOptions.HasFlag(DaqOptions.ResetSigStartReadout) ? new[] { "ReadoutSigStartReset" } : new string[0] }.SelectMany(r => r).ToArray();
                foreach (string l_reset in l_resets)
                    l_direct.m_var[l_direct.getIndex(l_reset)].Value = "True";
                // The bits go onto the tab because DoSetDirectParameters reads the tab back before
                // sending.
                m_graphical.setBoardTabFromConfig(m_config.m_board);
                // With no reset options, no direct parameters are sent. A failed send stops the
                // start before the file is created.
                if (l_resets.Length > 0 && !DoSetDirectParameters())
                    return null;

                var l_usbParam = m_config.m_board.m_usbParam;
                // FileMode.Create overwrites an existing file. ReadWrite lets endAcquisition read
                // the stop answer back.
                m_daqFile = new FileStream(x_FileName, FileMode.Create, FileAccess.ReadWrite);
                IUFE_ThreadSyncWriter l_writer;
                if (m_daqOptions.HasFlag(DaqOptions.RamCheckOnly))
                    l_writer = new UFE_ThreadSyncCheckRAM(m_daqFile);
                else
                    l_writer = new UFE_ThreadSyncWriteFile(m_daqFile, 1024 * Convert.ToUInt64(l_usbParam.FileLimitKB.Value));
                m_protocol.startReadout(m_config.m_board.m_dataReadoutParam.ParamValue);
                m_usb.ReadoutEPIn.TimeOut = Convert.ToUInt32(l_usbParam.Timeout.Value);
                m_daqThread = new UFE_ThreadUniSyncIO(m_usb, daqThreadEnded)
                {
                    EPinTimeout = Convert.ToUInt32(l_usbParam.Timeout.Value),
                    StopOnTimeout = Convert.ToBoolean(l_usbParam.StopOnTimeout.Value),
                    AutoResetOnTimeout = Convert.ToBoolean(l_usbParam.AutoResetOnTimeout.Value),
                    EPinPacketSize = Convert.ToInt32(l_usbParam.PacketSize.Value),
                    EPinPacketsPerXfer = Convert.ToInt32(l_usbParam.Packets.Value),
                    EPinQueueSize = Convert.ToInt32(l_usbParam.Queues.Value),
                    CheckTimeoutErrors = m_daqOptions.HasFlag(DaqOptions.TimeoutErrorChecks)
                };
                // Cleared before the thread starts, so a run that ends quickly is not taken for a
                // requested stop.
                m_daqStopRequested = false;
                m_daqThread.start(l_writer);
                // The full path is both shown and returned to the caller.
                m_daqFileName = Path.GetFullPath(x_FileName);
                lblDaqEnd.Text = "Writing " + m_daqFileName;
                butStartDaq.Enabled = false;
                butStopDaq.Enabled = true;
                timerDaq.Start();
                return m_daqFileName;
            }
            catch (Exception ex)
            {
                m_daqThread = null;
                // Null-conditional, since the failure may come before the file was opened.
                m_daqFile?.Close();
                showError(ex, "Start acquisition");
                return null;
            }
        }

        /// <summary>
        /// Stops the board's readout and the thread; the thread's end finishes the run.
        /// </summary>
        protected override void DoStopAcquisition()
        {
            // Does nothing without a run or when a stop is already under way.
            if (m_daqThread == null || m_daqStopRequested)
                return;
            // Set before stopReadout, so endAcquisition does not send a second stop even if this
            // one throws.
            m_daqStopRequested = true;
            try
            {
                m_protocol.stopReadout();
            }
            catch (Exception ex)
            {
                showError(ex, "Stop acquisition");
            }
            // The thread is stopped even when stopReadout failed; its end callback then runs
            // endAcquisition.
            m_daqThread.stop();
        }
    }
}
