using System.IO;
using System.Text;

namespace UFE_DramedorFrontEnd.Scripting
{
    /// <summary>
    /// TextWriter implementation to apend text in a UFE_ScriptWindow instance (output/log textbox). 
    /// This allows the overriding the Console's output. 
    /// </summary>
    internal class UFE_ScriptWindowWriter : TextWriter
    {
        /// <summary>
        /// Console output is sent to the script window one character or one string at a time.
        /// </summary>
        private UFE_ScriptWindow m_scriptWindow;

        public UFE_ScriptWindowWriter(UFE_ScriptWindow x_scriptWindow)
        {
            m_scriptWindow = x_scriptWindow;
        }

        public override void Write(char x_value)
        {
            m_scriptWindow.AppendText(x_value);
        }

        public override void Write(string x_value)
        {
            m_scriptWindow.AppendText(x_value);
        }

        /// <summary>
        /// The reported encoding is ASCII, but strings go to the window unchanged.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.ASCII; }
        }
    }
}
