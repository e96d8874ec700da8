/*
 * A modal Windows Forms prompt shows a message and a text box, and GetInput turns the typed text
 * into a value of the type chosen at construction. GetInput picks a parser from the lowercased
 * type name, parses into a wide type such as long, ulong or double, and then narrows to the target
 * type with Convert.ChangeType. Pressing Return in the text box closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UFE_DramedorFrontEnd.Scripting
{
    /// <summary>
    /// Modal prompt whose text box is parsed by GetInput into the type given at construction.
    /// </summary>
    internal class UFE_ScriptInputWindow : Form
    {
        /// <summary>
        /// Chooses the parser branch in GetInput and is the target type of the final
        /// Convert.ChangeType.
        /// </summary>
        private Type m_valueType;

        public UFE_ScriptInputWindow(string message, Type valueType)
        {
            InitializeComponent();

            labelMsg.Text = message;
            m_valueType = valueType;
        }

        /// <summary>
        /// Returns null when the text does not parse or is empty. Integers are read as long or
        /// ulong and then narrowed by Convert.ChangeType, so "300" for a Byte parses but does not
        /// fit and also gives null.
        /// </summary>
        public object GetInput()
        {
            // Matching is on the lowercased type name, so "int" covers Int16, Int32 and Int64, and
            // "uint" their unsigned forms.
            string typeStr = m_valueType.Name.ToLower();
            // Stays null when parsing fails, and a null result skips the conversion at the end.
            object parsed = null;

            if (typeStr == "boolean")
            {
                bool bRes;
                if (Boolean.TryParse(textBox.Text, out bRes)) parsed = bRes;
                else
                {
                    // Besides "true" and "false", only 0 and 1 are accepted; any other number
                    // leaves null.
                    int nRes;
                    if (Int32.TryParse(textBox.Text, out nRes))
                    {
                        // For example, "1" gives true, "0" gives false, and "2" leaves null.
                        if (nRes == 0 || nRes == 1) parsed = (nRes > 0 ? true : false);
                    }
                }
            }
            else if (typeStr.StartsWith("int") || typeStr == "sbyte")
            {
                long nRes;
                // This covers Int16, Int32, Int64 and SByte; for example, "-5" parses to long -5
                // and is narrowed later.
                if (Int64.TryParse(textBox.Text, out nRes)) parsed = nRes;
            }
            else if (typeStr.StartsWith("uint") || typeStr == "byte")
            {
                ulong nRes;
                // UInt64.TryParse rejects "-1", so a negative entry gives null for unsigned types.
                if (UInt64.TryParse(textBox.Text, out nRes)) parsed = nRes;
            }
            else if (typeStr.StartsWith("single") || typeStr.StartsWith("double"))
            {
                double nRes;
                if (Double.TryParse(textBox.Text, out nRes)) parsed = nRes;
            }
            else if (typeStr == "datetime")
            {
                DateTime nRes;
                if (DateTime.TryParse(textBox.Text, out nRes)) parsed = nRes;
            }
            else if (typeStr == "char")
            {
                // Exactly one character is required; anything else gives null.
                if (textBox.Text.Length == 1) parsed = textBox.Text[0];
            }
            else if (m_valueType == typeof(string))
            {
                // An empty text box counts as no input and gives null.
                if (textBox.Text.Length > 0) parsed = textBox.Text;
            }
            else throw new InvalidOperationException("Unsupported type: " + m_valueType);

            try
            {
                // Narrows the wide value; long 300 fits an Int16, but for an SByte it throws
                // OverflowException, which becomes null.
                return parsed == null ? parsed : Convert.ChangeType(parsed, m_valueType);
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        #region EVENTS

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Closes the form straight from the text box without going through the OK button.
            if (e.KeyCode == Keys.Return) Close();
        }

        #endregion EVENTS

        #region DESIGNER

        private Label labelMsg;
        private TextBox textBox;
        private Button buttonOk;
        private Button buttonCancel;
        /// <summary>
        /// Dispose releases this container only when it is not null.
        /// </summary>
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelMsg = new Label();
            this.textBox = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelMsg
            // 
            this.labelMsg.Location = new Point(10, 11);
            this.labelMsg.Margin = new Padding(2, 0, 2, 0);
            this.labelMsg.Name = "labelMsg";
            this.labelMsg.Size = new Size(193, 69);
            this.labelMsg.TabIndex = 0;
            this.labelMsg.Text = "Some message";
            // 
            // textBox
            // 
            this.textBox.AcceptsReturn = true;
            this.textBox.Anchor = AnchorStyles.Bottom;
            this.textBox.Location = new Point(40, 91);
            this.textBox.Margin = new Padding(2);
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(129, 20);
            this.textBox.TabIndex = 1;
            this.textBox.TextAlign = HorizontalAlignment.Center;
            this.textBox.KeyDown += new KeyEventHandler(this.textBox_KeyDown);
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = AnchorStyles.Bottom;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(40, 115);
            this.buttonOk.Margin = new Padding(2);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(56, 19);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(113, 115);
            this.buttonCancel.Margin = new Padding(2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(56, 19);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Abort";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // UFE_ScriptInputWindow
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(212, 142);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.labelMsg);
            this.Margin = new Padding(2);
            this.Name = "UFE_ScriptInputWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ScriptInputForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion DESIGNER
    }
}
