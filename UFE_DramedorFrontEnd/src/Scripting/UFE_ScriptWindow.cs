/*
 * Shows a dialog that runs a script on a BackgroundWorker as soon as the dialog is shown, and
 * displays the script's console output. The constructor sends Console.Out to a
 * UFE_ScriptWindowWriter built on this window. AppendText only queues text and forwards it to
 * ScriptSync's log, and a UI timer drains the queue into the text box and refreshes a status line
 * with a spinner. Closing is refused while the worker is busy, and a closed window restores the
 * previous console writer. The Continue, Abort and Re-run buttons drive ScriptSync and the worker.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace UFE_DramedorFrontEnd.Scripting
{
    internal class UFE_ScriptWindow : Form
    {
        #region CONSTRUCTORS

        public UFE_ScriptWindow(string x_fileName, UFE_MainFormBase x_mainForm)
        {
            if (string.IsNullOrWhiteSpace(x_fileName)) throw new ArgumentException("x_fileName");
            if (x_mainForm == null) throw new ArgumentException("x_mainForm");

            InitializeComponent();

            ScriptFileName = x_fileName;
            MainForm = x_mainForm;

            // ScriptSync wraps the same worker whose DoWork hands it to RunScript.
            ScriptSync = new UFE_ScriptSynchronization(backgroundWorker);

            m_startTime = DateTime.Now;

            labelStatus.Text = string.Empty;
            labelFileName.Text = "Script: " + Path.GetFileName(ScriptFileName);

            m_originalConsoleOut = Console.Out;
            // Console.SetOut is process-wide, so all Console output goes to this window until
            // FormClosed restores the saved writer.
            Console.SetOut(new UFE_ScriptWindowWriter(this));

            m_stringsToDisplay = new ConcurrentQueue<string>();
            m_strBuilder = new StringBuilder();

            FormClosed += ScriptWindow_FormClosed;
            Shown += ScriptWindow_Shown;
        }

        #endregion CONSTRUCTORS

        #region METHODS

        /// <summary>
        /// Each call queues its text for the UI timer and also adds it to ScriptSync's log; a
        /// single char becomes its own queue entry, which the timer merges later.
        /// </summary>
        public void AppendText(char x_char)
        {
            string charStr = x_char.ToString();

            m_stringsToDisplay.Enqueue(charStr);
            ScriptSync?.AppendLogString(charStr);
        }

        public void AppendText(string x_str)
        {
            m_stringsToDisplay.Enqueue(x_str);
            ScriptSync?.AppendLogString(x_str);
        }

        /// <summary>
        /// Throws if a run is still in progress. Otherwise it hides Close, Continue and Re-run,
        /// enables Abort, clears earlier output and passes this window as the worker argument.
        /// </summary>
        private void RunScriptInBackground()
        {
            if (backgroundWorker.IsBusy) throw new InvalidOperationException("A script is already being ran");

            buttonClose.Visible = false;
            buttonContinue.Visible = false;
            buttonAbort.Enabled = true;
            buttonReRun.Visible = false;

            textBox.Clear();

            backgroundWorker.RunWorkerAsync(this);
        }

        #endregion METHODS

        #region EVENT_HANDLERS

        private void ScriptWindow_Shown(object sender, EventArgs e)
        {
            RunScriptInBackground();
            // No Interval is set for the timer, so it ticks at the WinForms default of 100 ms.
            refreshTimer.Start();
        }

        private void ScriptWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Blocks closing while a script runs; with ControlBox off, the Close button appears
            // only after the run completes.
            if (backgroundWorker?.IsBusy ?? false) e.Cancel = true;
        }

        private void ScriptWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.SetOut(m_originalConsoleOut);
            refreshTimer?.Stop();
        }

        private void buttonAbort_Click(object sender, EventArgs e)
        {
            // Only sets the worker's cancellation request; the run ends when the code that DoWork
            // runs observes it.
            backgroundWorker.CancelAsync();
            buttonAbort.Enabled = false;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonContinue_Click(object sender, EventArgs e)
        {
            ScriptSync.ResumeExecution();
            buttonContinue.Visible = false;
        }

        private void buttonReRun_Click(object sender, EventArgs e)
        {
            RunScriptInBackground();
        }

        /// <summary>
        /// Drains every queued string into one StringBuilder, so the text box is updated once per
        /// tick.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            string str;
            while (m_stringsToDisplay.TryDequeue(out str)) m_strBuilder.Append(str);

            if (m_strBuilder.Length > 0)
            {
                textBox.AppendText(m_strBuilder.ToString());
                m_strBuilder.Clear();
            }

            if (ScriptSync == null) labelStatus.Text = "?";
            else
            {
                string[] cycle = { "|", "/", "-", "\\", "|", "/", "-", "\\" };
                TimeSpan diff = DateTime.Now - m_startTime;
                // The spinner frame changes every 500 ms, and the eight frames repeat every 4 s:
                // 1750 ms gives 1750 / 500 = 3.5, index 3, a backslash.
                string state = cycle[(int)((diff.TotalMilliseconds / 500.0) % cycle.Length)];

                string statusStr;
                switch (ScriptSync.Status)
                {
                    case UFE_ScriptSynchronization.ScriptStatus.Compiling: statusStr = "Compiling " + state; break;
                    case UFE_ScriptSynchronization.ScriptStatus.Running: statusStr = "Running " + state; break;
                    case UFE_ScriptSynchronization.ScriptStatus.Sleeping: statusStr = string.Format("Sleeping for {0} ms", ScriptSync.SleepTimer); break;
                    case UFE_ScriptSynchronization.ScriptStatus.SleepUntil: statusStr = "Waiting on event"; break;
                    case UFE_ScriptSynchronization.ScriptStatus.Paused: statusStr = "Paused " + state; break;
                    case UFE_ScriptSynchronization.ScriptStatus.Aborted: statusStr = "Aborted!"; break;

                    default: statusStr = string.Empty; break;
                }

                if (MainForm.IsTransferingData) statusStr += " (DAQ transfer)";

                labelStatus.Text = statusStr;
            }

            // Continue appears while the script is suspended; its click or the end of the run
            // hides it again.
            if (ScriptSync?.SuspendFlag ?? false) buttonContinue.Visible = true;
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            UFE_ScriptSynchronization.RunScript(this, sender as BackgroundWorker);
        }

        /// <summary>
        /// Restores the buttons whether the run finished, failed or was cancelled, so Re-run is
        /// always offered afterwards.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            buttonClose.Visible = true;
            buttonContinue.Visible = false;
            buttonAbort.Enabled = false;
            buttonReRun.Visible = true;
        }

        #endregion EVENT_HANDLERS

        #region PROPERTIES

        public string ScriptFileName
        {
            get;
        }

        public UFE_MainFormBase MainForm
        {
            get;
        }

        public UFE_ScriptSynchronization ScriptSync
        {
            get;
        }

        #endregion PROPERTIES

        #region PRIVATE_MEMBERS

        private TextWriter m_originalConsoleOut;

        private ConcurrentQueue<string> m_stringsToDisplay;
        private StringBuilder m_strBuilder;

        private DateTime m_startTime;

        #endregion PRIVATE_MEMBERS

        #region DESIGNER

        private TextBox textBox;
        private BackgroundWorker backgroundWorker;
        private Timer refreshTimer;
        private Button buttonAbort;
        private Label labelStatus;
        private Button buttonClose;
        private Label labelFileName;
        private Button buttonContinue;
        private Button buttonReRun;
        private IContainer components = null;

        /// <summary>
        /// components owns refreshTimer, so disposing the form also disposes the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Close and Continue sit at the same position and both start hidden; the dialog has no
        /// control box or taskbar entry and opens centred on its parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.textBox = new TextBox();
            this.backgroundWorker = new BackgroundWorker();
            this.refreshTimer = new Timer(this.components);
            this.buttonAbort = new Button();
            this.labelStatus = new Label();
            this.buttonClose = new Button();
            this.labelFileName = new Label();
            this.buttonContinue = new Button();
            this.buttonReRun = new Button();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox.Location = new Point(10, 27);
            this.textBox.Margin = new Padding(2);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.ScrollBars = ScrollBars.Both;
            this.textBox.Size = new Size(419, 187);
            this.textBox.TabIndex = 0;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Tick += new EventHandler(this.refreshTimer_Tick);
            // 
            // buttonAbort
            // 
            this.buttonAbort.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonAbort.Location = new Point(10, 219);
            this.buttonAbort.Margin = new Padding(2);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new Size(108, 19);
            this.buttonAbort.TabIndex = 1;
            this.buttonAbort.Text = "Request Abort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new EventHandler(this.buttonAbort_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.labelStatus.BackColor = Color.Transparent;
            this.labelStatus.Location = new Point(243, 225);
            this.labelStatus.Margin = new Padding(2, 0, 2, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(188, 19);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Status";
            this.labelStatus.TextAlign = ContentAlignment.TopRight;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonClose.Location = new Point(123, 219);
            this.buttonClose.Margin = new Padding(2);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(56, 19);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Visible = false;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // labelFileName
            // 
            this.labelFileName.AutoSize = true;
            this.labelFileName.Location = new Point(10, 11);
            this.labelFileName.Margin = new Padding(2, 0, 2, 0);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new Size(51, 13);
            this.labelFileName.TabIndex = 4;
            this.labelFileName.Text = "FileName";
            // 
            // buttonContinue
            // 
            this.buttonContinue.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonContinue.Location = new Point(123, 219);
            this.buttonContinue.Margin = new Padding(2);
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Size = new Size(56, 19);
            this.buttonContinue.TabIndex = 5;
            this.buttonContinue.Text = "Continue";
            this.buttonContinue.UseVisualStyleBackColor = true;
            this.buttonContinue.Visible = false;
            this.buttonContinue.Click += new EventHandler(this.buttonContinue_Click);
            // 
            // buttonReRun
            // 
            this.buttonReRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonReRun.Location = new Point(183, 219);
            this.buttonReRun.Margin = new Padding(2);
            this.buttonReRun.Name = "buttonReRun";
            this.buttonReRun.Size = new Size(56, 19);
            this.buttonReRun.TabIndex = 6;
            this.buttonReRun.Text = "Re-run";
            this.buttonReRun.UseVisualStyleBackColor = true;
            this.buttonReRun.Visible = false;
            this.buttonReRun.Click += new EventHandler(this.buttonReRun_Click);
            // 
            // UFE_ScriptWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(436, 246);
            this.ControlBox = false;
            this.Controls.Add(this.buttonReRun);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.buttonContinue);
            this.Margin = new Padding(2);
            this.MinimumSize = new Size(364, 170);
            this.Name = "UFE_ScriptWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ScriptWindow";
            this.FormClosing += new FormClosingEventHandler(this.ScriptWindow_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion DESIGNER
    }
}
