/*
 * Shows amplitude histograms, stored as one row of ulong bin counters per channel in
 * Data[channel][bin], in up to four coloured plot slots on a chart. The constructor builds the
 * designer controls, adds the per-slot controls and chart series, sets the default ranges and
 * allocates zeroed Data and NbBinEvents. On Load the properties are copied into the controls, and
 * SelectedChannel decides between single-channel and four-slot mode. Each redraw goes through
 * checkTextBoxes, which parses the text boxes into the range properties and ChannelPlots; plot
 * then applies those values to the axes and rebuilds the series points. The autoscale and
 * default-scale buttons only rewrite the range text boxes, so their result is used on the next
 * plot.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.Windows.Forms.DataVisualization.Charting;

using System.IO; // for MemoryStream

namespace AFE_JalbeniaFrontEnd.src
{
    /// <summary>
    /// Window that plots amplitude histograms of up to NB_PLOTS channels at once; each plot slot is
    /// a series, checkbox, text box and label sharing one index.
    /// </summary>
    public class AFE_AmplHistoPlot : Form
    {
        #region constants
        /// <summary>
        /// Length of every slot array and of ChannelPlots; the colour and position tables in
        /// drawDynamicComponents hold exactly four entries, so a larger value needs more entries
        /// there.
        /// </summary>
        public const byte NB_PLOTS = 4;
        #endregion

        #region private members
        /// <summary>
        /// Backing field of SelectedChannel.
        /// </summary>
        private byte m_selectedChannel;
        /// <summary>
        /// Slot arrays below all share the slot index: series i, checkbox i, label i and text box i
        /// belong to ChannelPlots[i].
        /// </summary>
        private Series[] m_chartSeries;
        private Legend m_legend;
        private CheckBox[] m_chkCh;
        private Label[] m_lblLine;
        private TextBox[] m_txtCh;
        #endregion

        #region constructor 
        /// <summary>
        /// NbChannels is a byte and NbBins a ushort, so at most 255 channels and 65535 bins; the
        /// defaults are 96 and 4096.
        /// </summary>
        public AFE_AmplHistoPlot(byte x_nbChannels = 96, ushort x_bins = 4096)
        {
            InitializeComponent();
            // Needs the designer's chart, because the series reference its "ChartArea" and the
            // "Legend" added at the end of this method.
            drawDynamicComponents(); // this function add new elements not included in the designer, so must be called after InitializeComponent().
            // Both are get-only, so they can be set only here and stay fixed for the window's
            // lifetime.
            NbChannels = x_nbChannels;
            NbBins = x_bins;
            // ChannelPlots must exist before SelectedChannel is set below, since its setter writes
            // into the slots.
            ChannelPlots = new ChannelPlot[NB_PLOTS];

            for (byte plotIndex = 0; plotIndex < ChannelPlots.Length; plotIndex++)
            {
                ChannelPlots[plotIndex] = new ChannelPlot(plotIndex);
            }

            // Ylog starts true with Ymin 1, so the first log axis never has a minimum of zero.
            Ymin = 1;
            Ymax = 10000;
            Ylog = true;
            setDefaultXscale();
            // Zero is below NbChannels, so the window opens in single-channel mode on channel 0;
            // set SelectedChannel to NbChannels or more for the four-channel view.
            SelectedChannel = 0;
            lblErrors.Visible = false;

            // set data size;
            Data = new ulong[NbChannels][];
            // One row of NbBins counters per channel, indexed as Data[channel][bin]; plot and
            // autoscale index rows by channel number without further checks.
            for (int i = 0; i < NbChannels; i++)
                Data[i] = new ulong[NbBins];
            // One event total per channel, indexed by channel number and shown in the legend text
            // by plot.
            NbBinEvents = new ulong[NbChannels];
        }
        #endregion

        #region dynamic components
        /// <summary>
        /// Creates the four slots (label, channel text box, checkbox, chart series) plus the
        /// legend. Every checkbox starts checked and every text box starts with its slot index,
        /// matching the ChannelPlot defaults.
        /// </summary>
        private void drawDynamicComponents()
        {
            /*** parameters ***/
            Color[] linesColor = { Color.Red, Color.Blue, Color.Green, Color.Fuchsia };
            // Label positions for slots 0 to 3 in a two-by-two grid; the text box sits 35 px right
            // of its label and the checkbox 74 px right.
            Point[] line0Pos = { new Point(778, 12), new Point(778, 38), new Point(880, 12), new Point(880, 38) };

            /*** add channels UI ***/
            this.SuspendLayout();
            //
            // Chart series values
            //
            m_chartSeries = new System.Windows.Forms.DataVisualization.Charting.Series[NB_PLOTS];
            m_chkCh = new System.Windows.Forms.CheckBox[NB_PLOTS];
            m_lblLine = new System.Windows.Forms.Label[NB_PLOTS];
            m_txtCh = new System.Windows.Forms.TextBox[NB_PLOTS];

            for (byte plotIndex = 0; plotIndex < NB_PLOTS; plotIndex++)
            {
                //
                // m_lblLine
                //
                this.m_lblLine[plotIndex] = new System.Windows.Forms.Label();
                this.m_lblLine[plotIndex].AutoSize = true;
                this.m_lblLine[plotIndex].ForeColor = linesColor[plotIndex];
                this.m_lblLine[plotIndex].Location = line0Pos[plotIndex];
                this.m_lblLine[plotIndex].Name = "lblLine" + plotIndex;
                this.m_lblLine[plotIndex].Size = new System.Drawing.Size(32, 13);
                this.m_lblLine[plotIndex].TabIndex = 4;
                this.m_lblLine[plotIndex].Text = "plot" + plotIndex + ":";
                this.Controls.Add(this.m_lblLine[plotIndex]);
                //
                // m_txtCh
                //
                this.m_txtCh[plotIndex] = new System.Windows.Forms.TextBox();
                this.m_txtCh[plotIndex].Location = new System.Drawing.Point(line0Pos[plotIndex].X + 35, line0Pos[plotIndex].Y - 3);
                this.m_txtCh[plotIndex].Name = "txtCh" + plotIndex;
                this.m_txtCh[plotIndex].Size = new System.Drawing.Size(33, 20);
                this.m_txtCh[plotIndex].TabIndex = 1;
                // Slot index as initial channel, so the slots start on channels 0 to 3.
                this.m_txtCh[plotIndex].Text = plotIndex.ToString();
                this.Controls.Add(this.m_txtCh[plotIndex]);
                //
                // m_chkCh
                //
                this.m_chkCh[plotIndex] = new System.Windows.Forms.CheckBox();
                this.m_chkCh[plotIndex].AutoSize = true;
                // Starting checked matters for slot 0 in single-channel mode: Load disables its
                // checkbox without unchecking it, so checkTextBoxes still treats slot 0 as enabled
                // and parses its channel.
                this.m_chkCh[plotIndex].Checked = true;
                this.m_chkCh[plotIndex].CheckState = System.Windows.Forms.CheckState.Checked;
                this.m_chkCh[plotIndex].Location = new System.Drawing.Point(line0Pos[plotIndex].X + 74, line0Pos[plotIndex].Y - 1);
                this.m_chkCh[plotIndex].Name = "chkCh0";
                this.m_chkCh[plotIndex].Size = new System.Drawing.Size(15, 14);
                this.m_chkCh[plotIndex].TabIndex = 0;
                this.m_chkCh[plotIndex].UseVisualStyleBackColor = true;
                this.Controls.Add(this.m_chkCh[plotIndex]);

                //
                // m_chartSeries[plotIndex]
                //            
                m_chartSeries[plotIndex] = new System.Windows.Forms.DataVisualization.Charting.Series();
                m_chartSeries[plotIndex].Color = linesColor[plotIndex];
                m_chartSeries[plotIndex].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
                // Must match the designer's chartArea.Name and the m_legend name set below, or the
                // series have no area or legend to attach to.
                m_chartSeries[plotIndex].ChartArea = "ChartArea";
                m_chartSeries[plotIndex].Legend = "Legend";
                this.chart.Series.Add(m_chartSeries[plotIndex]);
            }

            //
            // m_legend
            //
            this.m_legend = new System.Windows.Forms.DataVisualization.Charting.Legend();
            this.m_legend.Name = "Legend";
            this.chart.Legends.Add(this.m_legend);

            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region load from designer
        /// <summary>
        /// Copies the current properties into the controls, so properties set between construction
        /// and Show take effect here.
        /// </summary>
        private void AFE_AmplHistoPlot_Load(object sender, EventArgs e)
        {
            // initialising Gui
            //
            chkLogY.Checked = Ylog;
            // Overwrites the designer's placeholder texts; with the defaults Xmax shows 4096, one
            // past the last bin.
            txtXmax.Text = Xmax.ToString();
            txtXmin.Text = Xmin.ToString();
            txtYmax.Text = Ymax.ToString();
            txtYmin.Text = Ymin.ToString();
            //
            if (SelectedChannel < NbChannels)
            {// plot single channel
                // Starts at 1 because slot 0 is the one that stays in use.
                for (int plotIndex = 1; plotIndex < NB_PLOTS; plotIndex++)
                {
                    m_chkCh[plotIndex].Checked = false;
                    m_chkCh[plotIndex].Enabled = false;
                    m_txtCh[plotIndex].Text = "NONE";
                    m_txtCh[plotIndex].Enabled = false;
                    m_chartSeries[plotIndex].Enabled = false;
                    // The SelectedChannel setter already cleared these; clearing them again keeps
                    // the flags in line with the disabled checkboxes.
                    ChannelPlots[plotIndex].m_enabled = false;
                }

                m_txtCh[0].Text = SelectedChannel.ToString();
                m_chartSeries[0].Enabled = true;
                // Gives the series and legend a name like "CH7".
                m_chartSeries[0].Name = "CH" + m_txtCh[0].Text;
                // Slot 0's channel is locked, and the paging buttons are off, so the
                // single-channel view cannot be moved to another channel.
                m_chkCh[0].Enabled = false;
                m_txtCh[0].Enabled = false;
                butNext.Enabled = false;
                butPrevious.Enabled = false;
            }
            else
            { // plot 4 channels
                // Four-slot mode takes each checkbox and text box from ChannelPlots, so whatever
                // the SelectedChannel setter put there appears.
                for (int plotIndex = 0; plotIndex < NB_PLOTS; plotIndex++)
                {
                    m_chkCh[plotIndex].Checked = ChannelPlots[plotIndex].m_enabled;
                    m_chkCh[plotIndex].Enabled = true;
                    m_txtCh[plotIndex].Text = ChannelPlots[plotIndex].m_channel.ToString();
                    m_txtCh[plotIndex].Enabled = true;
                    m_chartSeries[plotIndex].Name = "CH" + m_txtCh[plotIndex].Text;
                    m_chartSeries[plotIndex].Enabled = true;
                }

                butNext.Enabled = true;
                butPrevious.Enabled = true;
            }
            lblName.Text = FigureName; // figure name
            // Shows the red "Errors found !" label when the caller set Errors.
            lblErrors.Visible = Errors;
        }
        #endregion

        #region public info variables

        public byte NbChannels { get; }

        // histogram parmeters
        public ushort NbBins { get; }

        /// <summary>
        /// plot does not read these directly: checkTextBoxes overwrites Xmin, Xmax, Ymin and Ymax
        /// from the text boxes, so after Load a change here has effect only if it is also written
        /// into the text boxes. Xmax is exclusive: bins Xmin to Xmax-1 are drawn.
        /// </summary>
        public ushort Xmin { get; set; }

        public ushort Xmax { get; set; }

        /// <summary>
        /// Changed by the Log checkbox; it only takes effect at the next plot.
        /// </summary>
        public bool Ylog { get; set; }

        public ulong Ymin { get; set; }

        public ulong Ymax { get; set; }

        /// <summary>
        /// Below NbChannels shows that one channel in slot 0; any other value turns on slots 1 to 3
        /// with channels 1 to 3.
        /// </summary>
        public byte SelectedChannel
        {
            get { return m_selectedChannel; }
            set
            {
                // Stores the value before rewriting ChannelPlots, which must already exist.
                m_selectedChannel = value;

                if (value < NbChannels)
                {// show single channel
                    for (byte i = 1; i < NB_PLOTS; i++)
                    {
                        ChannelPlots[i].m_enabled = false;
                    }

                    ChannelPlots[0].m_enabled = true;
                    ChannelPlots[0].m_channel = value;
                }
                else
                { // show NB_PLOTS channels
                    // Slot 0 is not reset here, so it keeps its current channel and enabled flag,
                    // which is channel 0 from the constructor.
                    for (byte i = 1; i < NB_PLOTS; i++)
                    {
                        ChannelPlots[i].m_enabled = true;
                        ChannelPlots[i].m_channel = i;
                    }
                }
            }
        }

        /// <summary>
        /// Shown in lblName when the window loads.
        /// </summary>
        public string FigureName { get; set; }

        // Plot info
        public class ChannelPlot
        {
            /// <summary>
            /// Channel number shown by the slot, used as a row index into Data and NbBinEvents.
            /// </summary>
            public byte m_channel;
            /// <summary>
            /// Whether the slot is drawn and included in autoscaling.
            /// </summary>
            public bool m_enabled;

            public ChannelPlot(byte x_channel)
            {
                m_channel = x_channel;
                m_enabled = true;
            }
        }

        /// <summary>
        /// State shared by the setter, Load, the autoscale methods, checkTextBoxes and plot; its
        /// length is NB_PLOTS.
        /// </summary>
        public ChannelPlot[] ChannelPlots { get; set; }

        //
        // histogram data
        //
        public ulong[][] Data { get; set; }

        // number of events on each histogram
        public ulong[] NbBinEvents { get; set; }

        // state from run
        public bool Errors { get; set; }

        #endregion
        #region  public functions
        /// <summary>
        /// Full X range with exclusive Xmax, e.g. 0 to 4096 for 4096 bins.
        /// </summary>
        public void setDefaultXscale()
        {
            Xmin = 0;
            Xmax = NbBins;
        }

        /// <summary>
        /// Y range covering the highest bin of every enabled slot; the floor is 1 on a log scale,
        /// because a log axis cannot show zero, and 0 otherwise.
        /// </summary>
        public void autoscaleY()
        {
            // The cast is needed because the conditional yields an int.
            Ymin = (ulong)(Ylog ? 1 : 0);
            Ymax = Ymin;

            for (byte i = 0; i < NB_PLOTS; i++)
            {
                if (ChannelPlots[i].m_enabled)
                {
                    // Max scans the whole row, not only the bins in the current X range, so a peak
                    // outside the view still sets Ymax.
                    ulong localMax = Data[ChannelPlots[i].m_channel].Max();
                    if (Ymax < localMax)
                        Ymax = localMax;
                }
            }

            // With all-zero data Ymax would equal Ymin, so the range is widened by 1000 to stay
            // valid, e.g. log gives 1 to 1001.
            if (Ymax <= Ymin)
                Ymax = Ymin + 1000;
        }

        /// <summary>
        /// Smallest X range holding every non-zero bin of the enabled slots; Xmin and Xmax start
        /// crossed so any real bin narrows them.
        /// </summary>
        public void autoscaleX()
        {
            Xmax = 0;
            // Crossed start: any non-zero bin lowers Xmin and raises Xmax. With no slot enabled
            // the values stay crossed, e.g. Xmin 4095 and Xmax 1 for 4096 bins, which
            // checkTextBoxes then rejects.
            Xmin = (ushort)(NbBins - 1);

            for (byte i = 0; i < NB_PLOTS; i++)
            {
                if (ChannelPlots[i].m_enabled)
                {
                    // An all-zero channel keeps these defaults and so pulls the range out to the
                    // full 0 to NbBins-1.
                    int firstBin = 0;
                    int lastBin = NbBins - 1;
                    for (int j = 0; j < NbBins; j++)
                    {
                        if (Data[ChannelPlots[i].m_channel][j] != 0)
                        {
                            firstBin = j;
                            break;
                        }
                    }
                    for (int j = NbBins - 1; j >= 0; j--)
                    {
                        if (Data[ChannelPlots[i].m_channel][j] != 0)
                        {
                            lastBin = j;
                            break;
                        }
                    }

                    // Union over slots: rows with bins 10 to 200 and 50 to 3000 give Xmin 10 and
                    // Xmax 3000 before the final increment.
                    if (Xmax < lastBin)
                        Xmax = (ushort)lastBin;
                    if (Xmin > firstBin)
                        Xmin = (ushort)firstBin;
                }
            }
            // Xmax is exclusive in plot, so one is added to include the last non-zero bin, e.g.
            // bins 10 to 200 give Xmin 10 and Xmax 201.
            Xmax += 1;
        }
        #endregion

        #region private functions
        /// <summary>
        /// Parses and checks every text box and copies the values into the properties; returns
        /// false after one message box on the first bad value.
        /// </summary>
        private bool checkTextBoxes()
        {
            // Properties are assigned as each box is parsed, so a failure on a later box leaves
            // earlier properties, and earlier slots in ChannelPlots, already changed.
            string currentItem = "";
            // currentItem names the field being parsed so the catch can report which box held bad
            // text.
            try
            {
                currentItem = "Ymin";
                Ymin = Convert.ToUInt64(txtYmin.Text);
                currentItem = "Ymax";
                Ymax = Convert.ToUInt64(txtYmax.Text);
                currentItem = "Xmin";
                Xmin = Convert.ToUInt16(txtXmin.Text);
                currentItem = "Xmax";
                Xmax = Convert.ToUInt16(txtXmax.Text);

                // Keeps at least one bin in view; with 4096 bins Xmin must be 4094 or less.
                if (Xmin >= NbBins - 1)
                {
                    MessageBox.Show("Error : Xmin > ", "User Input Error");
                    return false;
                }
                // Xmax is not checked against NbBins here; plot clamps it when reading Data.
                if (Xmin >= Xmax)
                {
                    MessageBox.Show("Error : Xmin > Xmax", "User Input Error");
                    return false;
                }
                // Equal values are rejected too; Ymin 0 with log on is accepted, since plot raises
                // the log floor to 1.
                if (Ymin >= Ymax)
                {
                    MessageBox.Show("Error : Ymin > Ymax", "User Input Error");
                    return false;
                }
                for (byte i = 0; i < NB_PLOTS; i++)
                {
                    // Unchecked slots are disabled and their text, such as "NONE", is never
                    // parsed.
                    ChannelPlots[i].m_enabled = m_chkCh[i].Checked;

                    if (m_chkCh[i].Checked)
                    {
                        currentItem = "Channel " + i;
                        // Values above 255 throw OverflowException in Convert.ToByte and reach the
                        // catch; values from NbChannels to 255 are caught by the range check
                        // below.
                        ChannelPlots[i].m_channel = Convert.ToByte(m_txtCh[i].Text);
                        if (ChannelPlots[i].m_channel >= NbChannels)
                        {
                            MessageBox.Show("Error : Channel number on '" + currentItem + "' is >= " + NbChannels, "User Input Error");
                            return false;
                        }
                        // Only earlier checked slots are compared, which is enough to catch any
                        // duplicate pair among the checked slots.
                        for (byte j = 0; j < i; j++)
                        {
                            // Earlier slots already have m_enabled set in this pass, so an
                            // unchecked slot never counts as a duplicate.
                            if (ChannelPlots[j].m_enabled && ChannelPlots[j].m_channel == ChannelPlots[i].m_channel)
                            {
                                MessageBox.Show("Error : Channel number on plot" + j + " is the same than on plot" + i, "User Input Error");
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is FormatException)
                    MessageBox.Show("Error : Format of '" + currentItem + "' is not an integer", "User Input Error");
                else if (ex is OverflowException)
                    MessageBox.Show("Error : Format of '" + currentItem + "' is too large", "User Input Error");

                // Any other exception also rejects the input, without a message.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Redraws the chart from Data using the ranges in the text boxes; nothing changes when the
        /// input is rejected.
        /// </summary>
        public void plot()
        {
            // Validation runs first, so every value used below has been parsed and range-checked.
            if (checkTextBoxes())
            {
                chart.ChartAreas["ChartArea"].AxisX.Maximum = Xmax;
                chart.ChartAreas["ChartArea"].AxisX.Minimum = Xmin;
                chart.ChartAreas["ChartArea"].AxisY.Maximum = Ymax;
                // A log axis cannot start at zero, so its floor is 1 as in autoscaleY; log plots
                // show each bin as count + 1.
                chart.ChartAreas["ChartArea"].AxisY.Minimum = Ylog ? Math.Max(Ymin, 1UL) : Ymin;
                // Set after the minimum, which is already at least 1 when log is on.
                chart.ChartAreas["ChartArea"].AxisY.IsLogarithmic = Ylog;

                // Xmax may be as large as NbBins, one past the last bin, so it is clamped to keep
                // Data indices in range.
                int Xrange = Xmax > NbBins ? NbBins : Xmax;
                // Built up to e.g. "Total Bins = CH0: 1200   CH5: 80   ", listing the event total
                // of each enabled slot.
                string legendText = "Total Bins = ";
                // Every series first takes its slot's name, so a series renamed below never takes
                // a name another one still holds, e.g. when two slots swap channels.
                for (byte i = 0; i < NB_PLOTS; i++)
                    m_chartSeries[i].Name = "plot" + i;
                for (byte i = 0; i < NB_PLOTS; i++)
                {
                    // Disabled series are only hidden; their old points stay until the slot is
                    // enabled and redrawn.
                    m_chartSeries[i].Enabled = ChannelPlots[i].m_enabled;

                    if (ChannelPlots[i].m_enabled)
                    {
                        // Named from the text box, which checkTextBoxes has just confirmed as a
                        // valid channel.
                        m_chartSeries[i].Name = "CH" + m_txtCh[i].Text;
                        legendText += m_chartSeries[i].Name + ": " + NbBinEvents[ChannelPlots[i].m_channel] + "   ";

                        // Cleared and refilled, so only bins from Xmin to Xrange-1 remain, e.g.
                        // Xmin 10 and Xmax 201 give 191 points.
                        m_chartSeries[i].Points.Clear();
                        for (int j = Xmin; j < Xrange; j++)
                        {
                            // On a log axis each count is raised by one, so empty bins land on the
                            // floor of 1 instead of vanishing; a count of 99 is drawn at 100.
                            if (Ylog)
                                m_chartSeries[i].Points.AddXY(j, Data[ChannelPlots[i].m_channel][j] + 1);
                            else
                                m_chartSeries[i].Points.AddXY(j, Data[ChannelPlots[i].m_channel][j]);
                        }
                    }
                    // Rewritten on every pass; after the last pass it holds every enabled slot.
                    lblNbBins.Text = legendText;

                }
            }
        }
        #endregion

        #region private GUI events

        /// <summary>
        /// Only the text boxes change; the chart uses the new range on the next plot.
        /// </summary>
        private void butDefaultX_Click(object sender, EventArgs e)
        {
            setDefaultXscale();
            txtXmin.Text = Xmin.ToString();
            txtXmax.Text = Xmax.ToString();
        }

        /// <summary>
        /// Both autoscale buttons, like default scale, only fill the text boxes; plot must be
        /// pressed to apply them.
        /// </summary>
        private void butAutoscaleY_Click(object sender, EventArgs e)
        {
            // The autoscale buttons read the checkboxes themselves, because checkTextBoxes has not
            // run yet.
            for (byte i = 0; i < NB_PLOTS; i++)
            {
                ChannelPlots[i].m_enabled = m_chkCh[i].Checked;
            }

            autoscaleY();
            txtYmin.Text = Ymin.ToString();
            txtYmax.Text = Ymax.ToString();
        }

        private void butPlot_Click(object sender, EventArgs e)
        {
            plot();
        }

        /// <summary>
        /// Only stores the flag; nothing is redrawn here.
        /// </summary>
        private void chkLogY_CheckedChanged(object sender, EventArgs e)
        {
            Ylog = chkLogY.Checked;
        }

        private void butAutoscaleX_Click(object sender, EventArgs e)
        {
            for (byte i = 0; i < NB_PLOTS; i++)
            {
                ChannelPlots[i].m_enabled = m_chkCh[i].Checked;
            }
            autoscaleX();
            txtXmin.Text = Xmin.ToString();
            txtXmax.Text = Xmax.ToString();
        }

        /// <summary>
        /// Renders the chart as a BMP into memory, loads it as a Bitmap and hands it to the
        /// clipboard, all inside the using block while the stream is still open.
        /// </summary>
        private void butCopy_Click(object sender, EventArgs e)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Saved to memory as a bitmap first because the clipboard is given an image
                // object, not the chart control.
                chart.SaveImage(ms, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Bmp);
                Bitmap bm = new Bitmap(ms);
                Clipboard.SetImage(bm);
            }
        }

        /// <summary>
        /// Moves every checked slot up by NB_PLOTS channels, e.g. 0-3 to 4-7, only when all of them
        /// stay below NbChannels; unchecked slots are skipped, as in checkTextBoxes.
        /// </summary>
        private void butNext_Click(object sender, EventArgs e)
        {
            // Validating first means every checked text box holds a valid channel number, so the
            // Convert.ToByte calls below succeed.
            if (checkTextBoxes())
            {
                byte i;
                // The loop stops at the first blocking slot, so i reaches NB_PLOTS only when no
                // checked slot blocks. With 96 channels the bound is 92: slots on 88 to 91 move to
                // 92 to 95, but a slot on 92 stops the move. With fewer than NB_PLOTS channels the
                // bound is negative and any checked slot blocks.
                for (i = 0; i < NB_PLOTS; i++)
                {
                    // Any checked slot at NbChannels - NB_PLOTS or above would go out of range, so
                    // the move is skipped.
                    if (m_chkCh[i].Checked && Convert.ToByte(m_txtCh[i].Text) >= NbChannels - NB_PLOTS)
                        break;
                }
                if (i == NB_PLOTS)
                {
                    // Only the text boxes are rewritten; plot runs checkTextBoxes again, which
                    // copies the new channels into ChannelPlots.
                    for (i = 0; i < NB_PLOTS; i++)
                        if (m_chkCh[i].Checked) m_txtCh[i].Text = (Convert.ToByte(m_txtCh[i].Text) + NB_PLOTS).ToString();
                    plot();
                }
            }
        }

        /// <summary>
        /// Moves every checked slot down by NB_PLOTS channels, only when none would go below zero.
        /// </summary>
        private void butPrevious_Click(object sender, EventArgs e)
        {
            if (checkTextBoxes())
            {
                byte i;
                for (i = 0; i < NB_PLOTS; i++)
                {
                    // Any checked slot on channel 0 to 3 blocks the move; slots on 4 to 7 move to
                    // 0 to 3.
                    if (m_chkCh[i].Checked && Convert.ToByte(m_txtCh[i].Text) < NB_PLOTS)
                        break;
                }
                if (i == NB_PLOTS)
                {
                    for (i = 0; i < NB_PLOTS; i++)
                        if (m_chkCh[i].Checked) m_txtCh[i].Text = (Convert.ToByte(m_txtCh[i].Text) - NB_PLOTS).ToString();
                    plot();
                }
            }
        }


        #endregion

        #region designer
        /// <summary>
        /// Stays null in the code here, so Dispose skips it and only disposes the form itself.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.CheckBox chkLogY;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtXmax;
        private System.Windows.Forms.TextBox txtXmin;
        private System.Windows.Forms.Button butDefaultX;
        private System.Windows.Forms.TextBox txtYmax;
        private System.Windows.Forms.TextBox txtYmin;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button butAutoscaleY;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart;
        private System.Windows.Forms.Button butPlot;
        private System.Windows.Forms.Button butAutoscaleX;
        private System.Windows.Forms.Button butCopy;
        private System.Windows.Forms.Label lblNbBins;
        private System.Windows.Forms.Label lblErrors;
        private System.Windows.Forms.Button butNext;
        private System.Windows.Forms.Button butPrevious;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed controls: range text boxes, log checkbox, buttons, labels and the chart
        /// with its single area named "ChartArea". It also wires every click handler and the Load
        /// handler, so AFE_AmplHistoPlot_Load runs when the form is first shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            this.chkLogY = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtXmax = new System.Windows.Forms.TextBox();
            this.txtXmin = new System.Windows.Forms.TextBox();
            this.butDefaultX = new System.Windows.Forms.Button();
            this.txtYmax = new System.Windows.Forms.TextBox();
            this.txtYmin = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.butAutoscaleY = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.chart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.butPlot = new System.Windows.Forms.Button();
            this.butAutoscaleX = new System.Windows.Forms.Button();
            this.butCopy = new System.Windows.Forms.Button();
            this.lblNbBins = new System.Windows.Forms.Label();
            this.lblErrors = new System.Windows.Forms.Label();
            this.butNext = new System.Windows.Forms.Button();
            this.butPrevious = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            //
            // chkLogY
            //
            this.chkLogY.AutoSize = true;
            this.chkLogY.Checked = true;
            this.chkLogY.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLogY.Location = new System.Drawing.Point(549, 13);
            this.chkLogY.Name = "chkLogY";
            this.chkLogY.Size = new System.Drawing.Size(44, 17);
            this.chkLogY.TabIndex = 0;
            this.chkLogY.Text = "Log";
            this.chkLogY.UseVisualStyleBackColor = true;
            this.chkLogY.CheckedChanged += new System.EventHandler(this.chkLogY_CheckedChanged);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Xmin:";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(94, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Xmax:";
            //
            // txtXmax
            //
            this.txtXmax.Location = new System.Drawing.Point(130, 10);
            this.txtXmax.Name = "txtXmax";
            this.txtXmax.Size = new System.Drawing.Size(43, 20);
            this.txtXmax.TabIndex = 1;
            this.txtXmax.Text = "4095";
            //
            // txtXmin
            //
            this.txtXmin.Location = new System.Drawing.Point(48, 10);
            this.txtXmin.Name = "txtXmin";
            this.txtXmin.Size = new System.Drawing.Size(43, 20);
            this.txtXmin.TabIndex = 1;
            this.txtXmin.Text = "0";
            //
            // butDefaultX
            //
            this.butDefaultX.Location = new System.Drawing.Point(177, 8);
            this.butDefaultX.Name = "butDefaultX";
            this.butDefaultX.Size = new System.Drawing.Size(80, 23);
            this.butDefaultX.TabIndex = 3;
            this.butDefaultX.Text = "Default scale";
            this.butDefaultX.UseVisualStyleBackColor = true;
            this.butDefaultX.Click += new System.EventHandler(this.butDefaultX_Click);
            //
            // txtYmax
            //
            this.txtYmax.Location = new System.Drawing.Point(479, 10);
            this.txtYmax.Name = "txtYmax";
            this.txtYmax.Size = new System.Drawing.Size(65, 20);
            this.txtYmax.TabIndex = 1;
            this.txtYmax.Text = "4095";
            //
            // txtYmin
            //
            this.txtYmin.Location = new System.Drawing.Point(381, 10);
            this.txtYmin.Name = "txtYmin";
            this.txtYmin.Size = new System.Drawing.Size(60, 20);
            this.txtYmin.TabIndex = 1;
            this.txtYmin.Text = "0";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(348, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Ymin:";
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(444, 13);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(36, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Ymax:";
            //
            // butAutoscaleY
            //
            this.butAutoscaleY.Location = new System.Drawing.Point(590, 8);
            this.butAutoscaleY.Name = "butAutoscaleY";
            this.butAutoscaleY.Size = new System.Drawing.Size(65, 23);
            this.butAutoscaleY.TabIndex = 3;
            this.butAutoscaleY.Text = "Autoscale";
            this.butAutoscaleY.UseVisualStyleBackColor = true;
            this.butAutoscaleY.Click += new System.EventHandler(this.butAutoscaleY_Click);
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(715, 13);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(57, 13);
            this.label9.TabIndex = 2;
            this.label9.Text = "Channels :";
            //
            // lblName
            //
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblName.Location = new System.Drawing.Point(16, 40);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(733, 13);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "Name";
            //
            // chart
            //
            chartArea.Name = "ChartArea";
            this.chart.ChartAreas.Add(chartArea);
            this.chart.Location = new System.Drawing.Point(19, 72);
            this.chart.Name = "chart";
            this.chart.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Grayscale;
            this.chart.Size = new System.Drawing.Size(1060, 514);
            this.chart.TabIndex = 5;
            this.chart.Text = "chart1";
            //
            // butPlot
            //
            this.butPlot.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butPlot.Location = new System.Drawing.Point(1025, 7);
            this.butPlot.Name = "butPlot";
            this.butPlot.Size = new System.Drawing.Size(59, 34);
            this.butPlot.TabIndex = 6;
            this.butPlot.Text = "PLOT";
            this.butPlot.UseVisualStyleBackColor = true;
            this.butPlot.Click += new System.EventHandler(this.butPlot_Click);
            //
            // butAutoscaleX
            //
            this.butAutoscaleX.Location = new System.Drawing.Point(259, 8);
            this.butAutoscaleX.Name = "butAutoscaleX";
            this.butAutoscaleX.Size = new System.Drawing.Size(65, 23);
            this.butAutoscaleX.TabIndex = 7;
            this.butAutoscaleX.Text = "Autoscale";
            this.butAutoscaleX.UseVisualStyleBackColor = true;
            this.butAutoscaleX.Click += new System.EventHandler(this.butAutoscaleX_Click);
            //
            // butCopy
            //
            this.butCopy.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butCopy.Location = new System.Drawing.Point(670, 8);
            this.butCopy.Name = "butCopy";
            this.butCopy.Size = new System.Drawing.Size(39, 23);
            this.butCopy.TabIndex = 3;
            this.butCopy.Text = "Copy";
            this.butCopy.UseVisualStyleBackColor = true;
            this.butCopy.Click += new System.EventHandler(this.butCopy_Click);
            //
            // lblNbBins
            //
            this.lblNbBins.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNbBins.Location = new System.Drawing.Point(16, 56);
            this.lblNbBins.Name = "lblNbBins";
            this.lblNbBins.Size = new System.Drawing.Size(733, 13);
            this.lblNbBins.TabIndex = 8;
            this.lblNbBins.Text = "Name";
            //
            // lblErrors
            //
            this.lblErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrors.ForeColor = System.Drawing.Color.Red;
            this.lblErrors.Location = new System.Drawing.Point(1000, 50);
            this.lblErrors.Name = "lblErrors";
            this.lblErrors.Size = new System.Drawing.Size(90, 14);
            this.lblErrors.TabIndex = 9;
            this.lblErrors.Text = "Errors found !";
            //
            // butNext
            //
            this.butNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butNext.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butNext.Location = new System.Drawing.Point(980, 7);
            this.butNext.Name = "butNext";
            this.butNext.Size = new System.Drawing.Size(39, 16);
            this.butNext.TabIndex = 10;
            this.butNext.Text = ">>";
            this.butNext.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.butNext.UseVisualStyleBackColor = true;
            this.butNext.Click += new System.EventHandler(this.butNext_Click);
            //
            // butPrevious
            //
            this.butPrevious.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butPrevious.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butPrevious.Location = new System.Drawing.Point(980, 24);
            this.butPrevious.Name = "butPrevious";
            this.butPrevious.Size = new System.Drawing.Size(39, 16);
            this.butPrevious.TabIndex = 10;
            this.butPrevious.Text = "<<";
            this.butPrevious.UseVisualStyleBackColor = true;
            this.butPrevious.Click += new System.EventHandler(this.butPrevious_Click);
            //
            // AFE_AmplHistoPlot
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1091, 598);
            this.Controls.Add(this.butPrevious);
            this.Controls.Add(this.butNext);
            this.Controls.Add(this.lblErrors);
            this.Controls.Add(this.lblNbBins);
            this.Controls.Add(this.butAutoscaleX);
            this.Controls.Add(this.butPlot);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.butCopy);
            this.Controls.Add(this.butAutoscaleY);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.butDefaultX);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtYmin);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtYmax);
            this.Controls.Add(this.txtXmin);
            this.Controls.Add(this.txtXmax);
            this.Controls.Add(this.chkLogY);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "AFE_AmplHistoPlot";
            this.Text = "Histogram Plots";
            this.Load += new System.EventHandler(this.AFE_AmplHistoPlot_Load);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
