using System;
using System.Windows.Forms;
using UFE_DramedorFrontEnd;
using UFE_DramedorFrontEnd.Bootloader;
using UFE_DramedorFrontEnd.File;
using UFE_DramedorFrontEnd.Protocol;
using UFE_DramedorFrontEnd.USB;

namespace AFE_JalbeniaFrontEnd.src
{
    /// <summary>
    /// Main window: builds the config, its tabs and the file menu, and joins them to the board.
    /// </summary>
    public partial class AFE_main : UFE_MainFormBase
    {
        private const string m_appConfigFileName = "AFE_JalbeniaFrontEnd.AppConfig.xml";

        private AFE_FEBconfig m_config;
        private AFE_Graphical m_graphical;
        private UFE_File m_file;

        public AFE_main()
        {
            InitializeComponent();
            Text = AFE_FEBconfig.GlobalConst.FORM_TITLE;

            m_config = new AFE_FEBconfig();
            m_graphical = new AFE_Graphical(this, m_config);
            m_graphical.buildDynamicControls(m_config);
            addRowLabels(tabAsic, 5, 48, "DAC4bTrigger_t", "DAC4bTrigger", "inputDAC", "HG_Gain", "LG_Gain", "inputDAC_En", "HG_CTest", "LG_CTest", "PA_DIS", "DiscriMask");
            addRowLabels(tabFPGA, 0, 48, "HitEn", "HG_En", "LG_En", "OR96tAdcEn");
            butAsicCopyToAll.Click += m_graphical.butCopyToAll_onClick;
            butFPGACopyToAll.Click += m_graphical.butCopyToAll_onClick;
            setAllTabFromConfig(false);

            m_file = new UFE_File(readConfigFile, m_config.writeToFile,
                menuRecentFiles, menuRecentFiles_Click, menuRecentScripts, menuRecentScripts_Click,
                m_graphical.clearChanged, updateFileLabel, m_config.setDefault,
                setAllTabFromConfig, setConfigFromAllTab, m_appConfigFileName);
            m_file.readAppConfigFile();
            updateFileLabel(false);
        }

        //------------------------------------
        // Config and tabs
        //------------------------------------

        /// <summary>
        /// Names the rows of per-channel controls that AFE_Graphical lays out 17 px apart.
        /// </summary>
        private static void addRowLabels(Control x_tab, int x_x, int x_y, params string[] x_names)
        {
            for (int i = 0; i < x_names.Length; i++)
                x_tab.Controls.Add(new Label { Text = x_names[i], Location = new System.Drawing.Point(x_x, x_y + 17 * i), Size = new System.Drawing.Size(x_x == 0 ? 60 : 100, 15) });
        }

        /// <summary>
        /// Shows the config file name, with a star while it has unsaved changes.
        /// </summary>
        public void updateFileLabel(bool x_changed)
        {
            string l_name = m_file == null || m_file.m_fileName == "" ? "(new config)" : m_file.m_fileName;
            lblFileName.Text = "Config: " + l_name + (x_changed ? " *" : "");
        }

        private bool readConfigFile(string x_fileName)
        {
            bool l_migrated;
            string l_message = m_config.readFromFile(x_fileName, out l_migrated);
            if (l_message != null)
                ShowMessageBox(l_message, "Config file read", MessageSeverity.Warning);
            return l_migrated;
        }

        private byte AsicNum { get { return Convert.ToByte(cbAsicNum.Text); } }
        private byte FPGAAsicNum { get { return Convert.ToByte(cbFPGAAsicNum.Text); } }

        private void setAllTabFromConfig(bool x_forceChange)
        {
            m_graphical.setAsicTabFromConfig(AsicNum, m_config.m_asics.getAsic(AsicNum), x_forceChange);
            m_graphical.setFPGATabFromConfig(FPGAAsicNum, m_config.m_fpga, x_forceChange);
            m_graphical.setBoardTabFromConfig(m_config.m_board, x_forceChange);
        }

        private void setConfigFromAllTab()
        {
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
            m_file.openFileMenu(m_graphical.Changed, ((MenuItem)sender).Text);
        }

        private void menuRecentScripts_Click(object sender, EventArgs e)
        {
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        //------------------------------------
        // UFE_MainFormBase
        //------------------------------------

        public override Object Config { get { return m_config; } }

        protected override void DoUpdateFormFromConfig()
        {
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
            if (!String.IsNullOrEmpty(x_FileName))
                m_file.m_fileName = x_FileName;
            return m_file.saveFileMenu();
        }

        public override UFE_USB Usb { get { return null; } }
        public override UFE_Protocol Protocol { get { return null; } }
        public override UFE_Bootloader Bootloader { get { return null; } }
        public override String DAQFilename { get { return null; } }
        public override bool IsConfigSent { get { return false; } }
        public override bool IsTransferingData { get { return false; } }
        protected override bool DoVerifyConfig() { return false; }
        protected override void DoSetBoardId(Byte x_id) { }
        protected override bool DoBoardConfigure(SendMode x_mode = SendMode.SendVerifyApply) { return false; }
        protected override bool DoReadStatus() { return false; }
        protected override bool DoSetDirectParameters() { return false; }
        protected override String DoStartAcquisition(String x_FileName = null, UInt16 x_daqOptions = 0) { return null; }
        protected override void DoStopAcquisition() { }
    }
}
