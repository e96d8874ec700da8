using System;
using System.Drawing;
using System.Windows.Forms;

namespace UFE_DramedorFrontEnd.Graphical
{
    /// <summary>
    /// Numeric text box limited to the unsigned range from min to max. Width and MaxLength come
    /// from the digit count of max. The value is checked on Validating, and an optional label
    /// placed to the right shows the parameter name.
    /// </summary>
    public class UFE_TxtBox : TextBox
    {
        private Int32 m_channel;               // is -1 if not defined
        private String m_paramName;
        private String m_unitName;
        private UInt64 m_max;                 // max is 64-bit, so not all values allowed in C#
        private UInt64 m_min;
        private Boolean m_viewText;
        private Label m_lblTxtAdded;
        private EventHandler m_ev;
        private Boolean m_connected;        // is false if not connected (for child)

        public Int32 Channel
        {
            get { return m_channel; }
        }

        public Boolean Connected
        {
            get { return m_connected; }
            set { m_connected = value; }
        }

        public String ParamName
        {
            get { return this.m_paramName; }
        }

        public String UnitName
        {
            get { return this.m_unitName; }
            // The label exists only when text display was enabled. Setting a unit on a box built
            // without it changes nothing visible.
            set
            {
                m_unitName = value;
                if (m_viewText == true)
                {
                    if (m_channel >= 0)
                    {
                        if (m_unitName != "") m_lblTxtAdded.Text = m_paramName + Convert.ToString(m_channel) + " (" + m_unitName + ")";
                        else m_lblTxtAdded.Text = m_paramName + Convert.ToString(m_channel);
                    }
                    else
                    {
                        if (m_unitName != "") m_lblTxtAdded.Text = m_paramName + " (" + m_unitName + ")";
                        else m_lblTxtAdded.Text = m_paramName;
                    }
                }
            }
        }

        public UFE_TxtBox(Int32 x_channel, String x_paramName, EventHandler x_ev, Control.ControlCollection x_ctrl, Point x_point, UInt64 x_max, UInt64 x_min, Boolean x_viewText = false)
        {
            m_channel = x_channel;
            m_paramName = x_paramName;
            m_viewText = x_viewText;
            m_connected = true;
            AutoSize = false;
            if (m_channel >= 0) Name = "txt" + x_paramName + "_CH" + Convert.ToString(x_channel);
            else Name = "txt" + x_paramName;
            this.m_max = x_max;
            this.m_min = x_min;
            // Digit count of max. For max 255, log10(256) is about 2.41, which rounds up to 3
            // characters. For max 0 the result is 0 and is raised to 1 on the next line. For
            // values near UInt64.MaxValue, max + 1 wraps to 0 and the double logarithm loses
            // precision.
            UInt16 nbCharToMax = (UInt16)Math.Ceiling(Math.Log(x_max + 1) / Math.Log(10));
            if (nbCharToMax == 0) nbCharToMax = 1;
            // Width grows 5 pixels per extra digit from a 15-pixel base. Three digits give 25
            // pixels.
            Size = new Size(15 + (nbCharToMax - 1) * 5, 16);
            MaxLength = nbCharToMax;
            Location = x_point;
            m_ev = x_ev;
            CausesValidation = true;
            x_ctrl.Add(this);
            if (x_viewText)
            {
                // The label starts 20 pixels past the variable part of the box width. The Point is
                // a copy, so the box location set above stays unchanged.
                x_point.X = x_point.X + (nbCharToMax - 1) * 5 + 20;
                x_point.Y = x_point.Y + 1;
                m_lblTxtAdded = new Label();
                m_lblTxtAdded.Text = x_paramName;
                m_lblTxtAdded.Location = x_point;
                m_lblTxtAdded.AutoSize = true;
                m_lblTxtAdded.Size = new Size(30, 14);
                x_ctrl.Add(m_lblTxtAdded);
            }
        }

        /// <summary>
        /// An empty or non-numeric entry is replaced by min, and a value above max is replaced by
        /// max. Each case shows a message and cancels validation so focus stays on the box. The
        /// external handler runs after this in every case, including on valid input, and receives
        /// the CancelEventArgs as its EventArgs; the Validating event is raised last.
        /// </summary>
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            if (this.Text == "")
            {
                MessageBox.Show(String.Format("Text must be greater than '{0}' and lower than '{1}', set to min", m_min, m_max), "Error");
                // If user attempts to set behind the limits, set to a limit value
                this.Text = m_min.ToString();
                e.Cancel = true;
            }
            else
            {
                UInt64 txtValue;
                bool txtIsUInt64 = UInt64.TryParse(this.Text, out txtValue);
                if (txtIsUInt64 && txtValue > m_max)
                {
                    MessageBox.Show(String.Format("Text must be greater than '{0}' and lower than '{1}', set to max", m_min, m_max), "Error");
                    this.Text = m_max.ToString();
                    e.Cancel = true;
                }
                else if (!txtIsUInt64 || txtValue < m_min)
                {
                    MessageBox.Show(String.Format("Text must be greater than '{0}' and lower than '{1}', set to min", m_min, m_max), "Error");
                    this.Text = m_min.ToString();
                    e.Cancel = true;
                }
            }
            if (m_ev != null) m_ev(this, e);
            base.OnValidating(e);
        }
    }
}
