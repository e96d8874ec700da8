/*
 * Tests config new, open and save through the main window, plus the read rules of AFE_FEBconfig
 * used directly. Tab edits are saved to XML and JSON, cleared by NewConfig and read back. The
 * recent-files menu is checked again from a later window. Unsaved edits add a "*" to lblFileName
 * and trigger a save prompt whose Yes, No and Cancel answers are each followed. For files, tests
 * cover an out-of-range entry, a missing entry in XML and JSON, and a version 1.0 file that must
 * be migrated. Message boxes and the save dialog are answered through Drive.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AFE_JalbeniaFrontEnd.src;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Config new/open/save through the main window, and the file rules they rest on. </summary>
    public class ConfigFileTests
    {
        /// <summary>
        /// The tab's txtHG_Gain_CH3 box edits this variable.
        /// </summary>
        const string Gain = "asics.asic0.channels[3].HG_Gain";

        static string Label(AppHarness x_app)
        {
            // The label ends in "*" while the config has unsaved edits.
            return x_app.Find<Label>("lblFileName").Text;
        }

        static string[] RecentFiles(AppHarness x_app)
        {
            // Item texts of the first top menu's submenu whose text contains "Recent".
            return x_app.Ui(() => x_app.Form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>()
                .First(m => m.Text.Contains("Recent")).MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
        }

        [Fact]
        public void TabEditSurvivesSaveNewAndOpenInBothFormats()
        {
            string l_dir = AppHarness.TempDir();
            string l_xml = Path.Combine(l_dir, "a.xml"), l_json = Path.Combine(l_dir, "b.json");
            using (var l_app = new AppHarness())
            {
                var l_box = l_app.Find<TextBox>("txtHG_Gain_CH3");
                var l_timeConstant = l_app.Find<TextBox>("txtHG_SH_TimeConstant");
                l_app.Ui(() =>
                {
                    l_box.Text = "42";
                    // An associated time constant of 4 sets the FPGA hold delay to 40, which an
                    // FPGA ASIC switch keeps.
                    l_app.Find<CheckBox>("chkAssociate").Checked = true;
                    l_timeConstant.Text = "4";
                    // Raises Validating as leaving the box would; setting Text alone does not
                    // raise it.
                    typeof(Control).GetMethod("OnValidating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(l_timeConstant, new object[] { new CancelEventArgs() });
                    l_app.Find<ComboBox>("cbFPGAAsicNum").SelectedIndex = 1;
                });
                Assert.True(l_app.Form.SaveConfigFile(l_xml));
                Assert.True(l_app.Form.SaveConfigFile(l_json));
                Assert.Contains("b.json", Label(l_app));
                // After a save the label names the last file written and loses its "*".
                Assert.DoesNotContain("*", Label(l_app));

                foreach (var l_file in new[] { l_xml, l_json })
                {
                    // NewConfig must reset the box to 0, so the value read next can only come from
                    // the file.
                    l_app.Form.NewConfig();
                    Assert.Equal("0", l_app.Ui(() => l_box.Text));
                    Assert.True(l_app.Form.OpenConfigFile(l_file));
                    Assert.Equal("42", l_app.Ui(() => l_box.Text));
                    Assert.Equal(42, l_app.Form.GetByteVariable(Gain));
                    // The hold delay of 40, from time constant 4, is read back from both formats.
                    Assert.Equal(40, l_app.Form.GetUInt16Variable("fpga.globalcontrol.L1HoldHG_Delay"));
                }
            }
            using (var l_app = new AppHarness())
                Assert.Equal(new[] { l_json, l_xml }, RecentFiles(l_app).Take(2));
        }

        [Fact]
        public void UnsavedEditShowsAndIsOfferedForSavingFirst()
        {
            using (var l_app = new AppHarness())
            {
                l_app.Form.SetVariable(Gain, 7);
                l_app.Form.UpdateFormFromConfig();
                Assert.EndsWith("*", Label(l_app));

                // Cancel aborts the open, so "x.xml" is never read and the edited value 7 remains.
                var l_boxes = l_app.Drive(() => l_app.Form.OpenConfigFile("x.xml"), "Cancel");
                Assert.Contains("save it first", l_boxes[0]);
                Assert.Equal(7, l_app.Form.GetByteVariable(Gain));

                // Yes saves what the tab shows: 17 typed over the 7 that the config holds.
                string l_file = Path.Combine(AppHarness.TempDir(), "first.xml");
                var l_box = l_app.Find<TextBox>("txtHG_Gain_CH3");
                l_app.Ui(() => l_box.Text = "17");
                // Yes opens a save dialog, answered with l_file. The value saved is the 17 typed
                // into the tab, not the 7 held in the config.
                l_app.Drive(() => l_app.Form.NewConfig(), "Yes", l_file);
                Assert.True(l_app.Form.OpenConfigFile(l_file));
                Assert.Equal(17, l_app.Form.GetByteVariable(Gain));

                l_app.Form.SetVariable(Gain, 7);
                l_app.Form.UpdateFormFromConfig();
                // No discards the edit: the new config has a gain of 0 and no "*".
                l_boxes = l_app.Drive(() => l_app.Form.NewConfig(), "No");
                Assert.Contains("save it first", l_boxes[0]);
                Assert.Equal(0, l_app.Form.GetByteVariable(Gain));
                Assert.DoesNotContain("*", Label(l_app));
            }
        }

        [Fact]
        public void FileThatIsNoConfigIsReportedAndTheWindowStaysUsable()
        {
            string l_empty = Path.Combine(AppHarness.TempDir(), "empty.xml");
            // An empty file is no XML at all, so the XML reader must fail.
            File.WriteAllText(l_empty, "");
            using (var l_app = new AppHarness())
            {
                bool l_opened = true;
                // Opening reports the exception in a box and returns false.
                var l_boxes = l_app.Drive(() => l_opened = l_app.Form.OpenConfigFile(l_empty), "OK");
                Assert.Contains("Exception on Xml config. file open", l_boxes[0]);
                Assert.False(l_opened);
                // The config still takes and returns values after the failed open.
                l_app.Form.SetVariable(Gain, 9);
                Assert.Equal(9, l_app.Form.GetByteVariable(Gain));
            }
        }

        /// <summary> Writes the default config, lets x_edit change the XML, and reads it back. </summary>
        static string ReadEdited(AFE_FEBconfig x_config, System.Action<XmlDocument> x_edit, out bool x_migrated)
        {
            string l_file = Path.Combine(AppHarness.TempDir(), "c.xml");
            // Written from the config's current values, so each edit works on those values. The
            // function returns readFromFile's message and its migrated flag.
            x_config.writeToFile(l_file);
            var l_doc = new XmlDocument();
            l_doc.Load(l_file);
            x_edit(l_doc);
            l_doc.Save(l_file);
            return x_config.readFromFile(l_file, out x_migrated);
        }

        [Fact]
        public void FileRulesForBadMissingAndOlderEntries()
        {
            var l_config = new AFE_FEBconfig();
            var l_hold = l_config.m_fpga.getGlobal().m_var.First(v => v.Name == "L1HoldHG_Delay");
            bool l_migrated;

            // 9000 is rejected as an improper value, and the delay stays at its default of 65.
            string l_msg = ReadEdited(l_config, d => ((XmlElement)d.SelectSingleNode("//FPGA/GlobalControl")).SetAttribute("L1HoldHG_Delay", "9000"), out l_migrated);
            Assert.Contains("improper value", l_msg);
            Assert.Equal("65", l_hold.Value);

            l_hold.Value = "100";
            // The file is written with 100 and then the entry is removed. Reading resets the delay
            // to its default of 65, not to the 100 held before. A missing entry alone does not
            // count as a migration.
            l_msg = ReadEdited(l_config, d => ((XmlElement)d.SelectSingleNode("//FPGA/GlobalControl")).RemoveAttribute("L1HoldHG_Delay"), out l_migrated);
            Assert.Contains("not found in the config file and have been set to their default", l_msg);
            Assert.Equal("65", l_hold.Value);
            Assert.False(l_migrated);

            // So does a JSON file without it.
            string l_json = Path.Combine(AppHarness.TempDir(), "c.json");
            l_hold.Value = "100";
            l_config.writeToFile(l_json);
            // Removes the entry together with its trailing comma so the JSON stays valid.
            File.WriteAllText(l_json, File.ReadAllText(l_json).Replace("\"L1HoldHG_Delay\": 100,", ""));
            Assert.Contains("set to their default", l_config.readFromFile(l_json, out l_migrated));
            Assert.Equal("65", l_hold.Value);

            // A 1.0 file named the ASIC blocks Global_Control and held one threshold per ASIC.
            var l_lg = l_config.m_fpga.getAsic(1).getGlobal().m_var.First(v => v.Name == "L1ThresholdLG");
            l_msg = ReadEdited(l_config, d =>
            {
                d.SelectSingleNode("//INFO").Attributes["File_Version"].Value = "1.0";
                // A snapshot list, so replacing the nodes does not disturb the enumeration.
                foreach (XmlElement l_old in d.SelectNodes("//GlobalControl").Cast<XmlElement>().ToList())
                {
                    var l_new = d.CreateElement("Global_Control");
                    foreach (XmlAttribute l_attr in l_old.Attributes)
                        if (!l_attr.Name.StartsWith("L1Threshold")) l_new.SetAttribute(l_attr.Name, l_attr.Value);
                    l_old.ParentNode.ReplaceChild(l_new, l_old);
                }
                ((XmlElement)d.SelectSingleNode("//FPGA/Global_Control")).SetAttribute("L1Threshold", "1234");
            }, out l_migrated);
            Assert.True(l_migrated);
            Assert.Contains("migrated", l_msg);
            // The single old FPGA threshold of 1234 is carried into ASIC 1's L1ThresholdLG.
            Assert.Equal("1234", l_lg.Value);
        }
    }
}
