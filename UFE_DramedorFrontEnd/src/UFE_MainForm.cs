/*
 * Gives a Windows Forms main window an API that scripts can call. Public calls such as
 * SetVariable, BoardConfigure or StartAcquisition wrap abstract Do* operations of a concrete form
 * in GuiCall, which runs them on the UI thread and then rethrows any exception flagged while a
 * script runs. A static script-window reference is set only while RunScript's modal dialog is
 * open. It decides whether message boxes are shown or only logged, and whether a Cancel button can
 * abort the script. Variables are reached by dotted paths walked through the config object tree,
 * and writes mark the form stale so the next call that reads the form refreshes it first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Newtonsoft.Json;
using UFE_DramedorFrontEnd.Config;
using UFE_DramedorFrontEnd.USB;
using System.Text.RegularExpressions;
using UFE_DramedorFrontEnd.Protocol;
using System.Linq.Expressions;
using UFE_DramedorFrontEnd.Scripting;
using UFE_DramedorFrontEnd.Bootloader;

namespace UFE_DramedorFrontEnd
{
    /// <summary>
    /// For TAbstract this reports and creates TBase instead, so the Windows Forms designer, which
    /// cannot create an abstract type, can still open forms derived from UFE_MainFormBase.
    /// </summary>
    public class AbstractControlDescriptionProvider<TAbstract, TBase> : TypeDescriptionProvider
    {
        /// <summary>
        /// Chains to the provider already registered for TAbstract, so every other query keeps its
        /// normal answer.
        /// </summary>
        public AbstractControlDescriptionProvider() : base(TypeDescriptor.GetProvider(typeof(TAbstract))) { }

        public override Type GetReflectionType(Type objectType, object instance)
        {
            // Types are matched by full name, not by reference; any other type goes to the base
            // provider unchanged.
            if (objectType.FullName == typeof(TAbstract).FullName)
                return typeof(TBase);
            else
                return base.GetReflectionType(objectType, instance);
        }

        public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
        {
            if (objectType.FullName == typeof(TAbstract).FullName)
                objectType = typeof(TBase);
            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }

    /// <summary>
    /// Subclasses supply the config object, USB, protocol, bootloader and the Do* operations; this
    /// base adds thread marshalling, script-aware error reporting and path-based variable access on
    /// top of them.
    /// </summary>
    [System.ComponentModel.TypeDescriptionProviderAttribute(typeof(AbstractControlDescriptionProvider<UFE_MainFormBase, Form>))]
    public abstract class UFE_MainFormBase : Form
    {
        [Flags]
        public enum SendMode
        {
            None = 0,
            Send = (1 << 0),
            Verify = (1 << 1),
            Apply = (1 << 2),
            /// <summary>
            /// All three steps together, value 7; BoardConfigure uses it when no mode is given.
            /// </summary>
            SendVerifyApply = (Send | Verify | Apply)
        }

        public enum MessageSeverity
        {
            Warning, Error, Information
        }

        /// <summary>
        /// Static so that the static ShowMessageBox can see it; it is non-null only while
        /// RunScript's dialog is open, and every script check in this class keys off it.
        /// </summary>
        private static UFE_ScriptWindow m_scriptWindow;
        /// <summary>
        /// Off by default, so inside a script a box is logged to the console and answered with the
        /// script default instead of being shown.
        /// </summary>
        public bool ShowMessageBoxes { get; set; } = false;

        /// <summary>
        /// Set by SetVariable; UpdateGuiIfNeeded then copies the config into the form once, before
        /// the next call that reads the form.
        /// </summary>
        private bool m_requireGuiUpdate;
        /// <summary>
        /// Holds the first exception flagged during a script; GuiCall rethrows and clears it after
        /// its action has run.
        /// </summary>
        private Exception m_scriptPendingException;

        /// <summary>
        ///  sets the running instance of the UFE_ScriptWindow using the provided file name
        /// </summary>
        /// <param name="x_fileName"></param>
        public void RunScript(string x_fileName)
        {
            try
            {
                // ShowDialog blocks until the script window closes and the using disposes it; the
                // finally clears the static reference even if the dialog throws, so later message
                // boxes behave as outside a script.
                using (m_scriptWindow = new UFE_ScriptWindow(x_fileName, this))
                {
                    m_scriptWindow.ShowDialog();
                }
            }
            finally
            {
                m_scriptWindow = null;
            }
        }

        public static DialogResult ShowMessageBox(String x_text, MessageSeverity x_messageSeverity = MessageSeverity.Error)
        {
            return ShowMessageBox(x_text, string.Empty, MessageBoxButtons.OK, DialogResult.OK, x_messageSeverity);
        }
        public static DialogResult ShowMessageBox(String x_text, string x_caption, MessageSeverity x_messageSeverity = MessageSeverity.Error)
        {
            return ShowMessageBox(x_text, x_caption, MessageBoxButtons.OK, DialogResult.OK, x_messageSeverity);
        }
        public static DialogResult ShowMessageBox(String x_text, string x_caption, MessageBoxButtons x_buttons, DialogResult x_scriptDefault, MessageSeverity x_messageSeverity = MessageSeverity.Warning, Exception x_exception = null)
        {
            if (x_exception != null)
            {
                // An explicit exception is recorded whatever the severity; otherwise only Error
                // severity records a generic one, so Warning and Information boxes without an
                // exception flag nothing.
                FlagForRaisedException(x_exception);
            }
            else if (x_messageSeverity == MessageSeverity.Error)
            {
                FlagForRaisedException(new Exception("Got a message box with flagged as an error"));
            }

            // Outside a script a box is always shown; inside one, only when the script has turned
            // ShowMessageBoxes on.
            if (m_scriptWindow == null || m_scriptWindow.MainForm.ShowMessageBoxes)
            {
                // A Cancel button is added only when a script sync object exists and the buttons
                // are OK or YesNo; other button sets are shown as given.
                bool l_willExecuteScript = m_scriptWindow != null && m_scriptWindow.ScriptSync != null && (x_buttons == MessageBoxButtons.OK || x_buttons == MessageBoxButtons.YesNo);
                if (l_willExecuteScript)
                {
                    x_text += "\r\n\r\n(Press Cancel to abort script)";
                    if (x_buttons == MessageBoxButtons.OK)
                    {
                        x_buttons = MessageBoxButtons.OKCancel;
                    }
                    else
                    {
                        x_buttons = MessageBoxButtons.YesNoCancel;
                    }
                }

                DialogResult l_res;
                // Short texts use the standard box. A 150-character text with 12 line breaks, like
                // a stack trace, fails the second test and goes to the scrollable box.
                if (x_text.Length < 200 && x_text.Count(c => c == '\n') < 10)
                {
                    l_res = MessageBox.Show(x_text, x_caption, x_buttons);
                }
                else
                {
                    l_res = UFE_ScrollableMessageBox.Show(x_text, x_caption, x_buttons);
                }

                // Cancel, whether from the added button or from closing the box, asks the script
                // sync to abort; the result is still returned to the caller.
                if (l_willExecuteScript && l_res == DialogResult.Cancel)
                {
                    m_scriptWindow?.ScriptSync?.AbortExecution();
                }
                return l_res;
            }
            else
            {
                // A box that is not shown becomes one console line, such as "MessageBox Warning:
                // Title ; text => OK", and the caller gets x_scriptDefault as if the user had
                // chosen it.
                if (!string.IsNullOrWhiteSpace(x_caption))
                {
                    x_caption += " ; ";
                }
                Console.WriteLine(string.Format("MessageBox {0}: {1}{2} => {3}", x_messageSeverity, x_caption, x_text, x_scriptDefault));
                return x_scriptDefault;
            }
        }

        public static DialogResult ShowMessageBox(Exception x_exception, string x_caption)
        {
            // A config error carries a message meant for the user, so only that message is shown;
            // any other exception shows its full chain.
            if (x_exception is ConfigException)
            {
                return ShowMessageBox(x_exception.Message, x_caption, MessageBoxButtons.OK, DialogResult.OK, MessageSeverity.Warning, x_exception: x_exception);
            }
            else
            {
                StringBuilder error = new StringBuilder();
                Exception ex = x_exception;
                // Walks from the outer exception inward, appending stack trace, message and source
                // for each. With one inner exception the text has two blocks joined by the "Raised
                // from another exception" separator.
                do
                {
                    if (error.Length > 0)
                    {
                        error.Append("\r\n\r\nRaised from another exception:\r\n\r\n");
                    }
                    error.Append(ex.StackTrace);
                    error.Append("\r\n\r\nException '");
                    error.Append(ex.Message);
                    error.Append("' thrown by ");
                    error.Append(ex.Source);
                    ex = ex.InnerException;
                } while (ex != null);
                // Passes the exception itself, so a running script gets this exception rather than
                // a generic one.
                return ShowMessageBox(error.ToString(), x_caption, MessageBoxButtons.OK, DialogResult.OK, MessageSeverity.Warning, x_exception: x_exception);
            }
        }

        public void GuiCall(Action x_functionToInvoke)
        {
            // A cancel requested from the script window takes effect here, before any UI work
            // starts.
            CheckScriptForPendingCancel();
            // Calls from another thread are marshalled synchronously to the UI thread; calls
            // already on it run directly.
            if (this.InvokeRequired)
            {
                invokeUnwrapped(x_functionToInvoke);
            }
            else
            {
                x_functionToInvoke();
            }
            // Runs after the action, so an error message box shown inside it becomes an exception
            // for the script caller even though the action itself returned.
            ThrowPreviouslyRaisedException();
        }

        /// <summary>
        /// Mono's Invoke wraps what the call throws in a TargetInvocationException; the caller gets
        /// the exception itself, as on .NET.
        /// </summary>
        private object invokeUnwrapped(Delegate x_function)
        {
            try
            {
                return this.Invoke(x_function);
            }
            catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                // ExceptionDispatchInfo.Throw never returns; this rethrow spares the method a
                // return value after the catch.
                throw;
            }
        }

        public TResult GuiCall<TResult>(Func<TResult> x_functionToInvoke)
        {
            CheckScriptForPendingCancel();
            TResult l_result = default(TResult);
            if (this.InvokeRequired)
            {
                // Invoke returns object, so the cast brings the value back to TResult.
                l_result = (TResult)invokeUnwrapped(x_functionToInvoke);
            }
            else
            {
                l_result = x_functionToInvoke();
            }
            ThrowPreviouslyRaisedException();
            return l_result;
        }

        public void ResetSettings()
        {
            // Restores the defaults a script starts from: boxes suppressed and no pending
            // exception.
            ShowMessageBoxes = false;
            m_scriptPendingException = null;
        }

        public bool HasDevice
        {
            // Usb comes from the subclass; this only checks whether it currently holds a device.
            get { return Usb.Device != null; }
        }

        public bool VerifyConfig()
        {
            // Pending SetVariable changes go into the form first, as the form is compared.
            return GuiCall(() =>
            {
                UpdateGuiIfNeeded();
                return DoVerifyConfig();
            });
        }

        public void UpdateFormFromConfig()
        {
            // Refreshes the form only when a SetVariable is pending; otherwise it does nothing.
            GuiCall(() => UpdateGuiIfNeeded());
        }

        public void SetBoardId(byte x_id)
        {
            GuiCall(() => DoSetBoardId(x_id));
        }

        public void NewConfig()
        {
            GuiCall(() => DoNewConfig());
        }

        public bool OpenConfigFile(String x_FileName)
        {
            // A name with no extension gets ".xml", so "setup" becomes "setup.xml", while
            // "setup.cfg" is kept as it is.
            if (String.IsNullOrEmpty(Path.GetExtension(x_FileName)))
            {
                x_FileName += ".xml";
            }
            return GuiCall(() => DoOpenConfigFile(x_FileName));
        }
        public bool SaveConfigFile(String x_FileName = null)
        {
            // No name keeps null, so the current config file is saved.
            if (!String.IsNullOrEmpty(x_FileName) && String.IsNullOrEmpty(Path.GetExtension(x_FileName)))
            {
                x_FileName += ".xml";
            }
            // Pending SetVariable changes go into the form first, as the form is saved.
            return GuiCall(() =>
            {
                UpdateGuiIfNeeded();
                return DoSaveConfigFile(x_FileName);
            });
        }

        public bool BoardConfigure(SendMode x_mode = SendMode.SendVerifyApply)
        {
            return GuiCall(() =>
            {
                // Pending variable writes reach the form before DoBoardConfigure runs with the
                // mode, all in one UI-thread call.
                UpdateGuiIfNeeded();
                return DoBoardConfigure(x_mode);
            });
        }

        public bool ReadStatus()
        {
            // Unlike the other form-reading calls, this does not push pending variable writes into
            // the form first.
            return GuiCall(() => DoReadStatus());
        }

        public bool SetDirectParameters()
        {
            return GuiCall(() =>
            {
                UpdateGuiIfNeeded();
                return DoSetDirectParameters();
            });
        }

        protected string StartAcquisition(String x_FileName = null, UInt16 x_daqOptions = 0, bool x_async = false)
        {
            // No name keeps null, for the form to choose the file.
            if (!String.IsNullOrEmpty(x_FileName) && String.IsNullOrEmpty(Path.GetExtension(x_FileName)))
            {
                // Same rule as for config files but with ".daq", so "run1" becomes "run1.daq".
                x_FileName += ".daq";
            }

            string l_fullFileName = GuiCall(() =>
                {
                    UpdateGuiIfNeeded();
                    return DoStartAcquisition(x_FileName, x_daqOptions);
                });
            // A null name from DoStartAcquisition means no file was opened, so nothing is logged
            // and nothing is awaited.
            if (l_fullFileName != null)
            {
                Console.WriteLine("Writing to DAQ file: " + l_fullFileName);
            }

            // Unless x_async is set, the call blocks until the transfer ends. That wait only
            // happens while a script window is open.
            if (l_fullFileName != null && !x_async)
            {
                WaitForEndOfTransfer(false);
            }
            return l_fullFileName;
        }
        public void WaitForEndOfTransfer(bool x_verbose=false)
        {
            if(m_scriptWindow != null)
            {
                if(x_verbose)
                {
                    Console.WriteLine("Waiting for end of DAQ transfer...");
                }
                // Polls through the script sync object until IsTransferingData turns false;
                // outside a script the method returns at once.
                m_scriptWindow.ScriptSync.SleepUntil(() => !IsTransferingData, false);
            }
        }

        public void StopAcquisition()
        {
            GuiCall(() => DoStopAcquisition());
        }

        public bool GetBoolVariable(string x_qualifiedName)
        {
            // Each typed getter checks the variable's declared type in GetVariable and then
            // converts its stored string. A Bool variable holding "True" gives true, while asking
            // for it as a Byte throws a ConfigException.
            return Convert.ToBoolean(GetVariable(x_qualifiedName, Variable.VarType.Bool));
        }

        public Byte GetByteVariable(string x_qualifiedName)
        {
            return Convert.ToByte(GetVariable(x_qualifiedName, Variable.VarType.Byte));
        }

        public UInt16 GetUInt16Variable(string x_qualifiedName)
        {
            return Convert.ToUInt16(GetVariable(x_qualifiedName, Variable.VarType.UInt16));
        }

        public UInt32 GetUInt32Variable(string x_qualifiedName)
        {
            return Convert.ToUInt32(GetVariable(x_qualifiedName, Variable.VarType.UInt32));
        }

        public Int16 GetEnumVariable(string x_qualifiedName)
        {
            // An enum keeps its member name, which the variable turns into its number.
            string l_name = GetVariable(x_qualifiedName, Variable.VarType.Enum);
            // A second UI-thread call turns the member name into its number, which is cast to
            // Int16.
            return GuiCall(() => (Int16)FindVariable(x_qualifiedName, false).EnumToUInt(l_name));
        }

        public void SetVariable(string x_qualifiedName, object x_value)
        {
            GuiCall(() =>
            {
                // A writable lookup also fails on any read-only GetParam along the path.
                var l_var = FindVariable(x_qualifiedName, true);
                if (l_var == null)
                {
                    throw new ConfigException(x_qualifiedName + " not found");
                }
                // Every value is stored as text, so 5, 5u and "5" all store the same string.
                l_var.Value = x_value.ToString();
                // Only the config changes here; the form catches up later, through
                // UpdateGuiIfNeeded.
                m_requireGuiUpdate = true;
            });
        }

        private string GetVariable(string x_qualifiedName, Variable.VarType type)
        {
            return GuiCall(() =>
            {
                var l_var = FindVariable(x_qualifiedName, false);
                if (l_var == null)
                {
                    throw new ConfigException(x_qualifiedName + " not found");
                }
                // The type must match exactly; a Byte variable cannot be read as UInt16.
                if (l_var.Type != type)
                {
                    throw new ConfigException(x_qualifiedName + " is not of " + l_var.Type + " type, not " + type);
                }
                return l_var.Value;
            });
        }

        private Variable FindVariable(string x_qualifiedName, bool x_writable)
        {
            // Error texts name both the failing element and the whole path.
            Func<string, string, string> formatErrorFunc = (x_originalName, x_msg) => string.Format("Variable '{0}' {1} in config path: {2}", x_originalName, x_msg, x_qualifiedName);

            // Matching ignores case and all whitespace, so "Gain Value" and "gainvalue" name the
            // same element.
            Func<string, string> l_strPrepareFunc = (x_str) => Regex.Replace(x_str.ToLowerInvariant(), @"\s+", string.Empty);

            // Splits "name[n]" into the name and the index. The index must parse as a byte, 0 to
            // 255, so "x[256]", "x[]", "x[" and "[1]" all throw.
            Func<string, Tuple<string, byte?>> formatElementFunc = (x_originalName =>
            {
                var l_baseVarName = x_originalName;
                byte? l_indexValue = null;

                int idx = x_originalName.IndexOf('[');
                if (idx == 0)
                {
                    throw new ArgumentException(formatErrorFunc(x_originalName, "starts with an opening bracket"));
                }
                else if (idx > 0)
                {
                    l_baseVarName = x_originalName.Substring(0, idx);
                    var idx2 = x_originalName.IndexOf(']', idx + 1);
                    if (idx2 < 0)
                    {
                        throw new ArgumentException(formatErrorFunc(x_originalName, "has an opening bracket with no matching closing bracket"));
                    }
                    if (idx2 == idx + 1)
                    {
                        throw new ArgumentException(formatErrorFunc(x_originalName, "has an empty index value"));
                    }

                    byte l_indexByte;
                    if (!byte.TryParse(x_originalName.Substring(idx + 1, idx2 - idx - 1), out l_indexByte))
                    {
                        throw new ArgumentException(formatErrorFunc(x_originalName, "has an invalid index value"));
                    }
                    l_indexValue = l_indexByte;
                }

                return Tuple.Create(l_baseVarName, l_indexValue);
            });

            // Walks the path one dot-separated element at a time, starting at the subclass's
            // Config object. For "a.b[2].c" it finds a, then b and b's element 2, then c.
            Object l_obj = Config;
            foreach (var l_elementInPath in x_qualifiedName.Split('.'))
            {
                // Reaching a variable before the last element ends the walk with an error, since
                // variables have no children.
                if (l_obj is Variable)
                {
                    throw new ArgumentException(formatErrorFunc(l_elementInPath, "is a variable and doesn't have children"));
                }

                var l_nameAndIndex = formatElementFunc(l_strPrepareFunc(l_elementInPath));

                var l_varName = l_nameAndIndex.Item1;
                if (l_obj is Device)
                {
                    var l_device = (Device)l_obj;
                    // Devices are searched by the Name of their list entries; the first match
                    // wins, so of two equal names the earlier entry is used.
                    l_obj = l_device.m_list.FirstOrDefault(b => l_strPrepareFunc(b.Name) == l_varName);
                }
                else if (l_obj is VariableStructure)
                {
                    var l_varStruct = (VariableStructure)l_obj;
                    l_obj = l_varStruct.m_var.FirstOrDefault(v => l_strPrepareFunc(v.Name) == l_varName);
                }
                else
                {
                    // Any other object is searched by its public fields, accepting the bare name
                    // or the name with an "m_" prefix; "device" matches a field named m_Device.
                    var l_field = l_obj.GetType().GetFields().FirstOrDefault(f => l_strPrepareFunc(f.Name) == l_varName || l_strPrepareFunc(f.Name) == ("m_" + l_varName));
                    l_obj = l_field != null ? l_field.GetValue(l_obj) : null;
                }

                var l_isIndexed = l_nameAndIndex.Item2.HasValue;
                var l_list = l_obj as VariableStructureArray;
                // An index is required exactly when the element is an array, and refused
                // otherwise.
                if (l_isIndexed != (l_list != null))
                {
                    if (l_list == null)
                    {
                        throw new ArgumentException(formatErrorFunc(l_elementInPath, "can't be indexed"));
                    }
                    else
                    {
                        throw new ArgumentException(formatErrorFunc(l_elementInPath, "is an array an require an index"));
                    }
                }
                if (l_list != null)
                {
                    int l_indexVal = l_nameAndIndex.Item2.Value;
                    // An index past the end gives null, which is reported below as not found.
                    l_obj = l_list.m_array.ElementAtOrDefault(l_indexVal);
                }

                if (l_obj == null)
                {
                    throw new ArgumentException(formatErrorFunc(l_elementInPath, "not found in config"));
                }
                // Each element reached must be a config Base or a Variable, so the field search
                // cannot continue into unrelated field values.
                if (!(l_obj is Base) && !(l_obj is Variable))
                {
                    throw new ArgumentException(formatErrorFunc(l_elementInPath, "is not a config type"));
                }
                // For writes, a GetParam anywhere on the path fails the lookup, even one above the
                // final variable.
                if (x_writable && l_obj is GetParam)
                {
                    throw new ArgumentException(formatErrorFunc(l_elementInPath, "is read-only"));
                }

                var l_param = l_obj as Param;
                if (l_param != null)
                {
                    // A Param stands for its variable structure, so the next element is looked up
                    // inside that structure.
                    l_obj = l_param.m_varStruct;
                }
            }

            var l_var = l_obj as Variable;
            // A path ending on a structure or device instead of a variable is refused.
            if (!(l_obj is Variable))
            {
                throw new ArgumentException("Given path is valid but doesn't return a variable: " + x_qualifiedName);
            }
            return l_var;
        }

        public abstract UFE_USB Usb { get; }
        public abstract UFE_Protocol Protocol { get; }
        public abstract UFE_Bootloader Bootloader { get; }
        public abstract Object Config { get; }
        public abstract String DAQFilename { get; }
        protected abstract void DoUpdateFormFromConfig();
        protected abstract bool DoVerifyConfig();
        protected abstract void DoSetBoardId(Byte x_id);
        protected abstract void DoNewConfig();
        protected abstract bool DoOpenConfigFile(String x_FileName);
        protected abstract bool DoSaveConfigFile(String x_FileName = null);
        protected abstract bool DoBoardConfigure(SendMode x_mode = SendMode.SendVerifyApply);
        protected abstract bool DoReadStatus();
        protected abstract bool DoSetDirectParameters();
        protected abstract String DoStartAcquisition(String x_FileName = null, UInt16 x_daqOptions = 0);
        protected abstract void DoStopAcquisition();

        public abstract bool IsConfigSent { get; }
        public abstract bool IsTransferingData { get; }

        private void CheckScriptForPendingCancel()
        {
            m_scriptWindow?.ScriptSync?.CheckPendingCancel();
        }

        private static void FlagForRaisedException(Exception x_exception)
        {
            var l_mainForm = m_scriptWindow?.MainForm;
            // Only the first exception is kept until GuiCall throws it, and later ones are
            // dropped; outside a script nothing is recorded.
            if(l_mainForm != null && l_mainForm.m_scriptPendingException == null)
            {
                l_mainForm.m_scriptPendingException = x_exception;
            }
        }

        private void ThrowPreviouslyRaisedException()
        {
            if(m_scriptPendingException != null)
            {
                var l_ex = m_scriptPendingException;
                // Cleared before throwing, so the same exception is raised only once.
                m_scriptPendingException = null;
                throw l_ex;
            }
        }

        private void UpdateGuiIfNeeded()
        {
            if (m_requireGuiUpdate)
                DoUpdateFormFromConfig();
            // The flag is cleared only after the update returns; if DoUpdateFormFromConfig throws,
            // the flag stays set and the next call tries again.
            m_requireGuiUpdate = false;
        }
    }

    // This class is very similar to MessageBox with the only difference that if the text doesn't fit
    // in the message box, the content is scrollable (e.g. useful if we want to show a callstack to the user).
    public class UFE_ScrollableMessageBox : Form
    {
        /// <summary>
        /// Result used when the form closes with Cancel without a Cancel button, mapped to the
        /// set's nearest answer: No for YesNo, OK for OK alone.
        /// </summary>
        private DialogResult m_cancelReplacement;

        public UFE_ScrollableMessageBox(string x_text, string x_caption, MessageBoxButtons x_buttons)
        {
            InitializeComponent();
            Text = x_caption;
            // The TextBox needs CRLF breaks. A bare "\n" becomes "\r\n", and an existing "\r\n",
            // which the first step turns into "\r\r\n", is restored.
            textBox.Text = x_text.Replace("\n", "\r\n").Replace("\r\r\n", "\r\n");
            textBox.DeselectAll();

            switch (x_buttons)
            {
                case MessageBoxButtons.OK:
                    m_cancelReplacement = DialogResult.OK;
                    ConfigButtons(DialogResult.OK, DialogResult.None, DialogResult.None);
                    break;
                case MessageBoxButtons.OKCancel:
                    m_cancelReplacement = DialogResult.Cancel;
                    ConfigButtons(DialogResult.OK, DialogResult.Cancel, DialogResult.None);
                    break;
                case MessageBoxButtons.YesNo:
                    m_cancelReplacement = DialogResult.No;
                    ConfigButtons(DialogResult.Yes, DialogResult.No, DialogResult.None);
                    break;
                case MessageBoxButtons.YesNoCancel:
                    m_cancelReplacement = DialogResult.Cancel;
                    ConfigButtons(DialogResult.Yes, DialogResult.No, DialogResult.Cancel);
                    break;
                case MessageBoxButtons.RetryCancel:
                    m_cancelReplacement = DialogResult.Cancel;
                    ConfigButtons(DialogResult.Retry, DialogResult.Cancel, DialogResult.None);
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    // Closing an Abort/Retry/Ignore box without a button counts as Ignore.
                    m_cancelReplacement = DialogResult.Ignore;
                    ConfigButtons(DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore);
                    break;
            }
        }

        public static DialogResult Show(String x_text, string x_caption, MessageBoxButtons x_buttons)
        {
            using (var l_f = new UFE_ScrollableMessageBox(x_text, x_caption, x_buttons))
            {
                return l_f.ShowDialog();
            }
        }

        private System.ComponentModel.IContainer components = null;

        private void ConfigButtons(DialogResult x_firstButton, DialogResult x_secondButton, DialogResult x_thirdButton)
        {
            // Cleared first, because ConfigButton sets them only for certain results.
            AcceptButton = null;
            CancelButton = null;

            var l_thirdButtonHasDlgResult = x_thirdButton == DialogResult.None ? 0 : 1;
            // Counts the optional second and third results, and buttons fill from the right. With
            // a count of 1 the first result goes in the middle, the second on the right, and the
            // left button is hidden.
            var l_buttonsCount = (x_secondButton == DialogResult.None ? 0 : 1) + l_thirdButtonHasDlgResult;

            if (l_buttonsCount == 2)
            {
                ConfigButton(btnLeft, x_firstButton);
            }
            else
            {
                ConfigButton(btnLeft, DialogResult.None);
            }

            if (l_buttonsCount == 1)
            {
                ConfigButton(btnMiddle, x_firstButton);
            }
            else if (l_thirdButtonHasDlgResult == 1)
            {
                ConfigButton(btnMiddle, x_secondButton);
            }
            else
            {
                ConfigButton(btnMiddle, DialogResult.None);
            }

            if (l_buttonsCount == 0)
            {
                ConfigButton(btnRight, x_firstButton);
            }
            else if (l_thirdButtonHasDlgResult == 0)
            {
                ConfigButton(btnRight, x_secondButton);
            }
            else
            {
                ConfigButton(btnRight, x_thirdButton);
            }
        }

        private void ConfigButton(Button x_btn, DialogResult x_dlgResult)
        {
            x_btn.Visible = true;
            // The caption is the enum name, such as "OK" or "Yes".
            x_btn.Text = x_dlgResult.ToString();
            x_btn.DialogResult = x_dlgResult;

            switch (x_dlgResult)
            {
                case DialogResult.None:
                    // A None result hides the button.
                    x_btn.Visible = false;
                    break;
                case DialogResult.OK:
                    // Enter presses OK, Retry or Yes; Escape presses Cancel or Ignore.
                    AcceptButton = x_btn;
                    break;
                case DialogResult.Cancel:
                    CancelButton = x_btn;
                    break;
                case DialogResult.Abort:
                    break;
                case DialogResult.Retry:
                    AcceptButton = x_btn;
                    break;
                case DialogResult.Ignore:
                    CancelButton = x_btn;
                    break;
                case DialogResult.Yes:
                    AcceptButton = x_btn;
                    break;
                case DialogResult.No:
                    break;
                default:
                    break;
            }
        }

        private void UFE_ScrollableMessageBox_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.Cancel)
            {
                // Turns a title-bar close or an Escape result into the answer chosen in the
                // constructor.
                DialogResult = m_cancelReplacement;
            }
        }

        private void btnLeft_Click(object sender, EventArgs e)
        {
            // Close ends the modal dialog; ShowDialog returns the DialogResult that the clicked
            // button set.
            Close();
        }

        private void btnMiddle_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnRight_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox = new System.Windows.Forms.TextBox();
            this.btnLeft = new System.Windows.Forms.Button();
            this.btnMiddle = new System.Windows.Forms.Button();
            this.btnRight = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox.Location = new System.Drawing.Point(12, 12);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox.Size = new System.Drawing.Size(440, 198);
            this.textBox.TabIndex = 3;
            // 
            // btnLeft
            // 
            this.btnLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLeft.Location = new System.Drawing.Point(215, 227);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(75, 23);
            this.btnLeft.TabIndex = 0;
            this.btnLeft.Text = "Left";
            this.btnLeft.UseVisualStyleBackColor = true;
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            // 
            // btnMiddle
            // 
            this.btnMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMiddle.Location = new System.Drawing.Point(296, 227);
            this.btnMiddle.Name = "btnMiddle";
            this.btnMiddle.Size = new System.Drawing.Size(75, 23);
            this.btnMiddle.TabIndex = 1;
            this.btnMiddle.Text = "Middle";
            this.btnMiddle.UseVisualStyleBackColor = true;
            this.btnMiddle.Click += new System.EventHandler(this.btnMiddle_Click);
            // 
            // btnRight
            // 
            this.btnRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRight.Location = new System.Drawing.Point(377, 227);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(75, 23);
            this.btnRight.TabIndex = 2;
            this.btnRight.Text = "Right";
            this.btnRight.UseVisualStyleBackColor = true;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // UFE_ScrollableMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 262);
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.btnMiddle);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.textBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(280, 200);
            this.Name = "UFE_ScrollableMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UFE_ScrollableMessageBox";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UFE_ScrollableMessageBox_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private TextBox textBox;
        private Button btnLeft;
        private Button btnMiddle;
        private Button btnRight;
    }

    public static class ProductIds
    {
        // ids are unique to the product (e.g. factory name)
        // indices are used to access respective version metadata
        public static readonly UFE_VersionIdentifierList Ids = new UFE_VersionIdentifierList();

        /// <summary>
        /// Indices 0, 1 and 2 follow the order of these fields; each entry is created with the
        /// shared list, its index, its id string and its description.
        /// </summary>
        public static UFE_VersionIdentifierList.VersionIdentifier v0 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 0, "JALVEVIK333_01", "Baby Mind FEB v1");
        public static UFE_VersionIdentifierList.VersionIdentifier v1 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 1, "JALVEVIK349_01", "VATA FEV v1");
        public static UFE_VersionIdentifierList.VersionIdentifier v2 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 2, "JALVEVIK342_01", "32-ch DRS4 ACQ Board v1");
    }
}
