using System;
using System.Drawing;
using System.Windows.Forms;

namespace UFE_DramedorFrontEnd.Graphical
{
    /// <summary>
    /// Drop-down list parameter selector, optionally per channel, with an optional caption label.
    /// It adds itself to the given control collection on construction.
    /// </summary>
    public class UFE_ComboBox : ComboBox
    {
        private Int32 m_channel;               // is -1 if not defined
        private String m_paramName;
        private String m_unitName;
        private Boolean m_viewText;
        private Label m_lblTxtAdded;
        private Boolean m_connected;        // is false if not connected (for child)
        private Boolean m_textFromCode;     // is true while Text is set from code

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

        /// <summary>
        /// Text set from code, as when a tab is loaded from the config, is no change by the user,
        /// so it does not reach the handler.
        /// </summary>
        public override String Text
        {
            get { return base.Text; }
            set
            {
                m_textFromCode = true;
                base.Text = value;
                m_textFromCode = false;
            }
        }

        public String UnitName
        {
            get { return this.m_unitName; }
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

        /// <summary>
        /// The width is given in characters (default 3) rather than from item contents.
        /// DropDownList keeps the user to listed items only.
        /// </summary>
        public UFE_ComboBox(Int32 x_channel, String x_paramName, EventHandler x_ev, Control.ControlCollection x_ctrl, Point x_point, Byte x_nbChar = 3, Boolean x_viewText = false)
        {
            m_channel = x_channel;
            m_paramName = x_paramName;
            m_viewText = x_viewText;
            m_connected = true;
            AutoSize = false;
            if (m_channel >= 0) Name = "cb" + x_paramName + "_CH" + Convert.ToString(x_channel);
            else Name = "cb" + x_paramName;
            // A character count of 0 would give a width below 15 pixels, so it is raised to 1.
            if (x_nbChar == 0) x_nbChar = 1;
            Size = new Size(15 + (x_nbChar - 1) * 5, 16);
            Location = x_point;
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // SelectedIndexChanged follows each selection the user makes, with the mouse, the keys
            // or the wheel; under Mono SelectionChangeCommitted follows the mouse only.
            if (x_ev != null) SelectedIndexChanged += (x_sender, x_e) => { if (!m_textFromCode) x_ev(x_sender, x_e); };
            x_ctrl.Add(this);
            if (x_viewText)
            {
                // The label offset uses the same formula as the box width, so it sits 20 pixels to
                // the right of the box's variable part.
                x_point.X = x_point.X + (x_nbChar - 1) * 5 + 20;
                x_point.Y = x_point.Y + 1;
                m_lblTxtAdded = new Label();
                m_lblTxtAdded.Text = x_paramName;
                m_lblTxtAdded.Location = x_point;
                m_lblTxtAdded.AutoSize = true;
                m_lblTxtAdded.Size = new Size(30, 14);
                x_ctrl.Add(m_lblTxtAdded);
            }
        }
    }
}
