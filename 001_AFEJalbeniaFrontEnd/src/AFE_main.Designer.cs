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
            this.menuScripts});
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
            this.menuFileSeparator.Index = 5;
            this.menuFileSeparator.Text = "-";
            this.menuExit.Index = 6;
            this.menuExit.Text = "E&xit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuScripts
            // 
            this.menuScripts.Index = 1;
            this.menuScripts.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuRecentScripts});
            this.menuScripts.Text = "&Scripts";
            this.menuRecentScripts.Index = 0;
            this.menuRecentScripts.Text = "&Recent scripts";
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
            this.tabBoard.Location = new System.Drawing.Point(4, 22);
            this.tabBoard.Name = "tabBoard";
            this.tabBoard.Size = new System.Drawing.Size(1022, 474);
            this.tabBoard.TabIndex = 2;
            this.tabBoard.Text = "Board";
            this.tabBoard.UseVisualStyleBackColor = true;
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
            // lblFWversion
            // 
            this.lblFWversion.AutoSize = true;
            this.lblFWversion.Location = new System.Drawing.Point(600, 40);
            this.lblFWversion.Name = "lblFWversion";
            this.lblFWversion.Text = "FW Version :";
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(8, 568);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Text = "Config:";
            // 
            // AFE_main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1040, 590);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.lblFWversion);
            this.Controls.Add(this.lblFileName);
            this.Menu = this.mainMenu;
            this.Name = "AFE_main";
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
    }
}
