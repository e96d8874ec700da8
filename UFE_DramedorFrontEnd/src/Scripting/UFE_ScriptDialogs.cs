/*
 * Shows script messages and input prompts on the script window's UI thread for a script that runs
 * on another thread. Each call moves itself onto that thread with Invoke and blocks the caller
 * until the user answers. A Cancel answer aborts the script through the window's ScriptSync.
 */
using System;
using System.Windows.Forms;

namespace UFE_DramedorFrontEnd.Scripting
{
    internal class UFE_ScriptDialogs : UFE_IScriptDialogs
    {
        private UFE_ScriptWindow m_scriptWnd;

        internal UFE_ScriptDialogs(UFE_ScriptWindow x_scriptWindow)
        {
            if (x_scriptWindow == null)
            {
                throw new ArgumentNullException("x_scriptWindow");
            }

            this.m_scriptWnd = x_scriptWindow;
        }

        public void ShowDialog(string x_message)
        {
            if (m_scriptWnd.InvokeRequired)
            {
                var c = new ShowDialogCallback(ShowDialog);
                m_scriptWnd.Invoke(c, new object[] { x_message });
            }
            else
            {
                // Marks the script Paused while the box is open; ShowingDialog leaves an Aborted
                // status unchanged, so the reset after Cancel does not set it back to Running.
                m_scriptWnd.ScriptSync.ShowingDialog(true);
                x_message += "\r\n\r\n(Press Cancel to abort script)";
                DialogResult dr = MessageBox.Show(m_scriptWnd, x_message, "Script message", MessageBoxButtons.OKCancel);
                if (dr == DialogResult.Cancel)
                {
                    m_scriptWnd.ScriptSync.AbortExecution();
                }
                m_scriptWnd.ScriptSync.ShowingDialog(false);
            }
        }

        public T ShowInputDialog<T>(string x_message)
        {
            object res = ShowInputDialog(x_message, typeof(T));
            return (T)res;
        }

        /// <summary>
        /// Shows the input window again until GetInput returns a non-null value; Cancel aborts the
        /// script and returns null.
        /// </summary>
        private object ShowInputDialog(string x_message, Type x_varType)
        {
            if (m_scriptWnd.InvokeRequired)
            {
                var c = new InputCallback(ShowInputDialog);
                // Invoke returns the value of the UI-thread call, so the answer reaches the script
                // thread.
                return m_scriptWnd.Invoke(c, new object[] { x_message, x_varType });
            }
            else
            {
                object userRes = null;
                while (userRes == null)
                {
                    using (var dialog = new UFE_ScriptInputWindow(x_message, x_varType))
                    {
                        DialogResult dr = dialog.ShowDialog();
                        if (dr == DialogResult.Cancel)
                        {
                            m_scriptWnd.ScriptSync.AbortExecution();
                            break;
                        }
                        userRes = dialog.GetInput();
                    }
                }
                return userRes;
            }
        }
        private delegate object InputCallback(string x_text, Type x_varType);
        private delegate void ShowDialogCallback(string x_text);
    }
}
