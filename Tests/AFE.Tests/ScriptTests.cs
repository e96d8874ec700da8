/*
 * Runs C# scripts through the main window's Scripts menu and checks what they print, what they
 * change in the config, and how compile and run errors appear in the script window. Also probes
 * the dotted variable paths shared by scripts and the form. RunScript writes the script, posts the
 * menu click, answers the file prompt, waits for the script window to show the expected end text
 * and its Close button, then closes it. The posted click completes only after that close.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UFE_DramedorFrontEnd.Config;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Scripts run from the window's menu, and the variable paths they use. </summary>
    public class ScriptTests
    {
        readonly string m_dir = AppHarness.TempDir();

        /// <summary> Runs a script from Scripts > Run script... and returns what its window shows. </summary>
        string RunScript(AppHarness x_app, string x_name, string x_code, string x_end)
        {
            string l_file = Path.Combine(m_dir, x_name);
            File.WriteAllText(l_file, x_code);
            var l_item = x_app.MenuItem("Scripts", "Run script");
            // The click is posted and not run here: its handler completes only once the script
            // window is closed, as the last wait shows, and this thread must meanwhile answer the
            // file prompt and poll.
            var l_done = x_app.Form.BeginInvoke(new Action(() => l_item.PerformClick()));
            x_app.Answer(l_file);
            Form l_window = null;
            // The window is found by its type name among the open forms and has up to 10 seconds
            // to appear.
            AppHarness.WaitFor(() => (l_window = x_app.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "UFE_ScriptWindow"))) != null, 10000);
            string l_text = null;
            Button l_close = null;
            // The window can be closed once its script has ended and shows its Close button.
            AppHarness.WaitFor(() => (l_text = x_app.Ui(() => AppHarness.TextOf(l_window))).Contains(x_end)
                && (l_close = x_app.Ui(() => l_window.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Close" && b.Visible))) != null, 60000, () => l_text);
            // l_text keeps the window's text from the last poll, so it holds the end text once the
            // wait succeeds; the script gets up to 60 seconds.
            x_app.Ui(() => l_close.PerformClick());
            // The posted click ends only after the window has closed.
            AppHarness.WaitFor(() => l_done.IsCompleted, 10000);
            return l_text;
        }

        [Fact]
        public void ScriptSetsTheConfigAndDrivesTheBoard()
        {
            using (var l_app = new AppHarness())
            {
                // start.xml is a copy of the starting config that the script opens and later
                // overwrites.
                Assert.True(l_app.Form.SaveConfigFile(Path.Combine(m_dir, "start.xml")));
                string l_text = RunScript(l_app, "board.cs",
                    "MainForm.OpenConfigFile(\"start.xml\");\n" +
                    "MainForm.SetVariable(\"asics.asic2.channels[9].HG_Gain\", 21);\n" +
                    "MainForm.SetVariable(\"board.directparam.GlobalTrigEn\", true);\n" +
                    "MainForm.SetVariable(\"asics.asic0.channels[3].HG_Gain\", 22);\n" +
                    "MainForm.SaveConfigFile();\n" +
                    "MainForm.BoardConfigure();\n" +
                    "MainForm.SetDirectParameters();\n" +
                    "MainForm.ReadStatus();\n" +
                    "Console.WriteLine(\"Gain = \" + MainForm.GetByteVariable(\"asics.asic2.channels[9].HG_Gain\"));\n" +
                    "Console.WriteLine(\"Status = \" + MainForm.GetBoolVariable(\"board.statusparam.GlobalTrigEn\"));\n",
                    "Done running script");
                // The gain read back is the value set before the save and board calls.
                Assert.Contains("Gain = 21", l_text);
                // The status read after SetDirectParameters reports the trigger enable the direct
                // parameters carried.
                Assert.Contains("Status = True", l_text);
                // BoardConfigure in the script marks the config as sent.
                Assert.True(l_app.Form.IsConfigSent);
                // The script just run heads the Recent list.
                Assert.Contains(Path.Combine(m_dir, "board.cs"), l_app.Ui(() => l_app.MenuItem("Scripts", "Recent").MenuItems[0].Text));
                // Saved with no name, the file opened holds what the script set.
                Assert.True(l_app.Form.OpenConfigFile(Path.Combine(m_dir, "start.xml")));
                Assert.Equal(22, l_app.Form.GetByteVariable("asics.asic0.channels[3].HG_Gain"));
            }
        }

        [Fact]
        public void ScriptErrorsAreReportedInItsWindow()
        {
            using (var l_app = new AppHarness())
            {
                string l_text = RunScript(l_app, "syntax.cs", "Console.WriteLine(1);\nint x = ;\n", "Compilation error!");
                Assert.Contains("At (2, ", l_text);

                // A warning alone is no error: the script runs.
                l_text = RunScript(l_app, "warning.cs", "int unused = 1;\nConsole.WriteLine(\"Ran\");\n", "Done running script");
                Assert.Contains("Ran", l_text);

                // An unknown field fails at run time, after the script has compiled.
                l_text = RunScript(l_app, "missing.cs", "MainForm.SetVariable(\"asics.asic0.channels[3].Nope\", 1);\n", "An error occurred!");
                Assert.Contains("Variable 'Nope' not found in config", l_text);
            }
        }

        [Fact]
        public void VariablePathsAreCheckedStepByStep()
        {
            using (var l_app = new AppHarness())
            {
                // Each path breaks one step: channels without an index, an index on asic0, index
                // 32 past the last channel, a path ending on a structure, a write to a status
                // field.
                Assert.Contains("require an index", Assert.Throws<ArgumentException>(() => l_app.Form.GetByteVariable("asics.asic0.channels.HG_Gain")).Message);
                Assert.Contains("can't be indexed", Assert.Throws<ArgumentException>(() => l_app.Form.GetByteVariable("asics.asic0[1].channels[0].HG_Gain")).Message);
                Assert.Contains("not found in config", Assert.Throws<ArgumentException>(() => l_app.Form.GetByteVariable("asics.asic0.channels[32].HG_Gain")).Message);
                Assert.Contains("doesn't return a variable", Assert.Throws<ArgumentException>(() => l_app.Form.GetByteVariable("asics.asic0.channels[3]")).Message);
                Assert.Contains("is read-only", Assert.Throws<ArgumentException>(() => l_app.Form.SetVariable("board.statusparam.HvOn", true)).Message);
                // Case and the spaces around the dots are ignored, so the path resolves to HG_Gain
                // and fails only on its type.
                Assert.Contains("is not of Byte type", Assert.Throws<ConfigException>(() => l_app.Form.GetBoolVariable("ASICS .Asic0. Channels[3].hg_gain")).Message);
                // 0 is below this field's range; ExportsFollowTheConfig stores 4321 into the same
                // field.
                Assert.Contains("Out of range", Assert.Throws<ConfigException>(() => l_app.Form.SetVariable("fpga.globalcontrol.L1HoldHG_Delay", 0)).Message);
            }
        }
    }
}
