/*
 * A check box for one parameter that names itself from the parameter and channel, wires an
 * optional Click handler and adds itself to the given control collection when constructed. With
 * x_viewText it shows the parameter name, and setting UnitName then rebuilds that text with the
 * channel and unit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace UFE_DramedorFrontEnd.Graphical
{
    public class UFE_ChkBox : CheckBox
    {
        /// <summary>
        /// A negative channel leaves the channel out of both the name and the text.
        /// </summary>
        private Int32 m_channel;               // is -1 if not defined
        private String m_paramName;        
        private String m_unitName;
        private Boolean m_viewText;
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
            set
            {
                m_unitName = value;
                if (m_viewText == true)
                {
                    if (m_channel >= 0)
                    {
                        // For example ParamName Gain, channel 3 and unit dB give "Gain3 (dB)", or
                        // "Gain3" with an empty unit.
                        if (m_unitName != "") Text = m_paramName + Convert.ToString(m_channel) + " (" + m_unitName + ")";
                        else Text = m_paramName + Convert.ToString(m_channel);
                    }
                    else
                    {
                        if (m_unitName != "") Text = m_paramName + " (" + m_unitName + ")";
                        else Text = m_paramName;
                    }
                }
            }
        }

        public UFE_ChkBox(Int32 x_channel, String x_paramName, EventHandler x_ev, Control.ControlCollection x_ctrl, Point x_point, Boolean x_viewText = false)
        {
            m_channel = x_channel;
            m_paramName = x_paramName;
            m_viewText = x_viewText;
            m_connected = true;
            AutoSize = true;
            // For example chkGain_CH3 for channel 3, chkGain for -1.
            if (m_channel >= 0) Name = "chk" + x_paramName + "_CH" + Convert.ToString(x_channel);
            else Name = "chk" + x_paramName;
            Size = new Size(15, 14);
            this.UseVisualStyleBackColor = true;
            if (x_ev != null) this.Click += new System.EventHandler(x_ev);
            this.Location = x_point;
            // Until UnitName is set, the text is the bare parameter name, without the channel.
            if (x_viewText) this.Text = x_paramName;
            x_ctrl.Add(this);
        }
    }
}
