using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace UFE_DramedorFrontEnd.Scripting
{
    using Thread = System.Threading.Thread;
    using File = System.IO.File;
    /// <summary>
    /// Shared state between the script thread and the UI: status, pause and sleep state, the
    /// timestamped log and the log file name.
    /// </summary>
    internal class UFE_ScriptSynchronization : UFE_IScriptSynchronization
    {
        #region Data and variables

        /// <summary>
        /// The script worker
        /// </summary>
        private readonly BackgroundWorker m_worker;

        /// <summary>
        /// The script's execution thread
        /// </summary>
        private Thread m_workerThread;

        /// <summary>
        /// The script log queue
        /// </summary>
        private readonly ConcurrentQueue<string> m_logQueue;

        /// <summary>
        /// The script's starting time
        /// </summary>
        private readonly DateTime m_startTime;

        /// <summary>
        /// Determines if a timestamp needs to be appended to the log
        /// </summary>
        private bool m_addTimestamp;

        /// <summary>
        /// The log's file name; is null if no log is to be saved.
        /// </summary>
        private string m_logFileName;
        #endregion

        /// <summary>
        /// The states of a script execution
        /// </summary>
        public enum ScriptStatus
        {
            Idle = 0,
            Compiling = 1,
            Running = 2,
            Sleeping = 3,
            SleepUntil = 4,
            Paused = 5,
            Aborted = 6,
        }

        #region Properties

        /// <summary>
        /// The status of the current script execution
        /// </summary>
        internal ScriptStatus Status { get; private set; }

        /// <summary>
        /// Determines if the execution is currently suspended
        /// (used by Pause())
        /// </summary>
        internal bool SuspendFlag { get; private set; }

        /// <summary>
        /// The sleeping timer;
        /// reset to 0 when the execution is not sleeping
        /// </summary>
        internal int SleepTimer { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// To be called by UFE_ScriptWindow.RunScript()
        /// </summary>
        /// <param name="x_worker">The script's parent worker</param>
        internal UFE_ScriptSynchronization(BackgroundWorker x_worker)
        {
            if (x_worker == null)
            {
                throw new ArgumentNullException("x_worker");
            }

            m_worker = x_worker;
            // Log timestamps are milliseconds since this moment.
            m_startTime = DateTime.UtcNow;
            m_logQueue = new ConcurrentQueue<string>();

            // Adds the date and time to the log
            AppendLogString(string.Format("Log created on {0}\n", m_startTime));
        }
        #endregion

        #region Script execution

        /// <summary>
        /// Appends the specified message to the log;
        /// a timestamp is inserted
        /// </summary>
        /// <param name="str">
        /// The string to append to the log.
        /// Each new line is automatically prepended by a timestamp.
        /// </param>
        internal void AppendLogString(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Appends a new timestamp on a new line if needed
                if (m_addTimestamp)
                {
                    // A timestamp held back from an earlier trailing newline is written only now,
                    // so it reflects when the next text arrives.
                    long elapsedMs = (long)(DateTime.UtcNow - m_startTime).TotalMilliseconds;
                    m_logQueue.Enqueue(
                        string.Format("\n>> {0} >> ", elapsedMs.ToString("d8")));
                }

                m_addTimestamp = false;

                // Replaces all '\r' by ""
                str = str.Replace("\r", "");

                // Replaces '\n' by "\n>> [timestamp] >> " in the log;
                // the final '\n' is stored in UFE_Console.ConsoleWriteLine().
                if (str.Contains('\n'))
                {
                    // A trailing newline is removed and put off through m_addTimestamp, so the log
                    // never ends with an empty timestamp prefix.
                    if (str.EndsWith("\n"))
                    {
                        m_addTimestamp = true;
                        str = str.Substring(0, str.Length - 1);
                    }
                    // Each newline inside the string gets the same timestamp. For example, 1234 ms
                    // gives "\n>> 00001234 >> ".
                    long elapsedMs = (long)(DateTime.UtcNow - m_startTime).TotalMilliseconds;
                    str = str.Replace(
                        "\n",
                        string.Format("\n>> {0} >> ", elapsedMs.ToString("d8")));
                }

                m_logQueue.Enqueue(str);
            }
        }

        /// <summary>
        /// Resumes the script execution
        /// </summary>
        internal void ResumeExecution()
        {
            SuspendFlag = false;
        }

        /// <summary>
        /// Aborts the script execution;
        /// a message is displayed in the output
        /// </summary>
        internal void AbortExecution()
        {
            // This guard keeps repeated cancel checks from printing twice or aborting twice.
            if (Status != ScriptStatus.Aborted)
            {
                Console.WriteLine("Script's execution aborted by user");
                Status = ScriptStatus.Aborted;
                // Aborting the thread that runs RunScript raises ThreadAbortException there, which
                // RunScript catches and resets.
                m_workerThread.Abort();
            }
        }

        /// <summary>
        /// Changes the synchronization's state when a dialog is shown/hidden
        /// </summary>
        /// <param name="x_isShowing">
        /// Determines if a dialog is being shown/hidden.
        /// </param>
        internal void ShowingDialog(bool x_isShowing)
        {
            if (Status != ScriptStatus.Aborted)
            {
                // A dialog shown after an abort does not put the status back to Running.
                Status = x_isShowing ? ScriptStatus.Paused : ScriptStatus.Running;
            }
        }

        private string FlushLog()
        {
            var sb = new StringBuilder();
            string line;
            while (m_logQueue.TryDequeue(out line))
            {
                sb.Append(line);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread: it compiles the script file wrapped in a
        /// generated class, runs it, waits for the acquisition to finish, and always stops the
        /// acquisition and saves the log.
        /// </summary>
        internal static void RunScript(UFE_ScriptWindow x_scriptWindow, BackgroundWorker x_worker)
        {
            if (x_scriptWindow == null)
            {
                throw new ArgumentNullException("x_scriptWindow");
            }

            if (x_worker == null)
            {
                throw new ArgumentNullException("x_worker");
            }

            const string separator = "------------------------------------------------------------------------";

            // The script class's method name, used to parse the exception
            string scriptMethName = String.Empty;

            // Worker thread; used to abort the execution of scripts
            x_scriptWindow.ScriptSync.m_workerThread = Thread.CurrentThread;

            #region Preparation

            Console.WriteLine(separator);
            Console.WriteLine("Running batch file: " + x_scriptWindow.ScriptFileName);

            // Status
            x_scriptWindow.ScriptSync.Status = ScriptStatus.Compiling;

            // Retrieves the the MainForm implementation
            var mainFormType = Assembly.GetEntryAssembly().GetTypes()
                .FirstOrDefault(t => typeof(UFE_MainFormBase).IsAssignableFrom(t));

            if (mainFormType == null)
            {
                x_scriptWindow.ScriptSync.Status = ScriptStatus.Idle;
                Console.WriteLine(String.Format(
                    "Error, couldn't find the implementation of {0}!",
                    typeof (UFE_MainFormBase).Name));
                return;
            }

            // Loads the script
            string script = null;
            try
            {
                script = File.ReadAllText(x_scriptWindow.ScriptFileName);
            }
            catch (Exception e)
            {
                x_scriptWindow.ScriptSync.Status = ScriptStatus.Idle;
                Console.WriteLine("Error reading batch file!");
                Console.WriteLine(e.Message);
                return;
            }

            if (String.IsNullOrWhiteSpace(script))
            {
                x_scriptWindow.ScriptSync.Status = ScriptStatus.Idle;
                Console.WriteLine("Empty batch file!");
                return;
            }
            #endregion

            try
            {
                // The call will be wrapped in a try/catch statement
                try
                {
                    #region Compilation

                    using (var l_compiler = new CSharpCodeProvider())
                    {
                        // Compiles the script assembly
                        // (a function will then be called using reflection)
                        var l_params = new CompilerParameters();
                        l_params.GenerateInMemory = true;
                        l_params.IncludeDebugInformation = true;
                        l_params.ReferencedAssemblies.Add("System.dll");
                        l_params.ReferencedAssemblies.Add("System.Windows.Forms.dll");
                        // CodeBase is a URI; UriBuilder.Path turns it into the file path the
                        // compiler needs for the reference.
                        var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                        l_params.ReferencedAssemblies.Add(uri.Path);
                        uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                        l_params.ReferencedAssemblies.Add(uri.Path);

                        // Adds a random class name to avoid loading issues
                        var l_random = new Random();
                        // A new 30-letter name for each run keeps the generated types apart across
                        // compiles in the same AppDomain.
                        var l_cName = new string(Enumerable.Repeat("abcdefghijklmnopqrstuzwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", 30)
                          .Select(s => s[l_random.Next(s.Length)]).ToArray());

                        // Adds usings (namespaces) and a namespace
                        string l_cName_base = l_compiler.GetTypeOutput(new CodeTypeReference(typeof(UFE_ScriptEnvironment)));
                        string l_cType_iSync = l_compiler.GetTypeOutput(new CodeTypeReference(typeof(UFE_IScriptSynchronization)));
                        string l_cType_iDialogs = l_compiler.GetTypeOutput(new CodeTypeReference(typeof(UFE_IScriptDialogs)));
                        string l_cType_form = l_compiler.GetTypeOutput(new CodeTypeReference(mainFormType));
                        string l_usings =
                          "using System; using System.Collections.Generic; using System.Text; using System.IO; " +
                          String.Format(" using SendMode = {0};",
                          l_compiler.GetTypeOutput(new CodeTypeReference(typeof(UFE_MainFormBase.SendMode)))
                          );

                        // Adds the derived script environment class
                        script =
                          l_usings +
                          String.Format(" public class {0} : {1} ", l_cName, l_cName_base) + "{" +
                          String.Format(" public {0}({1} m, {2} s, {3} d) : base(s, d) {{ MainForm = m; }}", l_cName, l_cType_form, l_cType_iSync, l_cType_iDialogs) +
                          String.Format(" public readonly {0} MainForm;", l_cType_form) +
                          String.Format(" public void Run() {{ \n {0} \n }}", script) +
                          "}";

                        Console.WriteLine("Compiling...");
                        var l_results = l_compiler.CompileAssemblyFromSource(l_params, script);
                        // Warnings alone, such as an unused variable, do not stop the script.
                        if (l_results.Errors.HasErrors)
                        {
                            // Errror(s) occured
                            x_scriptWindow.ScriptSync.Status = ScriptStatus.Idle;
                            Console.WriteLine("Compilation error!");
                            foreach (CompilerError err in l_results.Errors)
                            {
                                Console.WriteLine(String.Format(
                                    "At ({0}, {1}): {4} {2} : {3}",
                                    err.Line - 1, err.Column, err.ErrorNumber, err.ErrorText, err.IsWarning ? "warning" : "error"));
                            }
                            return;
                        }

                        // The code has been compiled successfully
                        // => Runs the script

                        x_scriptWindow.ScriptSync.Status = ScriptStatus.Running;

                        Console.WriteLine("Compilation was successful, starting script...");
                        Console.WriteLine(separator);

                        // Determines if the script has already been cancelled
                        if (x_worker.CancellationPending)
                        {
                            // A cancel that arrived during compilation aborts here, before
                            // anything runs.
                            x_scriptWindow.ScriptSync.AbortExecution();
                        }

                        #endregion

                        // Assumes the called assembly has the same file path as the caller
                        Directory.SetCurrentDirectory(Path.GetDirectoryName(x_scriptWindow.ScriptFileName));

                        // Resets the UI's settings
                        x_scriptWindow.MainForm.ResetSettings();

                        // Gets a function pointer
                        Type t = l_results.CompiledAssembly.GetType(l_cName);
                        var l_dialogCallback = new UFE_ScriptDialogs(x_scriptWindow);
                        var l_myObj = Activator.CreateInstance(t, x_scriptWindow.MainForm, x_scriptWindow.ScriptSync, l_dialogCallback) as UFE_ScriptEnvironment;
                        var l_methInfos = t.GetMethod("Run");
                        scriptMethName = t.Name + "." + l_methInfos.Name;

                        // Executes the script
                        l_methInfos.Invoke(l_myObj, null);

                        // Waits until the acquisition is done
                        x_scriptWindow.ScriptSync.Status = ScriptStatus.Running;
                        // The run counts as finished only when data transfer stops, and cancel is
                        // checked every 50 ms while waiting.
                        x_scriptWindow.ScriptSync.SleepUntil(() => !x_scriptWindow.MainForm.IsTransferingData, false);
                        Thread.Sleep(10);
                        x_scriptWindow.MainForm.UpdateFormFromConfig();

                        Console.WriteLine(separator);
                        Console.WriteLine("Done running script");
                    }
                }
                catch (ThreadAbortException)
                {
                    // Cancellation signal
                    Thread.ResetAbort();
                    Console.WriteLine(separator);
                    Console.WriteLine("Script aborted!");
                }
                catch (TargetInvocationException e)
                {
                    // Handles exceptions from the inner script
                    Console.WriteLine(separator);
                    // Reflection wraps script exceptions, so the inner exception is the one
                    // reported.
                    WriteException(e.InnerException, x_scriptWindow.ScriptFileName, scriptMethName);
                }
                catch (Exception e)
                {
                    // Catches all other exceptions from RunScript()
                    Console.WriteLine(separator);
                    WriteException(e, x_scriptWindow.ScriptFileName, scriptMethName);
                }
            }
            finally
            {
                #region Cleaning up
                if (x_scriptWindow?.MainForm?.IsTransferingData == true)
                {
                    Console.WriteLine("Stopping acquisition...");
                    x_scriptWindow.MainForm.StopAcquisition();
                }

                // Sets the final script state
                x_scriptWindow.ScriptSync.Status = ScriptStatus.Idle;

                // Saves any remaining log text
                if (x_scriptWindow?.ScriptSync != null)
                {
                    string logFileName = x_scriptWindow.ScriptSync.LogFileName;
                    if (!String.IsNullOrWhiteSpace(logFileName))
                    {
                        try
                        {
                            File.WriteAllLines(
                                logFileName,
                                x_scriptWindow.ScriptSync.FlushLog().Split(new[] { '\n' }),
                                Encoding.UTF8);
                            Console.WriteLine("Log saved in: " + logFileName);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(
                                x_scriptWindow,
                                "Failed to save log file!\r\n" + e.Message,
                                "Log error");
                        }
                    }
                }

                Console.WriteLine(separator);
                #endregion
            }
        }

        /// <summary>
        /// Writes an exception's information in the output
        /// </summary>
        /// <param name="x_exception">The exception object</param>
        /// <param name="x_scriptFileName">
        /// The name of the script's file; used to override the line numbers
        /// </param>
        /// <param name="x_scriptMethName">
        /// The name of the script class's method
        /// (i.e. MyScriptClass.Run); it is used to find the line number from the exception's stack trace.
        /// </param>
        private static void WriteException(Exception x_exception, string x_scriptFileName, string x_scriptMethName)
        {
            string stackTrace = x_exception.StackTrace;

            // A line number relative to the script class is automatically added by the C# compiler;
            // the code below uses the index of the respective stack trace's line to override the original issues' line numbers.
            int methIndex = stackTrace.IndexOf(x_scriptMethName);
            if (methIndex >= 0)
            {
                int lineNumber = 0;
                int lineIndex = stackTrace.IndexOf(".cs:", methIndex + x_scriptMethName.Length);
                if (lineIndex > 0)
                {
                    lineIndex = stackTrace.IndexOfAny(new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }, lineIndex);
                    // TryParse of the whole rest of the string fails if there is text after the
                    // digits, and lineNumber then stays 0.
                    int.TryParse(stackTrace.Substring(lineIndex), out lineNumber);
                }

                // Up to the end of the line
                bool french = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant() == "fr";
                string lineString = french ? "ligne" : "line";
                stackTrace =
                    stackTrace.Substring(0, methIndex) +
                    String.Format("{0}: {1} {2}", x_scriptFileName, lineString, lineNumber - 1);
            }

            
            Console.WriteLine("An error occurred!");
            // The stack trace seems to skip the exception's message sometimes..
            Console.WriteLine(stackTrace + "\r\n\r\n" +
                "Exception '" + x_exception.Message + "' thrown by " + x_exception.Source);
        }
        #endregion

        #region UFE_IScriptSynchronization

        /// <summary>
        /// The log's file name; is null if no log is to be saved
        /// </summary>
        public string LogFileName
        {
            get { return m_logFileName; }
            set
            {
                // Blank or whitespace gives null, which turns off saving the log.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // Automatically builds a log file name when x_path is a directory
                    if (Directory.Exists(value))
                    {
                        value = Path.Combine(value, "log");
                    }

                    // Fixes the file extension
                    string fileExt = Path.GetExtension(value);
                    if (String.IsNullOrEmpty(fileExt))
                    {
                        fileExt = ".txt";
                    }

                    // Appends the date and time
                    string fileName = Path.GetFileNameWithoutExtension(value);
                    // The local date and time string is added so each run gets its own file;
                    // characters such as '/' and ':' are replaced below.
                    fileName += "_" + DateTime.Now.ToString().Replace(' ', '_');

                    string fileDir = Path.GetDirectoryName(value);

                    // Invalid characters must not appear in the file name
                    foreach (char chr in Path.GetInvalidPathChars())
                    {
                        fileDir = fileDir.Replace(chr, '-');
                    }
                    foreach (char chr in Path.GetInvalidFileNameChars())
                    {
                        fileName = fileName.Replace(chr, '-');
                    }

                    // Final full path to the log file
                    value = Path.Combine(fileDir, fileName) + fileExt;
                }
                else
                {
                    value = null;
                }

                m_logFileName = value;
            }
        }

        /// <summary>
        /// Script's sleeping function;
        /// abortion signal will be checked every 50 ms
        /// </summary>
        /// <param name="x_milliSeconds">Time to wait, in milliseconds</param>
        /// <param name="x_verbose">Indicates if text will be printed to the console</param>
        public void Sleep(int x_milliSeconds, bool x_verbose = false)
        {
            if (x_verbose)
            {
                Console.WriteLine(String.Format("Sleeping for {0} ms", x_milliSeconds));
            }

            Status = ScriptStatus.Sleeping;
            SleepTimer = x_milliSeconds;

            const int checkInterval = 50;
            // The wait is cut into 50 ms steps so a cancel takes effect within about one step. 120
            // ms, for example, becomes 50 + 50 + 20.
            while (SleepTimer > checkInterval)
            {
                // Cancellation signal received?
                CheckPendingCancel();

                // Sleep
                Thread.Sleep(checkInterval);
                SleepTimer -= checkInterval;
            }

            // Last check for cancellation signal
            CheckPendingCancel();

            // Last chunk of sleeping
            Thread.Sleep(SleepTimer);
            SleepTimer = 0;

            Status = ScriptStatus.Running;
            if (x_verbose)
            {
                Console.WriteLine("Execution resumed");
            }
        }

        /// <summary>
        /// Waits until the specified predicate returns true or a cancellation
        /// signal is received (it checks for cancellation every 50 ms).
        /// </summary>
        /// <param name="x_predicate">
        /// The condition to wait for.
        /// </param>
        /// <param name="x_verbose">Indicates if text will be printed to the console</param>
        public void SleepUntil(Func<bool> x_predicate, bool x_verbose = false)
        {
            if (x_predicate == null)
            {
                throw new ArgumentNullException("x_predicate");
            }

            if (x_verbose)
            {
                Console.WriteLine("Execution suspended");
            }

            Status = ScriptStatus.SleepUntil;

            // Cancellation signal received?
            CheckPendingCancel();

            const int checkInterval = 50;
            // The predicate is called on the script thread at least once, with a check at least
            // every 50 ms.
            while (!x_predicate())
            {
                // Sleep
                Thread.Sleep(checkInterval);

                // Cancellation signal received?
                CheckPendingCancel();
            }

            Status = ScriptStatus.Running;
            if (x_verbose)
            {
                Console.WriteLine("Execution resumed");
            }
        }

        /// <summary>
        /// Pauses execution until Resume() is invoked
        /// </summary>
        /// <param name="x_verbose">Indicates if text will be printed to the console</param>
        public void Pause(bool x_verbose = false)
        {
            if (x_verbose)
            {
                Console.WriteLine("Execution suspended");
            }

            Status = ScriptStatus.Paused;
            SuspendFlag = true;

            // Suspends execution until Resume() is invoked
            const int checkInterval = 100;
            // ResumeExecution, called from another thread, clears the flag; the loop sees it on
            // its next 100 ms check.
            while (SuspendFlag)
            {
                // Cancellation signal received?
                CheckPendingCancel();

                // Sleep
                Thread.Sleep(checkInterval);
            }

            // Cancellation signal received?
            CheckPendingCancel();

            Status = ScriptStatus.Running;
            if (x_verbose)
            {
                Console.WriteLine("Execution resumed");
            }
        }

        /// <summary>
        /// Checks if a cancellation signal was received.
        /// </summary>
        /// <returns>True if a cancellation signal was received, false otherwise.</returns>
        public bool CheckPendingCancel()
        {
            // AbortExecution aborts the current thread when called on the script thread, so the
            // return value is only seen when the cancel is already handled or no cancel is
            // pending.
            bool isCanceled = m_worker.CancellationPending;
            if (isCanceled)
            {
                AbortExecution();
            }
            return isCanceled;
        }
        #endregion
    }
}
