using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AFE_JalbeniaFrontEnd.src;

namespace AFE.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does, on a UI thread of its own, and hands its main
    /// window to a test. Running the program's entry point also makes it the entry assembly, as the
    /// app config file and the script runner expect.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public static readonly string ExePath = typeof(AFE_main).Assembly.Location;
        public AFE_main Form { get; private set; }
        private readonly Thread m_uiThread;

        public AppHarness()
        {
            m_uiThread = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(ExePath));
            m_uiThread.SetApartmentState(ApartmentState.STA);
            m_uiThread.IsBackground = true;
            m_uiThread.Start();
            WaitFor(() => Application.OpenForms.OfType<AFE_main>().FirstOrDefault(f => f.IsHandleCreated && f.Visible) != null, 20000);
            Form = Application.OpenForms.OfType<AFE_main>().First();
        }

        /// <summary> Runs x_action on the window's thread and returns its result. </summary>
        public T Ui<T>(Func<T> x_func) { return (T)Form.Invoke(x_func); }
        public void Ui(Action x_action) { Form.Invoke(x_action); }

        /// <summary>
        /// Starts x_action on the window's thread without waiting, then answers the first message
        /// box it opens with x_answer and returns the box's text (null when none opens).
        /// </summary>
        public string AnswerMessageBox(Action x_action, DialogResult x_answer, int x_msTimeout = 5000)
        {
            var l_done = Form.BeginInvoke(x_action);
            Form l_box = null;
            WaitFor(() => l_done.IsCompleted || (l_box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f != Form))) != null, x_msTimeout);
            if (l_box == null)
                return null;
            // Mono's message box draws its text itself and keeps it in a field of its own.
            string l_text = Ui(() => string.Join("\n", l_box.Controls.Cast<Control>().Select(c => c.Text)
                .Concat(l_box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(l_box)))) + "\n" + l_box.Text);
            Ui(() => { l_box.DialogResult = x_answer; });
            WaitFor(() => l_done.IsCompleted, x_msTimeout);
            return l_text;
        }

        public static void WaitFor(Func<bool> x_condition, int x_msTimeout)
        {
            var l_end = DateTime.Now.AddMilliseconds(x_msTimeout);
            while (!x_condition())
            {
                if (DateTime.Now > l_end)
                    throw new TimeoutException("Condition not reached in time");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            try { Ui(() => Form.Close()); } catch (ObjectDisposedException) { }
            m_uiThread.Join(10000);
        }

        public static string TempDir()
        {
            string l_dir = Path.Combine(Path.GetTempPath(), "afe-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_dir);
            return l_dir;
        }
    }
}
