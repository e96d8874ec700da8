namespace AFE_JalbeniaFrontEnd.src
{
    partial class AFE_main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuNew = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuSave = new System.Windows.Forms.MenuItem();
            this.menuSaveAs = new System.Windows.Forms.MenuItem();
            this.menuRecentFiles = new System.Windows.Forms.MenuItem();
            this.menuFileSeparator = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.menuScripts = new System.Windows.Forms.MenuItem();
            this.menuRecentScripts = new System.Windows.Forms.MenuItem();
            this.menuRunScript = new System.Windows.Forms.MenuItem();
            this.menuExportJson = new System.Windows.Forms.MenuItem();
            this.menuExportCsv = new System.Windows.Forms.MenuItem();
            this.menuExportSeparator = new System.Windows.Forms.MenuItem();
            this.menuTools = new System.Windows.Forms.MenuItem();
            this.menuSerialDebug = new System.Windows.Forms.MenuItem();
            this.menuLoadRam = new System.Windows.Forms.MenuItem();
            this.menuProgramEeprom = new System.Windows.Forms.MenuItem();
            this.menuUsbInfo = new System.Windows.Forms.MenuItem();
            this.menuLedOn = new System.Windows.Forms.MenuItem();
            this.menuLedOff = new System.Windows.Forms.MenuItem();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabAsic = new System.Windows.Forms.TabPage();
            this.tabFPGA = new System.Windows.Forms.TabPage();
            this.tabBoard = new System.Windows.Forms.TabPage();
            this.cbAsicNum = new System.Windows.Forms.ComboBox();
            this.lblAsicNum = new System.Windows.Forms.Label();
            this.butAsicCopyToAll = new System.Windows.Forms.Button();
            this.chkAssociate = new System.Windows.Forms.CheckBox();
            this.cbFPGAAsicNum = new System.Windows.Forms.ComboBox();
            this.lblFPGAAsicNum = new System.Windows.Forms.Label();
            this.butFPGACopyToAll = new System.Windows.Forms.Button();
            this.groupStatus = new System.Windows.Forms.GroupBox();
            this.groupDirectParam = new System.Windows.Forms.GroupBox();
            this.groupReadoutParam = new System.Windows.Forms.GroupBox();
            this.groupUsbParam = new System.Windows.Forms.GroupBox();
            this.lblFWversion = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblDevice = new System.Windows.Forms.Label();
            this.cbDevice = new System.Windows.Forms.ComboBox();
            this.lblBoardId = new System.Windows.Forms.Label();
            this.numBoardId = new System.Windows.Forms.NumericUpDown();
            this.butConfigure = new System.Windows.Forms.Button();
            this.chkSend = new System.Windows.Forms.CheckBox();
            this.chkVerify = new System.Windows.Forms.CheckBox();
            this.chkApply = new System.Windows.Forms.CheckBox();
            this.butVerifyConfig = new System.Windows.Forms.Button();
            this.butReadStatus = new System.Windows.Forms.Button();
            this.butSetDirectParam = new System.Windows.Forms.Button();
            this.lblProbe = new System.Windows.Forms.Label();
            this.butSetProbe = new System.Windows.Forms.Button();
            this.groupAcquisition = new System.Windows.Forms.GroupBox();
            this.butStartDaq = new System.Windows.Forms.Button();
            this.butStopDaq = new System.Windows.Forms.Button();
            this.clbDaqOptions = new System.Windows.Forms.CheckedListBox();
            this.lblXferBytes = new System.Windows.Forms.Label();
            this.lblXferRate = new System.Windows.Forms.Label();
            this.lblDaqEnd = new System.Windows.Forms.Label();
            this.groupDaqTools = new System.Windows.Forms.GroupBox();
            this.lblAmplitudeId = new System.Windows.Forms.Label();
            this.cbAmplitudeId = new System.Windows.Forms.ComboBox();
            this.lblEdgeType = new System.Windows.Forms.Label();
            this.cbEdgeType = new System.Windows.Forms.ComboBox();
            this.lblHistoChannel = new System.Windows.Forms.Label();
            this.numHistoChannel = new System.Windows.Forms.NumericUpDown();
            this.butDaqToCsv = new System.Windows.Forms.Button();
            this.butAmplitudeHisto = new System.Windows.Forms.Button();
            this.butTimeHisto = new System.Windows.Forms.Button();
            this.progressDaqTool = new System.Windows.Forms.ProgressBar();
            this.lblDaqToolEnd = new System.Windows.Forms.Label();
            this.timerDaq = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numBoardId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHistoChannel)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabAsic.SuspendLayout();
            this.tabFPGA.SuspendLayout();
            this.tabBoard.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuScripts,
            this.menuTools});
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuNew,
            this.menuOpen,
            this.menuSave,
            this.menuSaveAs,
            this.menuRecentFiles,
            this.menuExportSeparator,
            this.menuExportJson,
            this.menuExportCsv,
            this.menuFileSeparator,
            this.menuExit});
            this.menuFile.Text = "&File";
            this.menuNew.Index = 0;
            this.menuNew.Text = "&New";
            this.menuNew.Click += new System.EventHandler(this.menuNew_Click);
            this.menuOpen.Index = 1;
            this.menuOpen.Text = "&Open...";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            this.menuSave.Index = 2;
            this.menuSave.Text = "&Save";
            this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
            this.menuSaveAs.Index = 3;
            this.menuSaveAs.Text = "Save &As...";
            this.menuSaveAs.Click += new System.EventHandler(this.menuSaveAs_Click);
            this.menuRecentFiles.Index = 4;
            this.menuRecentFiles.Text = "&Recent files";
            this.menuExportSeparator.Index = 5;
            this.menuExportSeparator.Text = "-";
            this.menuExportJson.Index = 6;
            this.menuExportJson.Text = "Export config description (JSON)...";
            this.menuExportJson.Click += new System.EventHandler(this.menuExportJson_Click);
            this.menuExportCsv.Index = 7;
            this.menuExportCsv.Text = "Export memory layout (CSV)...";
            this.menuExportCsv.Click += new System.EventHandler(this.menuExportCsv_Click);
            this.menuFileSeparator.Index = 8;
            this.menuFileSeparator.Text = "-";
            this.menuExit.Index = 9;
            this.menuExit.Text = "E&xit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuScripts
            // 
            this.menuScripts.Index = 1;
            this.menuScripts.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuRunScript,
            this.menuRecentScripts});
            this.menuScripts.Text = "&Scripts";
            this.menuRunScript.Index = 0;
            this.menuRunScript.Text = "R&un script...";
            this.menuRunScript.Click += new System.EventHandler(this.menuRunScript_Click);
            this.menuRecentScripts.Index = 1;
            this.menuRecentScripts.Text = "&Recent scripts";
            // 
            // menuTools
            // 
            this.menuTools.Index = 2;
            this.menuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuSerialDebug,
            this.menuLoadRam,
            this.menuProgramEeprom,
            this.menuUsbInfo,
            this.menuLedOn,
            this.menuLedOff});
            this.menuTools.Text = "&Tools";
            this.menuSerialDebug.Index = 0;
            this.menuSerialDebug.Text = "&Serial debug...";
            this.menuSerialDebug.Click += new System.EventHandler(this.menuSerialDebug_Click);
            this.menuLoadRam.Index = 1;
            this.menuLoadRam.Text = "USB chip: load programmer into &RAM...";
            this.menuLoadRam.Click += new System.EventHandler(this.menuLoadRam_Click);
            this.menuProgramEeprom.Index = 2;
            this.menuProgramEeprom.Text = "USB chip: program I2C &EEPROM...";
            this.menuProgramEeprom.Click += new System.EventHandler(this.menuProgramEeprom_Click);
            this.menuUsbInfo.Index = 3;
            this.menuUsbInfo.Text = "USB chip &info";
            this.menuUsbInfo.Click += new System.EventHandler(this.menuUsbInfo_Click);
            this.menuLedOn.Index = 4;
            this.menuLedOn.Text = "USB chip LED o&n";
            this.menuLedOn.Click += new System.EventHandler(this.menuLed_Click);
            this.menuLedOff.Index = 5;
            this.menuLedOff.Text = "USB chip LED o&ff";
            this.menuLedOff.Click += new System.EventHandler(this.menuLed_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabAsic);
            this.tabControl.Controls.Add(this.tabFPGA);
            this.tabControl.Controls.Add(this.tabBoard);
            this.tabControl.Location = new System.Drawing.Point(5, 62);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(1030, 500);
            this.tabControl.TabIndex = 10;
            // 
            // tabAsic
            // 
            this.tabAsic.Controls.Add(this.lblAsicNum);
            this.tabAsic.Controls.Add(this.cbAsicNum);
            this.tabAsic.Controls.Add(this.butAsicCopyToAll);
            this.tabAsic.Controls.Add(this.chkAssociate);
            this.tabAsic.Controls.Add(this.lblProbe);
            this.tabAsic.Controls.Add(this.butSetProbe);
            this.tabAsic.Location = new System.Drawing.Point(4, 22);
            this.tabAsic.Name = "tabAsic";
            this.tabAsic.Size = new System.Drawing.Size(1022, 474);
            this.tabAsic.TabIndex = 0;
            this.tabAsic.Text = "ASIC";
            this.tabAsic.UseVisualStyleBackColor = true;
            this.lblAsicNum.Location = new System.Drawing.Point(5, 10);
            this.lblAsicNum.Name = "lblAsicNum";
            this.lblAsicNum.Size = new System.Drawing.Size(35, 14);
            this.lblAsicNum.Text = "ASIC";
            this.cbAsicNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAsicNum.Location = new System.Drawing.Point(40, 6);
            this.cbAsicNum.Name = "cbAsicNum";
            this.cbAsicNum.Size = new System.Drawing.Size(40, 21);
            this.butAsicCopyToAll.Location = new System.Drawing.Point(90, 5);
            this.butAsicCopyToAll.Name = "butAsicCopyToAll";
            this.butAsicCopyToAll.Size = new System.Drawing.Size(120, 23);
            this.butAsicCopyToAll.Text = "Copy to all ASICs";
            this.chkAssociate.AutoSize = true;
            this.chkAssociate.Location = new System.Drawing.Point(220, 9);
            this.chkAssociate.Name = "chkAssociate";
            this.chkAssociate.Text = "Associate hold delays";
            this.lblProbe.AutoSize = true;
            this.lblProbe.Location = new System.Drawing.Point(385, 10);
            this.lblProbe.Name = "lblProbe";
            this.lblProbe.Text = "Probe ASIC / ch.";
            this.butSetProbe.Location = new System.Drawing.Point(560, 5);
            this.butSetProbe.Name = "butSetProbe";
            this.butSetProbe.Size = new System.Drawing.Size(75, 23);
            this.butSetProbe.Text = "Set probe";
            this.butSetProbe.Click += new System.EventHandler(this.butSetProbe_Click);
            // 
            // tabFPGA
            // 
            this.tabFPGA.Controls.Add(this.lblFPGAAsicNum);
            this.tabFPGA.Controls.Add(this.cbFPGAAsicNum);
            this.tabFPGA.Controls.Add(this.butFPGACopyToAll);
            this.tabFPGA.Location = new System.Drawing.Point(4, 22);
            this.tabFPGA.Name = "tabFPGA";
            this.tabFPGA.Size = new System.Drawing.Size(1022, 474);
            this.tabFPGA.TabIndex = 1;
            this.tabFPGA.Text = "FPGA";
            this.tabFPGA.UseVisualStyleBackColor = true;
            this.lblFPGAAsicNum.Location = new System.Drawing.Point(5, 10);
            this.lblFPGAAsicNum.Name = "lblFPGAAsicNum";
            this.lblFPGAAsicNum.Size = new System.Drawing.Size(35, 14);
            this.lblFPGAAsicNum.Text = "ASIC";
            this.cbFPGAAsicNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFPGAAsicNum.Location = new System.Drawing.Point(40, 6);
            this.cbFPGAAsicNum.Name = "cbFPGAAsicNum";
            this.cbFPGAAsicNum.Size = new System.Drawing.Size(40, 21);
            this.butFPGACopyToAll.Location = new System.Drawing.Point(90, 5);
            this.butFPGACopyToAll.Name = "butFPGACopyToAll";
            this.butFPGACopyToAll.Size = new System.Drawing.Size(160, 23);
            this.butFPGACopyToAll.Text = "Copy to all FPGA ASICs";
            // 
            // tabBoard
            // 
            this.tabBoard.Controls.Add(this.groupStatus);
            this.tabBoard.Controls.Add(this.groupDirectParam);
            this.tabBoard.Controls.Add(this.groupReadoutParam);
            this.tabBoard.Controls.Add(this.groupUsbParam);
            this.tabBoard.Controls.Add(this.groupAcquisition);
            this.tabBoard.Controls.Add(this.groupDaqTools);
            this.tabBoard.Location = new System.Drawing.Point(4, 22);
            this.tabBoard.Name = "tabBoard";
            this.tabBoard.Size = new System.Drawing.Size(1022, 474);
            this.tabBoard.TabIndex = 2;
            this.tabBoard.Text = "Board";
            this.tabBoard.UseVisualStyleBackColor = true;
            this.groupStatus.Controls.Add(this.butReadStatus);
            this.groupDirectParam.Controls.Add(this.butSetDirectParam);
            this.butReadStatus.Location = new System.Drawing.Point(15, 18);
            this.butReadStatus.Name = "butReadStatus";
            this.butReadStatus.Size = new System.Drawing.Size(100, 23);
            this.butReadStatus.Text = "Read status";
            this.butReadStatus.Click += new System.EventHandler(this.butReadStatus_Click);
            this.butSetDirectParam.Location = new System.Drawing.Point(15, 18);
            this.butSetDirectParam.Name = "butSetDirectParam";
            this.butSetDirectParam.Size = new System.Drawing.Size(100, 23);
            this.butSetDirectParam.Text = "Set";
            this.butSetDirectParam.Click += new System.EventHandler(this.butSetDirectParam_Click);
            this.groupStatus.Location = new System.Drawing.Point(8, 8);
            this.groupStatus.Name = "groupStatus";
            this.groupStatus.Size = new System.Drawing.Size(170, 330);
            this.groupStatus.Text = "Status";
            this.groupDirectParam.Location = new System.Drawing.Point(186, 8);
            this.groupDirectParam.Name = "groupDirectParam";
            this.groupDirectParam.Size = new System.Drawing.Size(190, 310);
            this.groupDirectParam.Text = "Direct parameters";
            this.groupReadoutParam.Location = new System.Drawing.Point(384, 8);
            this.groupReadoutParam.Name = "groupReadoutParam";
            this.groupReadoutParam.Size = new System.Drawing.Size(190, 110);
            this.groupReadoutParam.Text = "Data readout parameters";
            this.groupUsbParam.Location = new System.Drawing.Point(384, 126);
            this.groupUsbParam.Name = "groupUsbParam";
            this.groupUsbParam.Size = new System.Drawing.Size(190, 180);
            this.groupUsbParam.Text = "USB parameters";
            // 
            // groupAcquisition
            // 
            this.groupAcquisition.Controls.Add(this.butStartDaq);
            this.groupAcquisition.Controls.Add(this.butStopDaq);
            this.groupAcquisition.Controls.Add(this.clbDaqOptions);
            this.groupAcquisition.Controls.Add(this.lblXferBytes);
            this.groupAcquisition.Controls.Add(this.lblXferRate);
            this.groupAcquisition.Controls.Add(this.lblDaqEnd);
            this.groupAcquisition.Location = new System.Drawing.Point(582, 8);
            this.groupAcquisition.Name = "groupAcquisition";
            this.groupAcquisition.Size = new System.Drawing.Size(360, 170);
            this.groupAcquisition.Text = "Acquisition";
            this.butStartDaq.Location = new System.Drawing.Point(10, 20);
            this.butStartDaq.Name = "butStartDaq";
            this.butStartDaq.Size = new System.Drawing.Size(75, 23);
            this.butStartDaq.Text = "Start...";
            this.butStartDaq.Click += new System.EventHandler(this.butStartDaq_Click);
            this.butStopDaq.Enabled = false;
            this.butStopDaq.Location = new System.Drawing.Point(95, 20);
            this.butStopDaq.Name = "butStopDaq";
            this.butStopDaq.Size = new System.Drawing.Size(75, 23);
            this.butStopDaq.Text = "Stop";
            this.butStopDaq.Click += new System.EventHandler(this.butStopDaq_Click);
            this.clbDaqOptions.CheckOnClick = true;
            this.clbDaqOptions.Location = new System.Drawing.Point(10, 50);
            this.clbDaqOptions.Name = "clbDaqOptions";
            this.clbDaqOptions.Size = new System.Drawing.Size(160, 80);
            this.lblXferBytes.AutoSize = true;
            this.lblXferBytes.Location = new System.Drawing.Point(180, 50);
            this.lblXferBytes.Name = "lblXferBytes";
            this.lblXferBytes.Text = "Bytes: 0";
            this.lblXferRate.AutoSize = true;
            this.lblXferRate.Location = new System.Drawing.Point(180, 70);
            this.lblXferRate.Name = "lblXferRate";
            this.lblXferRate.Text = "Rate: 0 kB/s";
            this.lblDaqEnd.Location = new System.Drawing.Point(10, 135);
            this.lblDaqEnd.Name = "lblDaqEnd";
            this.lblDaqEnd.Size = new System.Drawing.Size(340, 30);
            // 
            // groupDaqTools
            // 
            this.groupDaqTools.Controls.Add(this.lblAmplitudeId);
            this.groupDaqTools.Controls.Add(this.cbAmplitudeId);
            this.groupDaqTools.Controls.Add(this.lblEdgeType);
            this.groupDaqTools.Controls.Add(this.cbEdgeType);
            this.groupDaqTools.Controls.Add(this.lblHistoChannel);
            this.groupDaqTools.Controls.Add(this.numHistoChannel);
            this.groupDaqTools.Controls.Add(this.butDaqToCsv);
            this.groupDaqTools.Controls.Add(this.butAmplitudeHisto);
            this.groupDaqTools.Controls.Add(this.butTimeHisto);
            this.groupDaqTools.Controls.Add(this.progressDaqTool);
            this.groupDaqTools.Controls.Add(this.lblDaqToolEnd);
            this.groupDaqTools.Location = new System.Drawing.Point(582, 186);
            this.groupDaqTools.Name = "groupDaqTools";
            this.groupDaqTools.Size = new System.Drawing.Size(360, 180);
            this.groupDaqTools.Text = "DAQ file tools";
            this.lblAmplitudeId.AutoSize = true;
            this.lblAmplitudeId.Location = new System.Drawing.Point(10, 23);
            this.lblAmplitudeId.Name = "lblAmplitudeId";
            this.lblAmplitudeId.Text = "Amplitude";
            this.cbAmplitudeId.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAmplitudeId.Location = new System.Drawing.Point(80, 20);
            this.cbAmplitudeId.Name = "cbAmplitudeId";
            this.cbAmplitudeId.Size = new System.Drawing.Size(110, 21);
            this.lblEdgeType.AutoSize = true;
            this.lblEdgeType.Location = new System.Drawing.Point(10, 50);
            this.lblEdgeType.Name = "lblEdgeType";
            this.lblEdgeType.Text = "Edge";
            this.cbEdgeType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEdgeType.Location = new System.Drawing.Point(80, 47);
            this.cbEdgeType.Name = "cbEdgeType";
            this.cbEdgeType.Size = new System.Drawing.Size(110, 21);
            this.lblHistoChannel.AutoSize = true;
            this.lblHistoChannel.Location = new System.Drawing.Point(200, 23);
            this.lblHistoChannel.Name = "lblHistoChannel";
            this.lblHistoChannel.Text = "Channel (96: all)";
            this.numHistoChannel.Location = new System.Drawing.Point(300, 20);
            this.numHistoChannel.Maximum = new decimal(new int[] { 96, 0, 0, 0 });
            this.numHistoChannel.Name = "numHistoChannel";
            this.numHistoChannel.Size = new System.Drawing.Size(45, 20);
            this.numHistoChannel.Value = new decimal(new int[] { 96, 0, 0, 0 });
            this.butDaqToCsv.Location = new System.Drawing.Point(10, 78);
            this.butDaqToCsv.Name = "butDaqToCsv";
            this.butDaqToCsv.Size = new System.Drawing.Size(100, 23);
            this.butDaqToCsv.Text = "To CSV...";
            this.butDaqToCsv.Click += new System.EventHandler(this.butDaqToCsv_Click);
            this.butAmplitudeHisto.Location = new System.Drawing.Point(115, 78);
            this.butAmplitudeHisto.Name = "butAmplitudeHisto";
            this.butAmplitudeHisto.Size = new System.Drawing.Size(115, 23);
            this.butAmplitudeHisto.Text = "Amplitude histo...";
            this.butAmplitudeHisto.Click += new System.EventHandler(this.butAmplitudeHisto_Click);
            this.butTimeHisto.Location = new System.Drawing.Point(235, 78);
            this.butTimeHisto.Name = "butTimeHisto";
            this.butTimeHisto.Size = new System.Drawing.Size(110, 23);
            this.butTimeHisto.Text = "Time histo...";
            this.butTimeHisto.Click += new System.EventHandler(this.butTimeHisto_Click);
            this.progressDaqTool.Location = new System.Drawing.Point(10, 108);
            this.progressDaqTool.Name = "progressDaqTool";
            this.progressDaqTool.Size = new System.Drawing.Size(335, 15);
            this.lblDaqToolEnd.Location = new System.Drawing.Point(10, 128);
            this.lblDaqToolEnd.Name = "lblDaqToolEnd";
            this.lblDaqToolEnd.Size = new System.Drawing.Size(340, 45);
            // 
            // timerDaq
            // 
            this.timerDaq.Interval = 500;
            this.timerDaq.Tick += new System.EventHandler(this.timerDaq_Tick);
            // 
            // device and board
            // 
            this.lblDevice.AutoSize = true;
            this.lblDevice.Location = new System.Drawing.Point(8, 9);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Text = "Device";
            this.cbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDevice.Location = new System.Drawing.Point(60, 5);
            this.cbDevice.Name = "cbDevice";
            this.cbDevice.Size = new System.Drawing.Size(360, 21);
            this.cbDevice.SelectedIndexChanged += new System.EventHandler(this.cbDevice_SelectedIndexChanged);
            this.lblBoardId.AutoSize = true;
            this.lblBoardId.Location = new System.Drawing.Point(430, 9);
            this.lblBoardId.Name = "lblBoardId";
            this.lblBoardId.Text = "Board ID";
            this.numBoardId.Location = new System.Drawing.Point(485, 6);
            this.numBoardId.Maximum = new decimal(new int[] { 126, 0, 0, 0 });
            this.numBoardId.Name = "numBoardId";
            this.numBoardId.Size = new System.Drawing.Size(50, 20);
            this.numBoardId.ValueChanged += new System.EventHandler(this.numBoardId_ValueChanged);
            this.butConfigure.Location = new System.Drawing.Point(8, 32);
            this.butConfigure.Name = "butConfigure";
            this.butConfigure.Size = new System.Drawing.Size(80, 23);
            this.butConfigure.Text = "Configure";
            this.butConfigure.Click += new System.EventHandler(this.butConfigure_Click);
            this.chkSend.AutoSize = true;
            this.chkSend.Checked = true;
            this.chkSend.Location = new System.Drawing.Point(95, 36);
            this.chkSend.Name = "chkSend";
            this.chkSend.Text = "Send";
            this.chkVerify.AutoSize = true;
            this.chkVerify.Checked = true;
            this.chkVerify.Location = new System.Drawing.Point(150, 36);
            this.chkVerify.Name = "chkVerify";
            this.chkVerify.Text = "Verify";
            this.chkApply.AutoSize = true;
            this.chkApply.Checked = true;
            this.chkApply.Location = new System.Drawing.Point(210, 36);
            this.chkApply.Name = "chkApply";
            this.chkApply.Text = "Apply";
            this.butVerifyConfig.Location = new System.Drawing.Point(270, 32);
            this.butVerifyConfig.Name = "butVerifyConfig";
            this.butVerifyConfig.Size = new System.Drawing.Size(90, 23);
            this.butVerifyConfig.Text = "Verify config";
            this.butVerifyConfig.Click += new System.EventHandler(this.butVerifyConfig_Click);
            // 
            // lblFWversion
            // 
            this.lblFWversion.AutoSize = true;
            this.lblFWversion.Location = new System.Drawing.Point(380, 37);
            this.lblFWversion.Name = "lblFWversion";
            this.lblFWversion.Text = "FW Version :";
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(8, 568);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Text = "Config:";
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(520, 568);
            this.lblStatus.Name = "lblStatus";
            // 
            // AFE_main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1040, 590);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.lblFWversion);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblDevice);
            this.Controls.Add(this.cbDevice);
            this.Controls.Add(this.lblBoardId);
            this.Controls.Add(this.numBoardId);
            this.Controls.Add(this.butConfigure);
            this.Controls.Add(this.chkSend);
            this.Controls.Add(this.chkVerify);
            this.Controls.Add(this.chkApply);
            this.Controls.Add(this.butVerifyConfig);
            this.Menu = this.mainMenu;
            this.Name = "AFE_main";
            ((System.ComponentModel.ISupportInitialize)(this.numBoardId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHistoChannel)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabAsic.ResumeLayout(false);
            this.tabAsic.PerformLayout();
            this.tabFPGA.ResumeLayout(false);
            this.tabBoard.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuFile;
        private System.Windows.Forms.MenuItem menuNew;
        private System.Windows.Forms.MenuItem menuOpen;
        private System.Windows.Forms.MenuItem menuSave;
        private System.Windows.Forms.MenuItem menuSaveAs;
        private System.Windows.Forms.MenuItem menuRecentFiles;
        private System.Windows.Forms.MenuItem menuFileSeparator;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.MenuItem menuScripts;
        private System.Windows.Forms.MenuItem menuRecentScripts;
        private System.Windows.Forms.MenuItem menuRunScript;
        private System.Windows.Forms.MenuItem menuExportSeparator;
        private System.Windows.Forms.MenuItem menuExportJson;
        private System.Windows.Forms.MenuItem menuExportCsv;
        private System.Windows.Forms.MenuItem menuTools;
        private System.Windows.Forms.MenuItem menuSerialDebug;
        private System.Windows.Forms.MenuItem menuLoadRam;
        private System.Windows.Forms.MenuItem menuProgramEeprom;
        private System.Windows.Forms.MenuItem menuUsbInfo;
        private System.Windows.Forms.MenuItem menuLedOn;
        private System.Windows.Forms.MenuItem menuLedOff;
        private System.Windows.Forms.TabControl tabControl;
        internal System.Windows.Forms.TabPage tabAsic;
        internal System.Windows.Forms.TabPage tabFPGA;
        internal System.Windows.Forms.TabPage tabBoard;
        private System.Windows.Forms.Label lblAsicNum;
        internal System.Windows.Forms.ComboBox cbAsicNum;
        private System.Windows.Forms.Button butAsicCopyToAll;
        internal System.Windows.Forms.CheckBox chkAssociate;
        private System.Windows.Forms.Label lblFPGAAsicNum;
        internal System.Windows.Forms.ComboBox cbFPGAAsicNum;
        private System.Windows.Forms.Button butFPGACopyToAll;
        internal System.Windows.Forms.GroupBox groupStatus;
        internal System.Windows.Forms.GroupBox groupDirectParam;
        internal System.Windows.Forms.GroupBox groupReadoutParam;
        internal System.Windows.Forms.GroupBox groupUsbParam;
        internal System.Windows.Forms.Label lblFWversion;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblDevice;
        private System.Windows.Forms.ComboBox cbDevice;
        private System.Windows.Forms.Label lblBoardId;
        private System.Windows.Forms.NumericUpDown numBoardId;
        private System.Windows.Forms.Button butConfigure;
        private System.Windows.Forms.CheckBox chkSend;
        private System.Windows.Forms.CheckBox chkVerify;
        private System.Windows.Forms.CheckBox chkApply;
        private System.Windows.Forms.Button butVerifyConfig;
        private System.Windows.Forms.Button butReadStatus;
        private System.Windows.Forms.Button butSetDirectParam;
        private System.Windows.Forms.Label lblProbe;
        private System.Windows.Forms.Button butSetProbe;
        private System.Windows.Forms.GroupBox groupAcquisition;
        private System.Windows.Forms.Button butStartDaq;
        private System.Windows.Forms.Button butStopDaq;
        private System.Windows.Forms.CheckedListBox clbDaqOptions;
        private System.Windows.Forms.Label lblXferBytes;
        private System.Windows.Forms.Label lblXferRate;
        private System.Windows.Forms.Label lblDaqEnd;
        private System.Windows.Forms.GroupBox groupDaqTools;
        private System.Windows.Forms.Label lblAmplitudeId;
        private System.Windows.Forms.ComboBox cbAmplitudeId;
        private System.Windows.Forms.Label lblEdgeType;
        private System.Windows.Forms.ComboBox cbEdgeType;
        private System.Windows.Forms.Label lblHistoChannel;
        private System.Windows.Forms.NumericUpDown numHistoChannel;
        private System.Windows.Forms.Button butDaqToCsv;
        private System.Windows.Forms.Button butAmplitudeHisto;
        private System.Windows.Forms.Button butTimeHisto;
        private System.Windows.Forms.ProgressBar progressDaqTool;
        private System.Windows.Forms.Label lblDaqToolEnd;
        private System.Windows.Forms.Timer timerDaq;
    }
}
