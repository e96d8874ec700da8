namespace AFE_JalbeniaFrontEnd.src
{
    partial class AFE_DebugSerialForm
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
            this.grpDebugSerialCom = new System.Windows.Forms.GroupBox();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.lblDebugSerialNbCharTX = new System.Windows.Forms.Label();
            this.lblDebugSerialTimeoutErrors = new System.Windows.Forms.Label();
            this.txtDebugSerialRXLevel = new System.Windows.Forms.TextBox();
            this.txtDebugSerialRXTimeout = new System.Windows.Forms.TextBox();
            this.chkDebugSerialAutoTX = new System.Windows.Forms.CheckBox();
            this.chkDebugSerialAutoRX = new System.Windows.Forms.CheckBox();
            this.butDebugSerialReceive = new System.Windows.Forms.Button();
            this.butDebugSerialClearRX = new System.Windows.Forms.Button();
            this.butDebugSerialClearTX = new System.Windows.Forms.Button();
            this.butDebugSerialSend = new System.Windows.Forms.Button();
            this.txtDebugSerialTX = new System.Windows.Forms.TextBox();
            this.txtDebugSerialRX = new System.Windows.Forms.TextBox();
            this.timerDebugSerialTimeout = new System.Windows.Forms.Timer(this.components);
            this.grpDebugSerialCom.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDebugSerialCom
            // 
            this.grpDebugSerialCom.Controls.Add(this.label26);
            this.grpDebugSerialCom.Controls.Add(this.label27);
            this.grpDebugSerialCom.Controls.Add(this.lblDebugSerialNbCharTX);
            this.grpDebugSerialCom.Controls.Add(this.lblDebugSerialTimeoutErrors);
            this.grpDebugSerialCom.Controls.Add(this.txtDebugSerialRXLevel);
            this.grpDebugSerialCom.Controls.Add(this.txtDebugSerialRXTimeout);
            this.grpDebugSerialCom.Controls.Add(this.chkDebugSerialAutoTX);
            this.grpDebugSerialCom.Controls.Add(this.chkDebugSerialAutoRX);
            this.grpDebugSerialCom.Controls.Add(this.butDebugSerialReceive);
            this.grpDebugSerialCom.Controls.Add(this.butDebugSerialClearRX);
            this.grpDebugSerialCom.Controls.Add(this.butDebugSerialClearTX);
            this.grpDebugSerialCom.Controls.Add(this.butDebugSerialSend);
            this.grpDebugSerialCom.Controls.Add(this.txtDebugSerialTX);
            this.grpDebugSerialCom.Controls.Add(this.txtDebugSerialRX);
            this.grpDebugSerialCom.Location = new System.Drawing.Point(17, 25);
            this.grpDebugSerialCom.Name = "grpDebugSerialCom";
            this.grpDebugSerialCom.Size = new System.Drawing.Size(594, 250);
            this.grpDebugSerialCom.TabIndex = 6;
            this.grpDebugSerialCom.TabStop = false;
            this.grpDebugSerialCom.Text = "Serial Com";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(420, 190);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(67, 13);
            this.label26.TabIndex = 4;
            this.label26.Text = "Timeout(ms):";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(420, 216);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(85, 13);
            this.label27.TabIndex = 4;
            this.label27.Text = "RX level (Bytes):";
            // 
            // lblDebugSerialNbCharTX
            // 
            this.lblDebugSerialNbCharTX.AutoSize = true;
            this.lblDebugSerialNbCharTX.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblDebugSerialNbCharTX.Location = new System.Drawing.Point(8, 190);
            this.lblDebugSerialNbCharTX.Name = "lblDebugSerialNbCharTX";
            this.lblDebugSerialNbCharTX.Size = new System.Drawing.Size(64, 13);
            this.lblDebugSerialNbCharTX.TabIndex = 4;
            this.lblDebugSerialNbCharTX.Text = "Nb Char: 64";
            // 
            // lblDebugSerialTimeoutErrors
            // 
            this.lblDebugSerialTimeoutErrors.AutoSize = true;
            this.lblDebugSerialTimeoutErrors.ForeColor = System.Drawing.Color.Red;
            this.lblDebugSerialTimeoutErrors.Location = new System.Drawing.Point(298, 190);
            this.lblDebugSerialTimeoutErrors.Name = "lblDebugSerialTimeoutErrors";
            this.lblDebugSerialTimeoutErrors.Size = new System.Drawing.Size(87, 13);
            this.lblDebugSerialTimeoutErrors.TabIndex = 4;
            this.lblDebugSerialTimeoutErrors.Text = "Timeout Errors: 0";
            // 
            // txtDebugSerialRXLevel
            // 
            this.txtDebugSerialRXLevel.Location = new System.Drawing.Point(508, 213);
            this.txtDebugSerialRXLevel.Name = "txtDebugSerialRXLevel";
            this.txtDebugSerialRXLevel.Size = new System.Drawing.Size(55, 20);
            this.txtDebugSerialRXLevel.TabIndex = 3;
            this.txtDebugSerialRXLevel.Text = "1";
            // 
            // txtDebugSerialRXTimeout
            // 
            this.txtDebugSerialRXTimeout.Location = new System.Drawing.Point(508, 187);
            this.txtDebugSerialRXTimeout.Name = "txtDebugSerialRXTimeout";
            this.txtDebugSerialRXTimeout.Size = new System.Drawing.Size(55, 20);
            this.txtDebugSerialRXTimeout.TabIndex = 3;
            this.txtDebugSerialRXTimeout.Text = "5000";
            // 
            // chkDebugSerialAutoTX
            // 
            this.chkDebugSerialAutoTX.AutoSize = true;
            this.chkDebugSerialAutoTX.Location = new System.Drawing.Point(72, 162);
            this.chkDebugSerialAutoTX.Name = "chkDebugSerialAutoTX";
            this.chkDebugSerialAutoTX.Size = new System.Drawing.Size(90, 17);
            this.chkDebugSerialAutoTX.TabIndex = 2;
            this.chkDebugSerialAutoTX.Text = "Automatic TX";
            this.chkDebugSerialAutoTX.UseVisualStyleBackColor = true;
            this.chkDebugSerialAutoTX.CheckedChanged += new System.EventHandler(this.chkDebugSerialAuto_CheckedChanged);
            // 
            // chkDebugSerialAutoRX
            // 
            this.chkDebugSerialAutoRX.AutoSize = true;
            this.chkDebugSerialAutoRX.Location = new System.Drawing.Point(362, 162);
            this.chkDebugSerialAutoRX.Name = "chkDebugSerialAutoRX";
            this.chkDebugSerialAutoRX.Size = new System.Drawing.Size(91, 17);
            this.chkDebugSerialAutoRX.TabIndex = 2;
            this.chkDebugSerialAutoRX.Text = "Automatic RX";
            this.chkDebugSerialAutoRX.UseVisualStyleBackColor = true;
            this.chkDebugSerialAutoRX.CheckedChanged += new System.EventHandler(this.chkDebugSerialAuto_CheckedChanged);
            // 
            // butDebugSerialReceive
            // 
            this.butDebugSerialReceive.Location = new System.Drawing.Point(301, 158);
            this.butDebugSerialReceive.Name = "butDebugSerialReceive";
            this.butDebugSerialReceive.Size = new System.Drawing.Size(55, 23);
            this.butDebugSerialReceive.TabIndex = 1;
            this.butDebugSerialReceive.Text = "Receive";
            this.butDebugSerialReceive.UseVisualStyleBackColor = true;
            this.butDebugSerialReceive.Click += new System.EventHandler(this.butDebugSerialReceive_Click);
            // 
            // butDebugSerialClearRX
            // 
            this.butDebugSerialClearRX.Location = new System.Drawing.Point(508, 158);
            this.butDebugSerialClearRX.Name = "butDebugSerialClearRX";
            this.butDebugSerialClearRX.Size = new System.Drawing.Size(55, 23);
            this.butDebugSerialClearRX.TabIndex = 1;
            this.butDebugSerialClearRX.Text = "Clear";
            this.butDebugSerialClearRX.UseVisualStyleBackColor = true;
            this.butDebugSerialClearRX.Click += new System.EventHandler(this.butDebugSerialClear_Click);
            // 
            // butDebugSerialClearTX
            // 
            this.butDebugSerialClearTX.Location = new System.Drawing.Point(216, 158);
            this.butDebugSerialClearTX.Name = "butDebugSerialClearTX";
            this.butDebugSerialClearTX.Size = new System.Drawing.Size(55, 23);
            this.butDebugSerialClearTX.TabIndex = 1;
            this.butDebugSerialClearTX.Text = "Clear";
            this.butDebugSerialClearTX.UseVisualStyleBackColor = true;
            this.butDebugSerialClearTX.Click += new System.EventHandler(this.butDebugSerialClear_Click);
            // 
            // butDebugSerialSend
            // 
            this.butDebugSerialSend.Location = new System.Drawing.Point(11, 158);
            this.butDebugSerialSend.Name = "butDebugSerialSend";
            this.butDebugSerialSend.Size = new System.Drawing.Size(55, 23);
            this.butDebugSerialSend.TabIndex = 1;
            this.butDebugSerialSend.Text = "Send";
            this.butDebugSerialSend.UseVisualStyleBackColor = true;
            this.butDebugSerialSend.Click += new System.EventHandler(this.butDebugSerialSend_Click);
            // 
            // txtDebugSerialTX
            // 
            this.txtDebugSerialTX.Location = new System.Drawing.Point(11, 21);
            this.txtDebugSerialTX.Multiline = true;
            this.txtDebugSerialTX.Name = "txtDebugSerialTX";
            this.txtDebugSerialTX.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDebugSerialTX.Size = new System.Drawing.Size(284, 131);
            this.txtDebugSerialTX.TabIndex = 0;
            this.txtDebugSerialTX.Text = "0123456789012345678901234567890123456789012345678901234567890123";
            this.txtDebugSerialTX.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDebugSerialTX_KeyPress);
            this.txtDebugSerialTX.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtDebugSerialTX_KeyUp);
            // 
            // txtDebugSerialRX
            // 
            this.txtDebugSerialRX.Location = new System.Drawing.Point(301, 21);
            this.txtDebugSerialRX.Multiline = true;
            this.txtDebugSerialRX.Name = "txtDebugSerialRX";
            this.txtDebugSerialRX.ReadOnly = true;
            this.txtDebugSerialRX.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDebugSerialRX.Size = new System.Drawing.Size(284, 131);
            this.txtDebugSerialRX.TabIndex = 0;
            // 
            // timerDebugSerialTimeout
            // 
            this.timerDebugSerialTimeout.Interval = 500;
            this.timerDebugSerialTimeout.Tick += new System.EventHandler(this.timerDebugSerialTimeout_Tick);
            // 
            // AFE_DebugSerialForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(628, 300);
            this.Controls.Add(this.grpDebugSerialCom);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AFE_DebugSerialForm";
            this.Text = "AFE_DebugSerial";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AFE_DebugSerialForm_FormClosed);
            this.grpDebugSerialCom.ResumeLayout(false);
            this.grpDebugSerialCom.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox grpDebugSerialCom;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label lblDebugSerialNbCharTX;
        private System.Windows.Forms.Label lblDebugSerialTimeoutErrors;
        private System.Windows.Forms.TextBox txtDebugSerialRXLevel;
        private System.Windows.Forms.TextBox txtDebugSerialRXTimeout;
        private System.Windows.Forms.CheckBox chkDebugSerialAutoTX;
        private System.Windows.Forms.CheckBox chkDebugSerialAutoRX;
        private System.Windows.Forms.Button butDebugSerialReceive;
        private System.Windows.Forms.Button butDebugSerialClearRX;
        private System.Windows.Forms.Button butDebugSerialClearTX;
        private System.Windows.Forms.Button butDebugSerialSend;
        private System.Windows.Forms.TextBox txtDebugSerialTX;
        private System.Windows.Forms.TextBox txtDebugSerialRX;
        private System.Windows.Forms.Timer timerDebugSerialTimeout;
    }
}
