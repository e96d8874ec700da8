using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AFE_JalbeniaFrontEnd.src;

namespace AFE.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does and hands its main window to a test. Running the
    /// program's entry point also makes it the entry assembly, as the app config file and the script
    /// runner expect. Every run uses the same UI thread, and Mono's WindowsFormsSynchronizationContext
    /// (BackgroundWorker events, for one), which posts through one control made by the first thread
    /// that used it, is given a control of this run.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public static readonly string ExePath = typeof(AFE_main).Assembly.Location;
        private static readonly BlockingCollection<bool> s_runs = new BlockingCollection<bool>();
        private static Thread s_uiThread;
        public AFE_main Form { get; private set; }

        public AppHarness()
        {
            lock (s_runs)
            {
                if (s_uiThread == null)
                {
                    s_uiThread = new Thread(() => { foreach (bool l_run in s_runs.GetConsumingEnumerable()) AppDomain.CurrentDomain.ExecuteAssembly(ExePath); });
                    s_uiThread.SetApartmentState(ApartmentState.STA);
                    s_uiThread.IsBackground = true;
                    s_uiThread.Start();
                }
            }
            s_runs.Add(true);
            // Invoke runs on the caller's thread until the window knows its own thread.
            WaitFor(() => (Form = Application.OpenForms.OfType<AFE_main>().FirstOrDefault(f => f.IsHandleCreated && f.Visible && f.InvokeRequired)) != null, 20000);
            // The control's window does not outlive the previous run's message loop.
            Ui(() =>
            {
                var l_control = new Control();
                IntPtr l_handle = l_control.Handle;

                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, l_control);
            });
        }

        /// <summary> Runs x_action on the window's thread and returns its result. </summary>
        public T Ui<T>(Func<T> x_func) { return (T)Form.Invoke(x_func); }
        public void Ui(Action x_action) { Form.Invoke(x_action); }

        private readonly HashSet<Form> m_answered = new HashSet<Form>();

        /// <summary>
        /// Starts x_action on the window's thread and answers the modal windows it opens, in order:
        /// a file dialog gets the path given, a message box the DialogResult named. Returns the text
        /// of each window answered, once x_action has returned.
        /// </summary>
        public List<string> Drive(Action x_action, params string[] x_answers)
        {
            var l_done = Form.BeginInvoke(x_action);
            var l_texts = x_answers.Select(Answer).ToList();
            WaitFor(() => l_done.IsCompleted, 60000);
            return l_texts;
        }

        /// <summary> Waits for the next modal window and answers it (see Drive). </summary>
        public string Answer(string x_answer)
        {
            Form l_modal = null;
            WaitFor(() => (l_modal = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !m_answered.Contains(f)))) != null, 30000);
            m_answered.Add(l_modal);
            string l_text = Ui(() => TextOf(l_modal));
            Ui(() =>
            {
                var l_name = l_modal.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (l_name == null)
                    l_modal.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), x_answer);
                else
                {
                    l_name.Text = x_answer;
                    l_modal.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                }
            });
            WaitFor(() => Ui(() => l_modal.IsDisposed || !l_modal.Visible), 10000);
            return l_text;
        }

        /// <summary> The texts a window shows, with those Mono's message box keeps in fields. </summary>
        public static string TextOf(Control x_window)
        {
            return string.Join("\n", x_window.Controls.Cast<Control>().Select(c => TextOf(c) + "\n" + c.Text)
                .Concat(x_window.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(x_window))))
                + "\n" + x_window.Text;
        }

        public T Find<T>(string x_name) where T : Control
        {
            return Ui(() => (T)Form.Controls.Find(x_name, true)[0]);
        }

        public MenuItem MenuItem(string x_menu, string x_item)
        {
            return Ui(() => Form.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == x_menu)
                .MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "").StartsWith(x_item)));
        }

        public List<string> ClickMenu(string x_menu, string x_item, params string[] x_answers)
        {
            var l_item = MenuItem(x_menu, x_item);
            return Drive(() => l_item.PerformClick(), x_answers);
        }

        public static void WaitFor(Func<bool> x_condition, int x_msTimeout, Func<string> x_state = null)
        {
            var l_end = DateTime.Now.AddMilliseconds(x_msTimeout);
            while (!x_condition())
            {
                if (DateTime.Now > l_end)
                    throw new TimeoutException("Condition not reached in time" + (x_state == null ? "" : ": " + x_state()));
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Ui(() => Form.Close());
            WaitFor(() => Form.IsDisposed, 10000);
        }

        public static string TempDir()
        {
            string l_dir = Path.Combine(Path.GetTempPath(), "afe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_dir);
            return l_dir;
        }
    }
}
