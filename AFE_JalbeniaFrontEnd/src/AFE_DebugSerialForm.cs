/*
 * A debug window for a serial channel reached over the USB link: the Send button writes the TX box
 * as UTF-8, Receive reads a set number of bytes into the RX box, and the automatic modes send each
 * keypress or keep reading in the background. The serial object, the automatic reader and the
 * shared decoder are held for the life of the form. An automatic reader is created when Automatic
 * RX is checked and disposed on uncheck or close, while the 500 ms timer shows its timeout count.
 */
using System;
using System.Text;
using System.Windows.Forms;
using UFE_DramedorFrontEnd.USB;

namespace AFE_JalbeniaFrontEnd.src
{
    public partial class AFE_DebugSerialForm : Form
    {
        private UFE_SerialCom m_debugSerialCom;
        private AutomaticReader m_automaticReader;
        /// <summary>
        /// Counts only short reads from the Receive button; the automatic reader keeps its own
        /// count.
        /// </summary>
        private ushort m_debugSerialTimeoutErrors = 0;
        // Keeps the first bytes of a character split across two receives until the rest comes.
        private Decoder m_rxDecoder = Encoding.UTF8.GetDecoder();

        public AFE_DebugSerialForm(UFE_USB x_usb)
        {
            InitializeComponent();
            m_debugSerialCom = new UFE_SerialCom(x_usb);
            // The whole group stays disabled when the serial object reports it is not enabled.
            grpDebugSerialCom.Enabled = m_debugSerialCom.Enabled;
        }

        private void AFE_DebugSerialForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_automaticReader?.Dispose();
            // Later handlers use ?. on this field, so after close they do nothing instead of
            // writing.
            m_debugSerialCom = null;
        }

        private void butDebugSerialClear_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // Both Clear buttons share this handler and are told apart by control name.
            if (button.Name == "butDebugSerialClearTX")
            {
                txtDebugSerialTX.Text = "";
                lblDebugSerialNbCharTX.Text = "Nb Char: 0";
            }
            else
            {
                txtDebugSerialRX.Text = "";
                m_debugSerialTimeoutErrors = 0;
                lblDebugSerialTimeoutErrors.Text = "Timeout Errors: " + m_debugSerialTimeoutErrors.ToString();
                // Also resets the reader's count, since the timer label shows that value.
                if (m_automaticReader != null) m_automaticReader.TimeoutErrorNb = 0;
            }
        }

        private void butDebugSerialSend_Click(object sender, EventArgs e)
        {
            // The whole box is sent as UTF-8, so "é" goes out as two bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(txtDebugSerialTX.Text);
            m_debugSerialCom?.Write(bytes, 0, bytes.Length);
        }

        private string decode(byte[] x_buffer, int x_count)
        {
            // x_count may be below the buffer length after a short read, and a split character at
            // the end yields fewer chars now and completes on the next call.
            char[] l_chars = new char[m_rxDecoder.GetCharCount(x_buffer, 0, x_count)];
            m_rxDecoder.GetChars(x_buffer, 0, x_count, l_chars, 0);
            return new string(l_chars);
        }

        private void butDebugSerialReceive_Click(object sender, EventArgs e)
        {
            try
            {
                // Convert.ToUInt16 throws on text that is not a number from 0 to 65535, landing in
                // the catch below.
                byte[] buffer = new byte[Convert.ToUInt16(txtDebugSerialRXLevel.Text)];
                int nbRead = m_debugSerialCom?.Read(buffer, 0, buffer.Length) ?? 0;
                // A read shorter than asked counts as a timeout, e.g. level 4 and 2 bytes read
                // gives one error and shows those 2 bytes.
                if (nbRead < buffer.Length)
                {
                    m_debugSerialTimeoutErrors++;
                    lblDebugSerialTimeoutErrors.Text = "Timeout Errors: " + m_debugSerialTimeoutErrors.ToString();
                    txtDebugSerialRX.Text += decode(buffer, nbRead);
                }
                else txtDebugSerialRX.Text += decode(buffer, buffer.Length);
            }
            catch
            {
                MessageBox.Show("Problem while setting RX Bytes level");
            }
        }

        private void chkDebugSerialAuto_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox.Name == "chkDebugSerialAutoTX")
            {
                butDebugSerialSend.Enabled = !checkBox.Checked;
            }
            else
            {
                try
                {
                    if (m_debugSerialCom != null)
                    {
                        // Set before the reader is created, so a bad timeout text skips creating
                        // it.
                        m_debugSerialCom.ReadTimeout = Convert.ToInt32(txtDebugSerialRXTimeout.Text);
                        if (checkBox.Checked)
                        {
                            m_automaticReader = new AutomaticReader(m_debugSerialCom, (string x_strIn) =>
                            {
                                // Invoke runs the append on the thread that owns the text box.
                                txtDebugSerialRX.Invoke(new Action(() => txtDebugSerialRX.Text += x_strIn));
                            }, Convert.ToUInt16(txtDebugSerialRXLevel.Text));
                            lblDebugSerialTimeoutErrors.Text = "Timeout Errors = " + (m_automaticReader?.TimeoutErrorNb.ToString() ?? "0");
                            timerDebugSerialTimeout.Enabled = true;
                        }
                        else
                        {
                            timerDebugSerialTimeout.Enabled = false;
                            // No reader exists when creating it threw on check.
                            m_automaticReader?.Dispose();
                            m_automaticReader = null;
                        }
                    }
                }
                catch
                {
                    MessageBox.Show("Problem while setting Timeout and/or Rx Bytes Level");
                }
                // Manual Receive is off while automatic reading is checked, even if setup failed.
                butDebugSerialReceive.Enabled = !checkBox.Checked;
            }
        }

        private void txtDebugSerialTX_KeyUp(object sender, KeyEventArgs e)
        {
            lblDebugSerialNbCharTX.Text = "Nb Char: " + txtDebugSerialTX.TextLength.ToString();
        }

        private void txtDebugSerialTX_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The cast keeps only the low byte of the char, so 'é' (U+00E9) goes out as one byte
            // 0xE9, unlike the UTF-8 Send.
            if (chkDebugSerialAutoTX.Checked) m_debugSerialCom?.Write((byte)e.KeyChar);
        }

        private void timerDebugSerialTimeout_Tick(object sender, EventArgs e)
        {
            lblDebugSerialTimeoutErrors.Text = "Timeout Errors = " + (m_automaticReader?.TimeoutErrorNb.ToString() ?? "0");
        }
    }
}
