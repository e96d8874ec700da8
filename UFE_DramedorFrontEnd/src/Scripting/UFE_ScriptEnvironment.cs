using System;

namespace UFE_DramedorFrontEnd.Scripting
{
    /// <summary>
    /// This class provides the environment to execute a script. This class is never instanciated by
    /// one of it's child.
    /// </summary>
    public class UFE_ScriptEnvironment
    {
        /// <summary>
        /// Provides access to the current script execution
        /// </summary>
        public UFE_IScriptSynchronization Sync { get; }

        /// <summary>
        /// Provides access to the script's dialogs
        /// </summary>
        public UFE_IScriptDialogs Dialog { get; }

        // No public constructors.
        protected UFE_ScriptEnvironment(UFE_IScriptSynchronization x_sync, UFE_IScriptDialogs x_dialog)
        {
            if (x_sync == null)
            {
                throw new ArgumentNullException("x_sync");
            }

            if (x_dialog == null)
            {
                throw new ArgumentNullException("x_dialog");
            }

            Sync = x_sync;
            Dialog = x_dialog;
        }
    }
}
