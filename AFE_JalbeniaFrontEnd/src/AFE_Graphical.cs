/*
 * Keeps a dynamically built settings form and an AFE_FEBconfig object in step, in both directions.
 * buildDynamicControls creates check boxes, text boxes and combo boxes on the FPGA, ASIC and board
 * areas, each tagged with a parameter name and a channel number, where -1 means a global value.
 * The set*TabFromConfig methods look each tag up in the config and copy the value to the screen,
 * while the setConfigFrom*Tab methods copy it back; both throw ConfigException on any name the
 * config lacks. Change handlers raise two tab flags, which force a write-back before the shown
 * ASIC changes or before a copy, and a file flag that Changed exposes. The FPGA and ASIC tabs show
 * one ASIC at a time, chosen by the two combos, so buildDynamicControls must run before any loader
 * or handler.
 */
namespace AFE_JalbeniaFrontEnd.src
{
    using System;
    using System.Windows.Forms;
    using UFE_DramedorFrontEnd;
    using Config = UFE_DramedorFrontEnd.Config;
  using UFE_DramedorFrontEnd.Graphical;
    using System.Drawing;

    /// <summary>
    /// Contains generic method used by the GUI, to paint, handle events, update config, etc...
    /// </summary> 
    internal class AFE_Graphical : IDisposable
    {
        /// <summary>
        /// Form whose controls are built, read and written by every tab method; Dispose sets it to
        /// null, after which those methods would throw NullReferenceException on their first use of
        /// it.
        /// </summary>
        private AFE_main m_form;
        /// <summary>
        /// Config instance that the handlers, copy buttons, reset and association edit in place.
        /// buildDynamicControls takes its own argument instead and uses it only for layout and
        /// value limits.
        /// </summary>
        private AFE_FEBconfig m_config;
        /// <summary>
        /// The FPGA and ASIC flags mean that the screen of that tab holds edits not yet written to
        /// the config; only setConfigFromFPGATab and setConfigFromAsicTab clear them, after a full
        /// pass. The file flag means that something changed since the last clearChanged call.
        /// </summary>
        private bool m_changedFPGA, m_changedAsic, m_changedForFile;

        /// <summary>
        /// Created in buildDynamicControls with Connected = false and no change handler, so the
        /// ASIC tab loaders and savers pass over them and typing in them marks nothing as changed.
        /// </summary>
        public UFE_TxtBox m_txtProbeAsic;
        public UFE_TxtBox m_txtProbeCh;

        /// <summary>
        /// Index of the ASIC whose values the FPGA tab and the ASIC tab currently show. Pending
        /// screen edits are written back under these numbers, so they must change only after that
        /// write-back.
        /// </summary>
        private byte m_currentFPGAAsicNum, m_currentAsicNum;

        //------------------------------------
        // Public properties
        //------------------------------------

        /// <summary>
        /// Tells if some changes to the configuration have not been saved to a file yet.
        /// </summary>
        public bool Changed
        {
            // Reports only the file flag. This is enough because every handler that raises a tab
            // flag also raises this one in the same call.
            get { return m_changedForFile; }
        }

        /// <summary>
        /// Clear the Changed indicator.
        /// </summary>
        public void clearChanged()
        {
            // Only the file flag is reset; m_changedFPGA and m_changedAsic keep their values, so
            // edits still on screen are written to the config at the next ASIC switch or copy.
            m_changedForFile = false;
        }

        //------------------------------------
        // Constructor
        //------------------------------------


        //---------------------------------
        // Res life cycle
        //---------------------------------
        private bool m_disposed = false;    // To detect redundant calls

        /// <summary>
        /// Takes references to the form and config without copying them. The controls are not built
        /// here; buildDynamicControls must run before any tab method.
        /// </summary>
        public AFE_Graphical(AFE_main x_form, AFE_FEBconfig x_config)
        {
            m_form = x_form;
            m_config = x_config;
            // All three flags start false, and nothing counts as changed until a handler fires or
            // a loader runs with x_forceChange set.
            m_changedFPGA = false;
            m_changedAsic = false;
            m_changedForFile = false;
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread. It only drops references and never touches
        /// controls.
        /// </summary>
        ~AFE_Graphical()
        {
            Dispose();
        }

        /// <summary>
        /// Repeated calls do nothing because m_disposed is checked first. Only the two references
        /// are dropped; the controls built earlier stay on the form with their handlers bound to
        /// this instance.
        /// </summary>
        public virtual void Dispose()
        {
            if (!m_disposed)
            {
                try
                {
                    //---- Your clean-up code goes here --------
                    m_form = null;
                    m_config = null;
                    //---- End of clean up code ----------------
                }
                finally
                {
                    // Runs in finally so the object counts as disposed even if the clean-up block
                    // throws.
                    m_disposed = true;              // Clearing flag
                    // The finalizer is suppressed even when called from the finalizer itself.
                    GC.SuppressFinalize(this);      // Telling garbage collector to not bother to request finalize - it's been taken care of
                }
            }
        }

        //------------------------------------
        // Internal methods
        //------------------------------------

        
        /// <summary>
        /// Event handler for asic number in the FPGA and ASIC tab.
        /// </summary>
        private void cbAsicNum_onChange(object sender, System.EventArgs e)
        {
            // One handler serves both ASIC combos, and the sender's Name picks the branch. A combo
            // with any other name reaches the default case, which changes nothing.
            ComboBox current = (sender) as ComboBox;

            if (current != null)
            {
                try
                {
                    switch (current.Name)
                    {
                        // The old selection is written back before m_current*Num moves. Reversing
                        // the order would store the screen values under the newly chosen ASIC.
                        case "cbFPGAAsicNum":
                            //--- Backup data of current FPGA Asic ---
                            if (m_changedFPGA)
                                setConfigFromFPGATab(m_currentFPGAAsicNum, ref m_config.m_fpga);

                            // The combo text is the ASIC index itself; for example, selecting "2"
                            // makes the FPGA tab read and write getAsic(2) from now on.
                            m_currentFPGAAsicNum = System.Convert.ToByte(current.Text);
                            // Reloads every FPGA tab control for the new ASIC. The FPGA-wide
                            // global controls are reloaded too, but their values do not depend on
                            // the ASIC number.
                            setFPGATabFromConfig(m_currentFPGAAsicNum, m_config.m_fpga);
                            break;

                        case "cbAsicNum":
                            //--- Backup data of current Asic ---
                            if (m_changedAsic)
                            {
                                var asic = m_config.m_asics.getAsic(m_currentAsicNum);
                                // The local ref is only a channel for the call; the data reaches
                                // the config only if getAsic returns a shared reference.
                                setConfigFromAsicTab(m_currentAsicNum, ref asic);
                            }

                            // Same two-step switch as the FPGA branch: the previous ASIC was saved
                            // above under the old number, and only now does the number move.
                            m_currentAsicNum = System.Convert.ToByte(current.Text);
                            // A missing variable name makes the loader throw ConfigException part
                            // way through, leaving the tab with a mix of old and new values; the
                            // catch below reports it.
                            setAsicTabFromConfig(m_currentAsicNum, m_config.m_asics.getAsic(m_currentAsicNum));
                            break;

                            default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Only ConfigException is reported; any other exception, including a bad combo
                    // text in Convert.ToByte, is caught and silently dropped. Either way the
                    // current number may already have moved while the tab still shows the old
                    // ASIC.
                    if (ex is Config.ConfigException)
                        UFE_MainFormBase.ShowMessageBox(ex.Message, "Exception on current config. write", UFE_MainFormBase.MessageSeverity.Warning);
                }
            }
        }
        
        /// <summary>
        /// Event handler for the 'Copy to all' FPGA asic button.
        /// </summary>
        public void butCopyToAll_onClick(object sender, EventArgs e)
        {
            //--- Make clone copy of CH0 in all other channels ---
            var cur = (sender) as Button;

            if (cur != null)
            {
                // Each case first asks for confirmation. Cancel leaves the config, the screen and
                // every flag as they were.
                switch (cur.Name)
                {
                    case "butFPGACopyToAll":
                        if (UFE_MainFormBase.ShowMessageBox("Are you sure you want to copy the current FPGA ASIC config to all other FPGA ASICs?", "Copy", MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.OK, UFE_MainFormBase.MessageSeverity.Information) == System.Windows.Forms.DialogResult.OK)
                        {
                            // Pending screen edits are saved first so the copy source matches what
                            // the user sees.
                            if (m_changedFPGA)
                                setConfigFromFPGATab(m_currentFPGAAsicNum, ref m_config.m_fpga);

                            //-- Copy current ASIC FPGA config to all others ---
                            for (byte i = 0; i < AFE_FEBconfig.GlobalConst.NB_ASIC; ++i)
                            {
                                // For example, with ASIC 1 selected, every other index from 0 to
                                // NB_ASIC-1 receives a copy of ASIC 1 and ASIC 1 itself is left
                                // alone.
                                if (i == m_currentFPGAAsicNum) // Don't overwrite the original
                                    continue;

                                // The loop's ASIC calls copy and the selected ASIC is the
                                // argument, so the data flows from the selected ASIC to the
                                // others.
                                m_config.m_fpga.getAsic(i).copy(m_config.m_fpga.getAsic(m_currentFPGAAsicNum));
                            }

                            // The other ASICs change only in config; the visible tab stays on the
                            // source, so no reload is needed here.
                            m_changedForFile = true;
                            // Sets the file flag and updates the form's file label in one step,
                            // the same pair used by every change path in this class.
                            m_form.updateFileLabel(true);
                        }

                        break;

                    case "butAsicCopyToAll":
                        if (UFE_MainFormBase.ShowMessageBox("Are you sure you want to copy the current ASIC config to all other ASICs?", "Copy", MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.OK, UFE_MainFormBase.MessageSeverity.Information) == System.Windows.Forms.DialogResult.OK)
                        {
                            // Writes pending ASIC tab edits into the selected ASIC before it
                            // serves as the copy source, as in the FPGA case above.
                            if (m_changedAsic)
                            {
                                var asic = m_config.m_asics.getAsic(m_currentAsicNum);
                                setConfigFromAsicTab(m_currentAsicNum, ref asic);
                            }

                            //-- Copy current ASIC config to all others ---
                            for (byte i = 0; i < AFE_FEBconfig.GlobalConst.NB_ASIC; ++i)
                            {
                                if (i == m_currentAsicNum) // Don't overwrite the original
                                    continue;

                                m_config.m_asics.getAsic(i).copy(m_config.m_asics.getAsic(m_currentAsicNum));
                            }


                            // No reload follows, because the ASIC tab still shows the source ASIC,
                            // whose values did not change.
                            m_changedForFile = true;
                            m_form.updateFileLabel(true);
                        }

                        break;

                    case "butCopyChFPGA":
                        if (UFE_MainFormBase.ShowMessageBox("Are you sure you want to copy the current CH0 FPGA/ASIC config to all other CHs of this FPGA/ASIC?", "Copy", MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.OK, UFE_MainFormBase.MessageSeverity.Information) == System.Windows.Forms.DialogResult.OK)
                        {
                            // Pending FPGA edits are saved first, so channel 0 as shown on screen
                            // becomes the copy source.
                            if (m_changedFPGA)
                                setConfigFromFPGATab(m_currentFPGAAsicNum, ref m_config.m_fpga);

                            //-- Copy current CH config to all others ---
                            for (byte i = 1; i < AFE_FEBconfig.GlobalConst.NB_CHANNEL_PER_ASIC; ++i)
                                m_config.m_fpga.getAsic(m_currentFPGAAsicNum).getChannel(i).copy(m_config.m_fpga.getAsic(m_currentFPGAAsicNum).getChannel(0));

                            // A reload is needed here, unlike in the whole-ASIC copy, because the
                            // overwritten channels 1 and up are visible on this tab. The loop
                            // starts at 1 and also overwrites any channel at or above
                            // NB_USED_CHANNEL_PER_ASIC.
                            setFPGATabFromConfig(m_currentFPGAAsicNum, m_config.m_fpga);

                            m_changedForFile = true;
                            m_form.updateFileLabel(true);
                        }

                        break;

                    case "butCopyChASIC":
                        if (UFE_MainFormBase.ShowMessageBox("Are you sure you want to copy the current CH0 ASIC config to all other CHs of this ASIC?", "Copy", MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.OK, UFE_MainFormBase.MessageSeverity.Information) == System.Windows.Forms.DialogResult.OK)
                        {
                            // Same save-then-copy order as the FPGA channel copy; without it,
                            // unsaved channel 0 edits would be lost on the reload below.
                            if (m_changedAsic)
                            {
                                var asic = m_config.m_asics.getAsic(m_currentAsicNum);
                                setConfigFromAsicTab(m_currentAsicNum, ref asic);
                            }

                            //-- Copy current CH config to all others ---
                            for (byte i = 1; i < AFE_FEBconfig.GlobalConst.NB_CHANNEL_PER_ASIC; ++i)
                                m_config.m_asics.getAsic(m_currentAsicNum).getChannel(i).copy(m_config.m_asics.getAsic(m_currentAsicNum).getChannel(0));

                            // Reloading shows the copied channels, and the file flag is then set
                            // because the config now differs from the file.
                            setAsicTabFromConfig(m_currentAsicNum, m_config.m_asics.getAsic(m_currentAsicNum));

                            m_changedForFile = true;
                            m_form.updateFileLabel(true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The GUI structure cannot be defined fully by the designer needs to be built dynamicaly.
        /// </summary>
        public void buildDynamicControls(AFE_FEBconfig x_cfg)
        {
            // Layout is suspended on every container that receives generated controls. The finally
            // block resumes them even if building throws part way.
            Control[] groups = { m_form.groupStatus, m_form.groupDirectParam, m_form.groupReadoutParam, m_form.groupUsbParam, m_form.tabBoard, m_form.tabAsic, m_form.tabFPGA};
            foreach (Control g in (groups))
                g.SuspendLayout();

            try
            {
                // i and j are reused by every section below; j is reset before each column layout
                // that uses it.
                int i, j;

                //--- Add asic numbers ---
                for (i = 0; i < AFE_FEBconfig.GlobalConst.NB_ASIC; ++i)
                {
                    // Combo items are the strings "0" to "2". cbAsicNum_onChange parses the
                    // selected text back with Convert.ToByte.
                    m_form.cbFPGAAsicNum.Items.AddRange(new object[] {
                              i.ToString()});

                    // Both combos get the same list, because the FPGA ASICs and the front-end
                    // ASICs are counted by the same NB_ASIC.
                    m_form.cbAsicNum.Items.AddRange(new object[] {
                              i.ToString()});
                }

                // The initial selection is set before the handlers are attached, so it does not
                // trigger a backup or reload of an unbuilt tab.
                m_currentFPGAAsicNum = 0;
                m_form.cbFPGAAsicNum.Text = m_currentFPGAAsicNum.ToString();

                m_currentAsicNum = 0;
                m_form.cbAsicNum.Text = m_currentAsicNum.ToString();
                m_form.cbAsicNum.SelectedIndexChanged += new EventHandler(cbAsicNum_onChange);
                m_form.cbFPGAAsicNum.SelectedIndexChanged += new EventHandler(cbAsicNum_onChange);

                //--- FPGA direct param ---
                int spacingx = 20;
                // One label every 4 channels (0, 4, ..., 28) at the same 20 px pitch as the check
                // boxes. For example, channel 8 sits at x = 60 + 8*20 = 220.
                for (i = 0; i < AFE_FEBconfig.GlobalConst.NB_CHANNEL_PER_ASIC; i = i + 4)
                {
                    Label l = new Label();
                    l.Text = String.Format("{0}", i);
                    l.Location = new System.Drawing.Point(60 + i * spacingx, 32);
                    l.Size = new System.Drawing.Size(30, 14);
                    m_form.tabFPGA.Controls.Add(l);
                }
                for (i = 0; i < AFE_FEBconfig.GlobalConst.NB_CHANNEL_PER_ASIC; i++)
                {
                    UFE_ChkBox chk;
                    // Each channel column gets four check boxes at y = 48, 65, 82 and 99, 17 px
                    // apart; for example, channel 3 sits at x = 120. The channel number i is what
                    // the FPGA loaders use to pick getChannel(i) of the selected FPGA ASIC.
                    chk = new UFE_ChkBox(i, "HitEn", new System.EventHandler(chkFPGA_onCheck), m_form.tabFPGA.Controls, new Point(60 + i * spacingx, 48), false);

                    // Always false for 0 to 31, so every channel box stays enabled.
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;

                    // Every check box is given its parameter name and the shared chkFPGA_onCheck
                    // handler; the loaders later find its config variable by that name alone.
                    chk = new UFE_ChkBox(i, "HG_En", new System.EventHandler(chkFPGA_onCheck), m_form.tabFPGA.Controls, new Point(60 + i * spacingx, 65), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;

                    chk = new UFE_ChkBox(i, "LG_En", new System.EventHandler(chkFPGA_onCheck), m_form.tabFPGA.Controls, new Point(60 + i * spacingx, 82), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;

                    chk = new UFE_ChkBox(i, "OR96tAdcEn", new System.EventHandler(chkFPGA_onCheck), m_form.tabFPGA.Controls, new Point(60 + i * spacingx, 99), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;                    
                }

                UFE_ChkBox chkTempEn;
                // Channel -1 would send this box to the FPGA-wide global block, but the loaders
                // special-case the name TempEn and use the selected ASIC's global block instead.
                chkTempEn = new UFE_ChkBox(-1, "TempEn", new System.EventHandler(chkFPGA_onCheck), m_form.tabFPGA.Controls, new Point(60 , 119), false);

                // The limits come from ASIC 0's global block. All FPGA ASICs are assumed to share
                // the same variable ranges.
                UFE_TxtBox txtThresholdHG = new UFE_TxtBox(100, "L1ThresholdHG", new System.EventHandler(txtFPGA_onChange), m_form.tabFPGA.Controls, new Point(110, 119), x_cfg.m_fpga.getAsic(0).getGlobal().m_var[x_cfg.m_fpga.getAsic(0).getGlobal().getIndex("L1ThresholdHG")].Max, x_cfg.m_fpga.getAsic(0).getGlobal().m_var[x_cfg.m_fpga.getAsic(0).getGlobal().getIndex("L1ThresholdHG")].Min, true);
                // This box and the high-gain threshold box above both use channel 100, the marker
                // that the FPGA loaders test to map them to the per-ASIC global block.
                UFE_TxtBox txtThresholdLG = new UFE_TxtBox(100, "L1ThresholdLG", new System.EventHandler(txtFPGA_onChange), m_form.tabFPGA.Controls, new Point(250, 119), x_cfg.m_fpga.getAsic(0).getGlobal().m_var[x_cfg.m_fpga.getAsic(0).getGlobal().getIndex("L1ThresholdLG")].Max, x_cfg.m_fpga.getAsic(0).getGlobal().m_var[x_cfg.m_fpga.getAsic(0).getGlobal().getIndex("L1ThresholdLG")].Min, true);
                               
                // Controls flow in columns of 12 rows, 21 px apart and 200 px wide. The 13th
                // visible control (j=12) starts column 2 at x = 260, y = 169. Hidden variables do
                // not advance j.
                j = 0;          //-- number of control inside the column
                byte max = 12; //-- column max height
                // Builds one control per FPGA-wide global variable, chosen by its Type: Bool gives
                // a check box, Enum gives a combo box, and every other type gives a text box.
                for (i = 0; i < x_cfg.m_fpga.getGlobal().m_var.Count; ++i)
                {
                    // Integer division picks the column. For example, j = 25 gives x = 60 + 200*2
                    // = 460 and y = 169 + (25 % 12)*21 = 190.
                    int x = 60 + 200 * (j / max); //-- column number

                    if (x_cfg.m_fpga.getGlobal().m_var[i].Type == Config.Variable.VarType.Bool)
                    {
                        if (x_cfg.m_fpga.getGlobal().m_var[i].GraphicalAspect != Config.Variable.Graphical.Invisible)
                        {
                            UFE_ChkBox chk = new UFE_ChkBox(-1, x_cfg.m_fpga.getGlobal().m_var[i].Name, new System.EventHandler(chkFPGA_onCheck), m_form.tabFPGA.Controls, new Point(x, 169 + j % max * 21), true);
                            // A visible variable whose aspect is not Enabled still gets a control,
                            // which is disabled; the loaders and savers do not look at Enabled, so
                            // its value is still shown and written back.
                            chk.Enabled = x_cfg.m_fpga.getGlobal().m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //-- Enable only if read-write mode
                            ++j;
                        }
                    }
                    else if (x_cfg.m_fpga.getGlobal().m_var[i].Type == Config.Variable.VarType.Enum)
                    {
                        // The threshold-mode list is always added, even for a Hidden variable. Its
                        // text defaults to Static until the config is loaded.
                        UFE_ComboBox cb = new UFE_ComboBox(-1, x_cfg.m_fpga.getGlobal().m_var[i].Name, new System.EventHandler(cbFPGA_onChange), m_form.tabFPGA.Controls, new Point(x, 169 + j % max * 21), 10, true);
                        // Any Enum-typed FPGA global variable gets this same three-item list,
                        // whatever its name, and the savers store the combo's Text as the variable
                        // value.
                        cb.Items.Add(AFE_FEBconfig.FPGA.Global.ThresholdMode.Static.ToString());
                        cb.Items.Add(AFE_FEBconfig.FPGA.Global.ThresholdMode.Dynamic.ToString());
                        cb.Items.Add(AFE_FEBconfig.FPGA.Global.ThresholdMode.Hit.ToString());
                        cb.Text = AFE_FEBconfig.FPGA.Global.ThresholdMode.Static.ToString();
                        ++j;
                    }
                    else
                    {
                        if (x_cfg.m_fpga.getGlobal().m_var[i].GraphicalAspect != Config.Variable.Graphical.Invisible)
                        {
                            // Text boxes receive the variable's own Max and Min, so the limits
                            // follow the config entry rather than fixed numbers.
                            UFE_TxtBox txt = new UFE_TxtBox(-1, x_cfg.m_fpga.getGlobal().m_var[i].Name, new System.EventHandler(txtFPGA_onChange), m_form.tabFPGA.Controls, new Point(x, 169 + j % max * 21), x_cfg.m_fpga.getGlobal().m_var[i].Max, x_cfg.m_fpga.getGlobal().m_var[i].Min, true);
                            txt.Enabled = x_cfg.m_fpga.getGlobal().m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                            if (x_cfg.m_fpga.getGlobal().m_var[i].UnitName != "") txt.UnitName = x_cfg.m_fpga.getGlobal().m_var[i].UnitName;
                            ++j;
                        }
                    }
                }


                //--- ASIC CHANNEL PARAM ---
                spacingx = 28;
                // ASIC tab labels use a 28 px pitch from x = 110; for example, the label for
                // channel 4 sits at x = 110 + 4*28 = 222.
                for (i = 0; i < AFE_FEBconfig.GlobalConst.NB_CHANNEL_PER_ASIC; i = i + 4)
                {
                    Label l = new Label();
                    l.Text = String.Format("{0}", i);
                    l.Location = new System.Drawing.Point(110 + i * spacingx, 33);
                    l.Size = new System.Drawing.Size(30, 14);
                    m_form.tabAsic.Controls.Add(l);
                }

                // Each ASIC channel column holds five text boxes at y = 48 to 116 and five check
                // boxes at y = 133 to 201, all 17 px apart.
                for (i = 0; i < AFE_FEBconfig.GlobalConst.NB_CHANNEL_PER_ASIC; i++)
                {
                     UFE_ChkBox chk;
                    // -- Checkbox --
                    chk = new UFE_ChkBox(i, "inputDAC_En", new System.EventHandler(chkASIC_onCheck), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 133), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;
                    chk = new UFE_ChkBox(i, "HG_CTest", new System.EventHandler(chkASIC_onCheck), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 150), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;
                    chk = new UFE_ChkBox(i, "LG_CTest", new System.EventHandler(chkASIC_onCheck), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 167), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;
                    chk = new UFE_ChkBox(i, "PA_DIS", new System.EventHandler(chkASIC_onCheck), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 184), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;
                    chk = new UFE_ChkBox(i, "DiscriMask", new System.EventHandler(chkASIC_onCheck), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 201), false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) chk.Enabled = false;

                    // Limits are read from ASIC 0 per channel and reused for the boxes that serve
                    // all ASICs.
                    ulong maxVal = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("DAC4bTrigger_t")].Max;
                    ulong min = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("DAC4bTrigger_t")].Min;
                    UFE_TxtBox txt = new UFE_TxtBox(i, "DAC4bTrigger_t", new System.EventHandler(txtASIC_onChange), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 48), maxVal, min, false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) txt.Enabled = false;
                    maxVal = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("DAC4bTrigger")].Max;
                    min = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("DAC4bTrigger")].Min;
                    // The limits are looked up again for each parameter, because each text box
                    // takes the Max and Min of its own variable.
                    UFE_TxtBox txtTrigger = new UFE_TxtBox(i, "DAC4bTrigger", new System.EventHandler(txtASIC_onChange), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 65), maxVal, min, false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) txtTrigger.Enabled = false;
                    maxVal = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("inputDAC")].Max;
                    min = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("inputDAC")].Min;
                    UFE_TxtBox txtInj = new UFE_TxtBox(i, "inputDAC", new System.EventHandler(txtASIC_onChange), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 82), maxVal, min, false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) txtInj.Enabled = false;

                    maxVal = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("HG_Gain")].Max;
                    min = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("HG_Gain")].Min;
                    UFE_TxtBox txtHg = new UFE_TxtBox(i, "HG_Gain", new System.EventHandler(txtASIC_onChange), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 99), maxVal, min, false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) txtHg.Enabled = false;
                    maxVal = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("LG_Gain")].Max;
                    min = x_cfg.m_asics.getAsic(0).getChannel((byte)i).m_var[x_cfg.m_asics.getAsic(0).getChannel((byte)i).getIndex("LG_Gain")].Min;
                    UFE_TxtBox txtLg = new UFE_TxtBox(i, "LG_Gain", new System.EventHandler(txtASIC_onChange), m_form.tabAsic.Controls, new Point(110 + i * spacingx, 116), maxVal, min, false);
                    if (i >= AFE_FEBconfig.GlobalConst.NB_USED_CHANNEL_PER_ASIC) txtLg.Enabled = false;
                }

                // The global controls are laid out from ASIC 0 only. Every other ASIC must hold
                // the same variable names, or setAsicTabFromConfig throws ConfigException when
                // that ASIC is selected.
                var glob = x_cfg.m_asics.getAsic(0).getGlobalControl();
                j = 0;          //-- number of control inside the column
                // ASIC global controls use 10-row columns starting at y = 237. For example, j=10
                // gives x = 310.
                max = 10; //-- column max height
                // Unlike the FPGA layout, there is no Enum branch here, so every visible non-Bool
                // variable becomes a text box. Invisible variables get no control and do not
                // advance j.
                for (i = 0; i < glob.m_var.Count; ++i)
                {
                    // For example, j = 13 gives x = 110 + 200*1 = 310 and y = 237 + 3*21 = 300.
                    int x = 110 + 200 * (j / max); //-- column number

                    if (glob.m_var[i].Type == UFE_DramedorFrontEnd.Config.Variable.VarType.Bool)
                    {
                        if (glob.m_var[i].GraphicalAspect != Config.Variable.Graphical.Invisible)
                        {
                            UFE_ChkBox chk = new UFE_ChkBox(-1, glob.m_var[i].Name, new System.EventHandler(chkASIC_onCheck), m_form.tabAsic.Controls, new Point(x, 237 + j % max * 21), true);
                            chk.Enabled = glob.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //-- Enable only if read-write mode
                            ++j;
                        }
                    }
                    else
                    {
                        if (glob.m_var[i].GraphicalAspect != Config.Variable.Graphical.Invisible)
                        {
                            UFE_TxtBox txt = new UFE_TxtBox(-1, glob.m_var[i].Name, new System.EventHandler(txtASIC_onChange), m_form.tabAsic.Controls, new Point(x, 237 + j % max * 21), glob.m_var[i].Max, glob.m_var[i].Min, true);
                            txt.Enabled = glob.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                            ++j;
                        }
                    }
                }

                //-- Probe asic & channel --
                m_txtProbeAsic = new UFE_TxtBox(-1, "ProbeAsicNum", null, m_form.tabAsic.Controls, new Point(558, 9), 3, 0, false) { Connected = false};
                // Both probe boxes start at "0". Their limits are 3 and 223, passed in place of a
                // config variable's Max and Min.
                m_txtProbeAsic.Text = "0";
                // Passing null as the handler, together with Connected = false, keeps probe edits
                // out of the tab flag, the file flag and the config.
                m_txtProbeCh = new UFE_TxtBox(-1, "ProbeChannel", null, m_form.tabAsic.Controls, new Point(583, 9), 223, 0, false) { Connected = false};
                m_txtProbeCh.Text = "0";
                
                //--- Board : Status Param ---
                spacingx = 20;
 
                // Status boxes are placed by i, not by a visible-control counter, so every status
                // variable gets a row whatever its GraphicalAspect; for example, i = 2 sits at y =
                // 50 + 2*21 = 92.
                var statusparam = x_cfg.m_board.m_statusParam;

                for (i = 0; i < statusparam.m_varStruct.m_var.Count; ++i)
                {
                    UFE_ChkBox chk;
                    // Only variables flagged ChangeNotify get a handler. The others change on
                    // screen without marking the file as changed.
                    if (statusparam.m_varStruct.m_var[i].ChangeNotify)
                        chk = new UFE_ChkBox(i, statusparam.m_varStruct.m_var[i].Name, new System.EventHandler(chkBoard_onCheck), m_form.groupStatus.Controls, new Point(15, 50 + i * 21), true);
                    else
                        chk = new UFE_ChkBox(i, statusparam.m_varStruct.m_var[i].Name, null, m_form.groupStatus.Controls, new Point(15, 50 + i * 21), true);

                    // Disabled status boxes are still refreshed by getStatus, which sets Checked
                    // on every UFE_ChkBox in the group.
                    chk.Enabled = statusparam.m_varStruct.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                }

                // Direct params follow the same layout as the status group: one check box per
                // variable, rows 21 px apart from y = 50.
                var directparam = x_cfg.m_board.m_directParam;

                //--- Board Direct Param ---
                for (i = 0; i < directparam.m_varStruct.m_var.Count; ++i)
                {
                    UFE_ChkBox chk;
                    if (directparam.m_varStruct.m_var[i].ChangeNotify)
                        chk = new UFE_ChkBox(i, directparam.m_varStruct.m_var[i].Name, new System.EventHandler(chkBoard_onCheck), m_form.groupDirectParam.Controls, new Point(15, 50 + i * 21), true);
                    else
                        chk = new UFE_ChkBox(i, directparam.m_varStruct.m_var[i].Name, null, m_form.groupDirectParam.Controls, new Point(15, 50 + i * 21), true);

                    // clearDirectParamResetBits later unticks some of these boxes by name, raising
                    // chkBoard_onCheck only for those built with a handler.
                    chk.Enabled = directparam.m_varStruct.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                }

                // Readout params start at y = 20 instead of 50 but otherwise follow the same
                // rules.
                var readoutparam = x_cfg.m_board.m_dataReadoutParam;
                //--- Board Data Readout Param ---
                for (i = 0; i < readoutparam.m_varStruct.m_var.Count; ++i)
                {
                    UFE_ChkBox chk;
                    if (readoutparam.m_varStruct.m_var[i].ChangeNotify)
                        chk = new UFE_ChkBox(i, readoutparam.m_varStruct.m_var[i].Name, new System.EventHandler(chkBoard_onCheck), m_form.groupReadoutParam.Controls, new Point(15, 20 + i * 21), true);
                    else
                        chk = new UFE_ChkBox(i, readoutparam.m_varStruct.m_var[i].Name, null, m_form.groupReadoutParam.Controls, new Point(15, 20 + i * 21), true);

                    chk.Enabled = readoutparam.m_varStruct.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                }

                var usbParam = x_cfg.m_board.m_usbParam;
                // USB params pick the control type by variable Type, with two branches only: Bool
                // gives a check box and any other type gives a text box. Every variable gets a row
                // at x = 28, y = 21 + i*21.
                for (i = 0; i < usbParam.m_var.Count; ++i)
                {
                    if (usbParam.m_var[i].Type == Config.Variable.VarType.Bool)
                    {
                        UFE_ChkBox chk;
                        if (usbParam.m_var[i].ChangeNotify)
                            chk = new UFE_ChkBox(-1, usbParam.m_var[i].Name, new System.EventHandler(chkBoard_onCheck), m_form.groupUsbParam.Controls, new Point(28, 21 + i * 21), true);
                        else
                            chk = new UFE_ChkBox(-1, usbParam.m_var[i].Name, null, m_form.groupUsbParam.Controls, new Point(28, 21 + i * 21), true);

                        chk.Enabled = usbParam.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                    }
                    else
                    {
                        UFE_TxtBox txt;
                        if (usbParam.m_var[i].ChangeNotify)
                            txt = new UFE_TxtBox(-1, usbParam.m_var[i].Name, new System.EventHandler(txtBoard_onChange), m_form.groupUsbParam.Controls, new Point(28, 21 + i * 21), usbParam.m_var[i].Max, usbParam.m_var[i].Min, true);
                        else
                            txt = new UFE_TxtBox(-1, usbParam.m_var[i].Name, null, m_form.groupUsbParam.Controls, new Point(28, 21 + i * 21), usbParam.m_var[i].Max, usbParam.m_var[i].Min, true);

                        txt.Enabled = usbParam.m_var[i].GraphicalAspect == Config.Variable.Graphical.Enabled; //--  Enable only if read-write mode
                        // The unit text is set only for variables that declare one, as in the FPGA
                        // global layout.
                        if(usbParam.m_var[i].UnitName != "")txt.UnitName = usbParam.m_var[i].UnitName;
                    }
                }
            }
            finally
            {
                // Each SuspendLayout above is matched by one ResumeLayout here.
                foreach (Control g in (groups))
                    g.ResumeLayout();
            }
        }

        /// <summary>
        /// Sets ASIC tab ASIC AND FPGA data from configuration.
        /// </summary>
        public void setAsicTabFromConfig(byte x_num, AFE_FEBconfig.Asics.Asic x_cfg, bool x_forceChange = false)
        {
            // Walks every control on the ASIC tab and acts only on UFE_TxtBox and UFE_ChkBox;
            // labels and any other controls are ignored. x_num appears only in the error messages,
            // because x_cfg already is the chosen ASIC. The first unknown name throws and leaves
            // the controls before it already updated.
            for (int i = 0; i < m_form.tabAsic.Controls.Count; ++i)
            {
                if (m_form.tabAsic.Controls[i] is UFE_TxtBox)
                {
                    UFE_TxtBox current = (UFE_TxtBox)m_form.tabAsic.Controls[i];
                    // Unconnected text boxes (the probe fields) are skipped. Check boxes have no
                    // such test and are always mapped.
                    if (current.Connected)
                    {
                        if (current.Channel >= 0) //-- Channel wide config --
                        {
                            // The cast to byte is safe for the channel numbers built here, which
                            // run from 0 up to NB_CHANNEL_PER_ASIC-1.
                            int id = x_cfg.getChannel((byte)current.Channel).getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                current.Text = x_cfg.getChannel((byte)current.Channel).m_var[id].Value;
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                        else //-- Global asic config --
                        {
                            // Channel -1 controls map to the ASIC's global control block, the one
                            // whose variables were used to lay out the global section.
                            int id = x_cfg.getGlobalControl().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                current.Text = x_cfg.getGlobalControl().m_var[id].Value;
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config file for initializing gui '{0}', ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                    }
                }
                else if (m_form.tabAsic.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.tabAsic.Controls[i];

                    if (current.Channel >= 0) //-- Channel wide config --
                    {
                        int id = x_cfg.getChannel((byte)current.Channel).getIndex(current.ParamName);
                        if (id >= 0)
                        {
                            // Convert.ToBoolean on a string accepts "True" or "False" in any case
                            // and throws FormatException on other text; the savers below write
                            // Checked.ToString(), which always yields one of these two.
                            current.Checked = Convert.ToBoolean(x_cfg.getChannel((byte)current.Channel).m_var[id].Value);
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                    }
                    else //-- Global asic config
                    {
                        int id = x_cfg.getGlobalControl().getIndex(current.ParamName);
                        if (id >= 0)
                        {
                            // Unlike the text boxes, check boxes have no Connected test, so every
                            // check box on this tab must match a config variable.
                            current.Checked = Convert.ToBoolean(x_cfg.getGlobalControl().m_var[id].Value);
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', ASIC[{1}]", current.ParamName, x_num));
                    }
                }
            }

            // Loading the tab never clears m_changedAsic. Only x_forceChange affects the file
            // flag.
            if(x_forceChange)m_changedForFile = true;
        }

        /// <summary>
        /// Sets configuration from ASIC tab data.
        /// </summary>
        public void setConfigFromAsicTab(byte x_num, ref AFE_FEBconfig.Asics.Asic x_cfg)
        {
            // Mirror of setAsicTabFromConfig: the same branches, with values flowing from controls
            // to config. Only members of x_cfg are changed, and x_num is used only in error
            // messages.
            for (int i = 0; i < m_form.tabAsic.Controls.Count; ++i)
            {
                if (m_form.tabAsic.Controls[i] is UFE_TxtBox)
                {
                    UFE_TxtBox current = (UFE_TxtBox)m_form.tabAsic.Controls[i];
                    if (current.Connected)
                    {
                        if (current.Channel >= 0) //-- Channel wide config --
                        {
                            int id = x_cfg.getChannel((byte)current.Channel).getIndex(current.ParamName);
                            if (id >= 0)
                            {
                              // Text is stored as typed; this method does not check it against the
                              // variable's limits.
                              x_cfg.getChannel((byte)current.Channel).m_var[id].Value = current.Text;
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                        else //-- Global asic config
                        {
                            int id = x_cfg.getGlobalControl().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                x_cfg.getGlobalControl().m_var[id].Value = current.Text;
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                    }
                }
                else if (m_form.tabAsic.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.tabAsic.Controls[i];
                    
                    if (current.Channel >= 0) //-- Channel wide config --
                    {
                        int id = x_cfg.getChannel((byte)current.Channel).getIndex(current.ParamName);
                        if (id >= 0)
                        {
                              // Checked.ToString() gives "True" or "False", which the loaders turn
                              // back into a bool with Convert.ToBoolean.
                              x_cfg.getChannel((byte)current.Channel).m_var[id].Value = current.Checked.ToString();
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                    }
                    else //-- Global asic config
                    {
                        int id = x_cfg.getGlobalControl().getIndex(current.ParamName);
                        if (id >= 0)
                        {
                                  x_cfg.getGlobalControl().m_var[id].Value = current.Checked.ToString();
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', ASIC[{1}]", current.ParamName, x_num));
                    }
                }
            }

            // Clears the dirty flag only after every control was written. If an exception is
            // thrown part way, the flag stays set and the next backup writes everything again.
            m_changedAsic = false;
        }

        /// <summary>
        /// Sets configuration from FPGA tab data.
        /// </summary>
        public void setConfigFromFPGATab(byte x_num, ref AFE_FEBconfig.FPGA x_cfg)
        {
            // FPGA text boxes have no Connected test, so every text box on this tab must have a
            // matching config variable or this throws.
            for (int i = 0; i < m_form.tabFPGA.Controls.Count; ++i)
            {
                // Text boxes follow three routes: channel 100 goes to the selected ASIC's global
                // block, other channels 0 and up go to that ASIC's channel, and -1 goes to the
                // FPGA-wide global block.
                if (m_form.tabFPGA.Controls[i] is UFE_TxtBox)
                {
                    UFE_TxtBox current = (UFE_TxtBox)m_form.tabFPGA.Controls[i];

                    if (current.Channel >= 0)
                    {
                        // Channel 100 marks the per-ASIC threshold boxes (L1ThresholdHG/LG) built
                        // with that channel number. They map to the selected FPGA ASIC's global
                        // block, not to a channel, so this test must come before the per-channel
                        // branch.
                        if (current.Channel == 100) //-- not channel speicfic
                        {
                            int id = x_cfg.getAsic(x_num).getGlobal().getIndex(current.ParamName);
                            if (id >= 0)
                            {

                                        x_cfg.getAsic(x_num).getGlobal().m_var[id].Value = current.Text;
                          }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                        else
                        {
                            // Per-channel boxes write into the ASIC chosen by x_num; the caller
                            // passes the number of the ASIC the screen was loaded from.
                            int id = x_cfg.getAsic(x_num).getChannel((byte)current.Channel).getIndex(current.ParamName);
                            if (id >= 0)
                            {

                                        x_cfg.getAsic(x_num).getChannel((byte)current.Channel).m_var[id].Value = current.Text;
                      }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                    }
                    else
                    {
                        // FPGA-wide values do not depend on x_num, so each backup writes them
                        // again from the screen whichever ASIC is selected.
                        int id = x_cfg.getGlobal().getIndex(current.ParamName);
                        if (id >= 0)
                        {
                            x_cfg.getGlobal().m_var[id].Value = current.Text;
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                    }
                }
                else if (m_form.tabFPGA.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.tabFPGA.Controls[i];
                    if (current.Channel >= 0)
                    {
                        // Channel check boxes do not use the channel 100 marker; only text boxes
                        // use it.
                        int id = x_cfg.getAsic(x_num).getChannel((byte)current.Channel).getIndex(current.ParamName);
                        if (id >= 0)
                        {
                                  x_cfg.getAsic(x_num).getChannel((byte)current.Channel).m_var[id].Value = current.Checked.ToString();
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                    }
                    else
                    {
                        // TempEn is the only channel -1 check box stored in the selected FPGA
                        // ASIC's global block. Every other channel -1 check box goes to the
                        // FPGA-wide global block.
                        if(current.ParamName == "TempEn")
                        {
                            int id = x_cfg.getAsic(x_num).getGlobal().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                x_cfg.getAsic(x_num).getGlobal().m_var[id].Value = current.Checked.ToString();
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                        }
                        else
                        {
                            int id = x_cfg.getGlobal().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                  x_cfg.getGlobal().m_var[id].Value = current.Checked.ToString();
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                        }
                    }
                }
                else if (m_form.tabFPGA.Controls[i] is UFE_ComboBox)
                {
                    UFE_ComboBox current = (UFE_ComboBox)m_form.tabFPGA.Controls[i];
                    // Combo boxes are always mapped to the FPGA-wide global block, matching the
                    // Enum branch of buildDynamicControls, which builds them only from that block.
                    int id = x_cfg.getGlobal().getIndex(current.ParamName);
                    if (id >= 0)
                    {
                          x_cfg.getGlobal().m_var[id].Value = current.Text;
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                }
            }

            // Like the ASIC tab, the flag clears only on a complete write.
            m_changedFPGA = false;
        }

        /// <summary>
        /// Sets FPGA tab FPGA and ASIC data from configuration.
        /// </summary>
        public void setFPGATabFromConfig(byte x_num, AFE_FEBconfig.FPGA x_cfg, bool x_forceChange = false)
        {
            // Reverse of setConfigFromFPGATab, with the same routing. Channel values and the
            // channel 100 and TempEn entries come from getAsic(x_num); all others come from the
            // FPGA-wide block and look the same for any selected ASIC.
            for (int i = 0; i < m_form.tabFPGA.Controls.Count; ++i)
            {
                if (m_form.tabFPGA.Controls[i] is UFE_TxtBox)
                {
                    UFE_TxtBox current = (UFE_TxtBox)m_form.tabFPGA.Controls[i];

                    if (current.Channel >= 0)
                    {
                        if (current.Channel == 100) //-- not channel speicfic
                        {
                            int id = x_cfg.getAsic(x_num).getGlobal().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                // This is what makes the threshold boxes follow the selected ASIC,
                                // even though they sit among the global controls.
                                current.Text = x_cfg.getAsic(x_num).getGlobal().m_var[id].Value;
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing config '{0}', FPGA/ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                        else
                        {
                            int id = x_cfg.getAsic(x_num).getChannel((byte)current.Channel).getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                current.Text = x_cfg.getAsic(x_num).getChannel((byte)current.Channel).m_var[id].Value;
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', FPGA/ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                        }
                    }
                    else
                    {
                        int id = x_cfg.getGlobal().getIndex(current.ParamName);
                        if (id >= 0)
                        {
                            current.Text = x_cfg.getGlobal().m_var[id].Value;
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                    }
                }
                else if (m_form.tabFPGA.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.tabFPGA.Controls[i];
                    if (current.Channel >= 0)
                    {
                        int id = x_cfg.getAsic(x_num).getChannel((byte)current.Channel).getIndex(current.ParamName);
                        if (id >= 0)
                        {
                            // Throws FormatException through Convert.ToBoolean if the stored value
                            // is not "True" or "False", after the boxes before it were already
                            // updated.
                            current.Checked = Convert.ToBoolean(x_cfg.getAsic(x_num).getChannel((byte)current.Channel).m_var[id].Value);
                        }
                        else
                            throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', FPGA/ASIC[{1}], Channel[{2}]", current.ParamName, x_num, current.Channel));
                    }
                    else
                    {
                        // Mirrors the TempEn routing in setConfigFromFPGATab. Both directions must
                        // agree, or the value shown and the value saved belong to different
                        // blocks.
                        if (current.ParamName == "TempEn")
                        {
                            int id = x_cfg.getAsic(x_num).getGlobal().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                current.Checked = Convert.ToBoolean(x_cfg.getAsic(x_num).getGlobal().m_var[id].Value);
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                        }
                        else
                        {
                            int id = x_cfg.getGlobal().getIndex(current.ParamName);
                            if (id >= 0)
                            {
                                current.Checked = Convert.ToBoolean(x_cfg.getGlobal().m_var[id].Value);
                            }
                            else
                                throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                        }
                    }
                }
                else if (m_form.tabFPGA.Controls[i] is UFE_ComboBox)
                {
                    UFE_ComboBox current = (UFE_ComboBox)m_form.tabFPGA.Controls[i];
                    int id = x_cfg.getGlobal().getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        // The combo receives the stored text directly; a value saved from the
                        // combo is one of the three mode names added in buildDynamicControls.
                        current.Text = x_cfg.getGlobal().m_var[id].Value;
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing gui '{0}', FPGA/ASIC[{1}]", current.ParamName, x_num));
                }
            }

            // Loading never clears a tab flag, so after a switch the tab may still count as
            // changed and be written back again on the next switch.
            if (x_forceChange) m_changedForFile = true;
        }

        /// <summary>
        /// Sets the board tab from configuration.
        /// </summary>
        public void setBoardTabFromConfig(AFE_FEBconfig.Board x_cfg, bool x_forceChange = false)
        {
            // Fills the direct, readout and USB groups; the status group is not touched here and
            // is refreshed only by getStatus.
            for (int i = 0; i < m_form.groupDirectParam.Controls.Count; ++i)
            {
                if (m_form.groupDirectParam.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupDirectParam.Controls[i];
                    int id = x_cfg.m_directParam.m_varStruct.getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        current.Checked = Convert.ToBoolean(x_cfg.m_directParam.m_varStruct.m_var[id].Value);
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing direct param '{0}'",  current.ParamName));
                }
            }

            // Same lookup as the direct params, against the data-readout variable block.
            for (int i = 0; i < m_form.groupReadoutParam.Controls.Count; ++i)
            {
                if (m_form.groupReadoutParam.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupReadoutParam.Controls[i];
                    int id = x_cfg.m_dataReadoutParam.m_varStruct.getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        current.Checked = Convert.ToBoolean(x_cfg.m_dataReadoutParam.m_varStruct.m_var[id].Value);
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing data readout param '{0}'", current.ParamName));
                }
            }

            // USB values come from their own block and are loaded by the helper, which can also be
            // called on its own.
            setBoardUsbTabFromConfig(x_cfg.m_usbParam);

            if (x_forceChange) m_changedForFile = true;
        }

        /// <summary>
        /// Sets the board tab usb params from configuration.
        /// </summary>
        public void setBoardUsbTabFromConfig(Config.UsbParam x_cfg)
        {
            // Text boxes get the stored text and check boxes the parsed bool; other controls in
            // the group are skipped.
            for (int i = 0; i < m_form.groupUsbParam.Controls.Count; ++i)
            {
                if (m_form.groupUsbParam.Controls[i] is UFE_TxtBox)
                {
                    UFE_TxtBox current = (UFE_TxtBox)m_form.groupUsbParam.Controls[i];
                    int id = x_cfg.getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        current.Text = x_cfg.m_var[id].Value;
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing usb param '{0}'",  current.ParamName));
                }
                else if (m_form.groupUsbParam.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupUsbParam.Controls[i];
                    int id = x_cfg.getIndex(current.ParamName);

                    if (id >= 0)
                    {
                        current.Checked = Convert.ToBoolean(x_cfg.m_var[id].Value);
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing usb param '{0}'", current.ParamName));
                }
            }
        }

        /// <summary>
        /// Sets configuration from board tab data.
        /// </summary>
        public void setConfigFromBoardTab(ref AFE_FEBconfig.Board x_cfg)
        {
            // Writes back the direct, readout and USB groups. Status values are never written to
            // the config from the screen.
            for (int i = 0; i < m_form.groupDirectParam.Controls.Count; ++i)
            {
                if (m_form.groupDirectParam.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupDirectParam.Controls[i];
                    int id = x_cfg.m_directParam.m_varStruct.getIndex(current.ParamName);

                    if (id >= 0)
                    {
                        // Every direct param box is written back, including auto-reset ones
                        // whatever state they show.
                        x_cfg.m_directParam.m_varStruct.m_var[id].Value = current.Checked.ToString();
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing direct param '{0}'", current.ParamName));
                }
            }

            for (int i = 0; i < m_form.groupReadoutParam.Controls.Count; ++i)
            {
                if (m_form.groupReadoutParam.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupReadoutParam.Controls[i];
                    int id = x_cfg.m_dataReadoutParam.m_varStruct.getIndex(current.ParamName);


                    if (id >= 0)
                    {
                        x_cfg.m_dataReadoutParam.m_varStruct.m_var[id].Value = current.Checked.ToString();
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing data readout param '{0}'",  current.ParamName));
                }
            }

            // USB text and check boxes follow the same lookup as setBoardUsbTabFromConfig, so both
            // directions fail on the same unknown names.
            for (int i = 0; i < m_form.groupUsbParam.Controls.Count; ++i)
            {
                if (m_form.groupUsbParam.Controls[i] is UFE_TxtBox)
                {
                    UFE_TxtBox current = (UFE_TxtBox)m_form.groupUsbParam.Controls[i];
                    int id = x_cfg.m_usbParam.getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        x_cfg.m_usbParam.m_var[id].Value = current.Text;
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing usb param '{0}'", current.ParamName));
                }
                else if (m_form.groupUsbParam.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupUsbParam.Controls[i];
                    int id = x_cfg.m_usbParam.getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        x_cfg.m_usbParam.m_var[id].Value = current.Checked.ToString();
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing usb param '{0}'", current.ParamName));
                }
            }
        }

        /// <summary>
        /// Does not look at which box changed: any change on the ASIC tab causes the whole tab to
        /// be written back at the next backup.
        /// </summary>
        private void chkASIC_onCheck(object sender, EventArgs e)
        {
            CheckBox c = (sender) as CheckBox;

            if (c != null)
            {
                m_changedAsic = true;
                m_changedForFile = true;
                m_form.updateFileLabel(true);
            }
        }

        /// <summary>
        /// Board changes set only the file flag; there is no board tab flag, so no code in this
        /// class writes the board tab back automatically.
        /// </summary>
        private void chkBoard_onCheck(object sender, EventArgs e)
        {
            CheckBox c = (sender) as CheckBox;

            if (c != null)
            {
                m_changedForFile = true;
                m_form.updateFileLabel(true);
            }
        }

        /// <summary>
        /// text change in asic config.
        /// </summary>
        private void txtASIC_onChange(object sender, EventArgs e)
        {
            // The cast is to UFE_TxtBox rather than TextBox, because the association needs
            // ParamName.
            UFE_TxtBox t = (sender) as UFE_TxtBox;

            if (t != null)
            {
                // The flags are raised before the association block, so they stay set even if the
                // association throws.
                m_changedAsic = true;
                m_changedForFile = true;
                m_form.updateFileLabel(true);

                try
                {
                    // Association runs only while chkAssociate is ticked. With it unticked, a
                    // time-constant edit leaves the FPGA hold delays untouched.
                    if (m_form.chkAssociate.Checked)
                    {
                        if (t.ParamName == "HG_SH_TimeConstant")
                        {
                            // Subtracts 1 before the lookup, so a screen value of 1 maps to
                            // hold-delay index 0. A value of 0 gives -1, which the unchecked byte
                            // cast turns into 255. Text above 32767 makes Convert.ToInt16 throw
                            // OverflowException, which the catch below reports as a warning.
                            byte timeConst = (byte)(Convert.ToInt16(t.Text) - 1);
                            // For example, a screen value of 3 looks up hold-delay index 2 in the
                            // association table of m_config.
                            byte holdDel = m_config.m_association.getHoldDelay(timeConst);
                            // Only the first text box named L1HoldHG_Delay on the FPGA tab is
                            // updated; the break stops the search there.
                            foreach (Control c in m_form.tabFPGA.Controls)
                            {
                                if (c is UFE_TxtBox)
                                {
                                    UFE_TxtBox n = (UFE_TxtBox)c;
                                    if (n.ParamName == "L1HoldHG_Delay")
                                    {
                                        // Setting Text fires no handler, so the FPGA tab is
                                        // marked changed here. The derived hold delay is then
                                        // saved on the next FPGA tab backup, like a manual edit.
                                        n.Text = holdDel.ToString();
                                        m_changedFPGA = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (t.ParamName == "LG_SH_TimeConstant")
                        {
                            // Same mapping as the high-gain branch: screen value N looks up
                            // hold-delay index N-1.
                            byte timeConst = (byte)(Convert.ToInt16(t.Text) - 1);
                            // The low-gain branch reads the same association table as the
                            // high-gain branch; only the target box differs.
                            byte holdDel = m_config.m_association.getHoldDelay(timeConst);

                            foreach (Control c in m_form.tabFPGA.Controls)
                            {
                                if (c is UFE_TxtBox)
                                {
                                    UFE_TxtBox n = (UFE_TxtBox)c;
                                    if (n.ParamName == "L1HoldLG_Delay")
                                    {
                                        // As in the high-gain branch, setting Text here relies on
                                        // m_changedFPGA being raised by hand just below.
                                        n.Text = holdDel.ToString();
                                        m_changedFPGA = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Non-numeric text makes Convert.ToInt16 throw FormatException, which goes to
                    // the overload that takes the exception itself instead of only its message.
                    if (ex is OverflowException)
                        UFE_MainFormBase.ShowMessageBox(ex.Message, "Exception during association", UFE_MainFormBase.MessageSeverity.Warning);
                    else
                        UFE_MainFormBase.ShowMessageBox(ex, "Exception during association");
                }
            }
        }

        /// <summary>
        /// The cast is to TextBox, so any text box subclass wired to this handler marks the FPGA
        /// tab changed; ParamName is not needed here.
        /// </summary>
        private void txtFPGA_onChange(object sender, EventArgs e)
        {
            TextBox t = (sender) as TextBox;

            if (t != null)
            {
                m_changedFPGA = true;
                m_changedForFile = true;
                m_form.updateFileLabel(true);
            }
        }

        /// <summary>
        /// Wired only to USB text boxes whose variable has ChangeNotify set, and it sets only the
        /// file flag.
        /// </summary>
        private void txtBoard_onChange(object sender, EventArgs e)
        {
            TextBox t = (sender) as TextBox;

            if (t != null)
            {
                m_changedForFile = true;
                m_form.updateFileLabel(true);

            }
        }

        /// <summary>
        /// Wired to the Enum combos on the FPGA tab. A change marks the whole FPGA tab for
        /// write-back, like a text or check box edit.
        /// </summary>
        private void cbFPGA_onChange(object sender, EventArgs e)
        {
            ComboBox c = (sender) as ComboBox;

            if (c != null)
            {
                m_changedFPGA = true;
                m_changedForFile = true;
                m_form.updateFileLabel(true);
            }
        }

        /// <summary>
        /// Shared by every FPGA tab check box, both per-channel and global, including TempEn.
        /// </summary>
        private void chkFPGA_onCheck(object sender, EventArgs e)
        {
            CheckBox c = (sender) as CheckBox;

            if (c != null)
            {
                m_changedFPGA = true;
                m_changedForFile = true;
                m_form.updateFileLabel(true);
            }
        }


        //-----------------------------------------
        //  Public methods
        //-----------------------------------------
        /// <summary>
        /// Resets the board tab GUI to its default configuration.
        /// </summary>
        public void resetBoardGUI()
        {
            // Clears the firmware text, restores the board defaults in m_config in place, and then
            // reloads the board tab; any board values not yet saved are overwritten. The status
            // group is not refreshed, and x_forceChange is left false.
            m_form.lblFWversion.Text = "FW Version :";
            m_config.m_board.setDefault();
            setBoardTabFromConfig(m_config.m_board);
        }

        /// <summary>
        /// Clear direct param check boxes that reset after set, like ExecCheck
        /// </summary>
        public void clearDirectParamResetBits()
        {
                            // Only check boxes whose direct-param variable has AutoReset behaviour
                            // are unticked. Unknown names are silently skipped here, unlike the
                            // throwing loaders.
                            UFE_ChkBox chk;

            //--- Direct param ---
            for (int i = 0; i < m_form.groupDirectParam.Controls.Count; ++i)
            {
                if(m_form.groupDirectParam.Controls[i] is UFE_ChkBox)
                {
                    // Only direct param check boxes are examined; the readout, status and USB
                    // groups keep their state.
                    chk = (UFE_ChkBox)m_form.groupDirectParam.Controls[i];

                    int varindex = m_config.m_board.m_directParam.m_varStruct.getIndex(chk.ParamName);

                        if(varindex >= 0)
                        {
                            // Unticking raises the check box handler where ChangeNotify is set,
                            // which marks the file as changed.
                            if (m_config.m_board.m_directParam.m_varStruct.m_var[varindex].Behavior == Config.Variable.BehaviorFlags.AutoResetNotSaved)
                                chk.Checked = false;
                        }
                }
            }
        }

        /// <summary>
        /// Refreshes the status check boxes from the given status block. It throws ConfigException
        /// on any name that is missing from it.
        /// </summary>
        public void getStatus(AFE_FEBconfig.Board.StatusParam x_cfg)
        {
            // Only UFE_ChkBox controls are handled, which matches buildDynamicControls, where
            // every status variable becomes a check box. Any other control in the group is
            // ignored.
            for (int i = 0; i < m_form.groupStatus.Controls.Count; ++i)
            {
                if (m_form.groupStatus.Controls[i] is UFE_ChkBox)
                {
                    UFE_ChkBox current = (UFE_ChkBox)m_form.groupStatus.Controls[i];
                    int id = x_cfg.m_varStruct.getIndex(current.ParamName);
                    if (id >= 0)
                    {
                        // Sets Checked for disabled boxes too, so read-only status bits still
                        // follow the device values.
                        current.Checked = Convert.ToBoolean(x_cfg.m_varStruct.m_var[id].Value);
                    }
                    else
                        throw new Config.ConfigException(String.Format("No variable entry found in config for initializing status param '{0}'", current.ParamName));
                }
            }
        }

        /// <summary>
        /// Only MajorVersion is shown for PID, hardware and library, while the top design shows
        /// major.minor. For example, PID 5, top 2.1, hw 3 and lib 4 give "Versions
        /// (PID/top/hw/lib): 5 / 2.1 / 3 / 4".
        /// </summary>
        public void firmwareVersion(UFE_VersionNumber x_pid, UFE_VersionNumber x_topDesignVersion, UFE_VersionNumber x_libVersion, UFE_VersionNumber x_hwVersion)
        {
            // The text lists five numbers in the order PID, top major.minor, hw, lib, while the
            // parameters arrive as pid, top, lib, hw.
            m_form.lblFWversion .Text= String.Format("Versions (PID/top/hw/lib): {0} / {1}.{2} / {3} / {4}", x_pid.MajorVersion, x_topDesignVersion.MajorVersion, x_topDesignVersion.MinorVersion, x_hwVersion.MajorVersion, x_libVersion.MajorVersion);
        }

       
    }
}
