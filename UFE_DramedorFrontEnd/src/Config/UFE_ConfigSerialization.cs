/*
 * Saves and loads a configuration described by IDataConfig as XML or JSON. Both directions hand
 * the per-device work to each Device in x_config.Devices, so this class handles only the envelope:
 * the root element, the INFO version record and the JSON top level. While reading, the devices
 * fill static lists on Variable; ReadFromFile clears those lists first and afterwards turns them
 * into a user message about migrated, defaulted and invalid entries. A file whose version is newer
 * than x_config.Version is never applied to the devices.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace UFE_DramedorFrontEnd.Config
{
    using File = System.IO.File;
    public static class UFE_ConfigSerialization
    {
        /// <summary>
        /// Create a config file based on the current configuration
        /// </summary>
        /// <param name="x_config">Configuration context</param>
        /// <param name="x_pathname">Full path to the config file</param>
        /// <param name="x_fileFormat">Format of the config file</param>
        public static void WriteToFile(IDataConfig x_config, string x_pathname, FileFormat x_fileFormat)
        {
            if (x_pathname == null)
                throw new ArgumentNullException(nameof(x_pathname));
            if (x_config == null)
                throw new ArgumentNullException(nameof(x_config));

            // Each format branch returns on its own, so the throw at the end is reached only for
            // an enum value that matches neither branch.
            if (x_fileFormat == FileFormat.XML)
            {
                XmlWriterSettings l_settings = new XmlWriterSettings();
                l_settings.Indent = true;
                l_settings.NewLineOnAttributes = true;
                // XmlWriter.Create creates the file at x_pathname or overwrites it.
                XmlWriter l_writer = XmlWriter.Create(x_pathname, l_settings);
                l_writer.WriteStartDocument();
                l_writer.WriteStartElement(x_config.RootName);

                // INFO carries the version that ReadFromFile compares with x_config.Version before
                // any device reads.
                l_writer.WriteStartElement("INFO");
                l_writer.WriteAttributeString("File_Version", x_config.Version.ToString());
                l_writer.WriteEndElement();

                // Devices write their elements as children of the root, in the order of
                // x_config.Devices.
                foreach (Device device in x_config.Devices)
                    device.writeXML(l_writer);
                // Closes the root element; Close then flushes the output and releases the file.
                l_writer.WriteEndElement();
                l_writer.Close();
                return;
            }
            else if (x_fileFormat == FileFormat.JSON)
            {
                // ReadFromFile expects this tree to hold a top-level Version string and a Children
                // array.
                JObject l_root = UFE_ConfigToJson.CreateConfigDataJson(x_config);
                string l_jsonStr = JsonConvert.SerializeObject(l_root, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(x_pathname, l_jsonStr);
                return;
            }

            throw new ConfigException("Unsupported file format: " + x_fileFormat);
        }


        /// <summary>
        /// Read the configuration from a file
        /// </summary>
        /// <param name="x_config">Configuration context</param>
        /// <param name="x_pathname">Full path to the config file</param>
        /// <param name="x_fileFormat">Format of the config file</param>
        /// <param name="x_configMigrated">Indicates if some variables were migrated</param>
        /// <returns>Message for user regarding potential issues (can be null)</returns>
        public static string ReadFromFile(IDataConfig x_config, string x_pathname, FileFormat x_fileFormat, out bool x_configMigrated)
        {
            if (x_pathname == null)
                throw new ArgumentNullException(nameof(x_pathname));
            if (x_config == null)
                throw new ArgumentNullException(nameof(x_config));

            string l_message = null;
            // Assigned up front because every return path, including the newer-version return,
            // must leave it set; it turns true only when some entry was migrated.
            x_configMigrated = false;

            try
            {
                // Scope of variables to help with migration process
                Variable.m_xmlEntryNotFound.Clear();
                // These lists are static and shared by all reads, so they are cleared before each
                // load; otherwise entries from an earlier load would appear in this report.
                Variable.m_xmlEntryMigrated.Clear();
                Variable.m_xmlEntryError.Clear();
                UFE_VersionNumber l_version;
                if (x_fileFormat == FileFormat.XML)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    // With no resolver, Load does not fetch DTDs or external entities that the
                    // file references.
                    l_xmlDoc.XmlResolver = null;
                    l_xmlDoc.Load(x_pathname);
                    // Expects the layout WriteToFile produces: a root named x_config.RootName
                    // holding INFO with File_Version. If any of these is missing, the chained call
                    // throws NullReferenceException.
                    XmlNode l_info = l_xmlDoc.SelectSingleNode(x_config.RootName).SelectSingleNode("INFO");
                    string l_fileVersion = l_info.Attributes["File_Version"].Value;
                    l_version = new UFE_VersionNumber(l_fileVersion);

                    // Devices read only when the file is not newer than the app, and each readXML
                    // receives the parsed file version.
                    if (l_version.CompareTo(x_config.Version) <= 0)
                    {
                        XmlNode l_node = l_xmlDoc.SelectSingleNode(x_config.RootName);
                        foreach (Device device in x_config.Devices)
                            device.readXML(l_node, l_version);
                    }
                }
                else if (x_fileFormat == FileFormat.JSON)
                {
                    JObject l_root = JObject.Parse(File.ReadAllText(x_pathname));
                    JToken l_fileVersion = l_root.GetValue("Version");
                    // This throws InvalidCastException if "Children" exists but is not an array.
                    // If "Version" is missing, reading its value below throws instead.
                    JArray l_deviceTokens = (JArray)l_root.GetValue("Children");
                    l_version = new UFE_VersionNumber(l_fileVersion.Value<string>());
                    if (l_version.CompareTo(x_config.Version) <= 0)
                    {
                        // Each device receives the whole Children array and a null second
                        // argument, unlike the XML path, which passes the version.
                        foreach (Device device in x_config.Devices)
                            device.readJson(l_deviceTokens, null);
                    }
                }
                else
                {
                    throw new ConfigException("Unsupported file format: " + x_fileFormat);
                }

                // A newer file still has to parse. The devices were skipped above, so this returns
                // a message instead of throwing, and x_configMigrated stays false.
                if (l_version.CompareTo(x_config.Version) > 0)
                    return string.Format("Can't load config with version number {0} which is greater the version supported by the app {1}", l_version, x_config.Version);

                string l_warning = "";

                // Each migrated entry is printed on its own line as Item1 <<-- Item2.
                if (Variable.m_xmlEntryMigrated.Count > 0)
                {
                    x_configMigrated = true;
                    string l_varList = "";
                    foreach (Tuple<string, string> tup in Variable.m_xmlEntryMigrated)
                    {
                        l_varList += string.Format(" - {0}  <<--  {1}\n", tup.Item1, tup.Item2);
                    }
                    l_warning += "The following variable(s) were not found in the config file and have been migrated:\n" + l_varList;
                }

                if (Variable.m_xmlEntryNotFound.Count > 0)
                {
                    string l_varList = "";
                    foreach (string s in Variable.m_xmlEntryNotFound)
                    {
                        l_varList += string.Format(" - {0}\n", s);
                    }
                    l_warning += "The following variable(s) were not found in the config file and have been set to their default value:\n" + l_varList;
                }

                if (Variable.m_xmlEntryError.Count > 0)
                {
                    string l_varList = "";
                    foreach (string s in Variable.m_xmlEntryError)
                    {
                        l_varList += string.Format(" - {0}\n", s);
                    }
                    // A blank line separates the error section from earlier text; the migrated and
                    // not-found sections are joined without one.
                    if (!string.IsNullOrEmpty(l_warning))
                        l_warning += "\n";
                    l_warning += "The following variable(s) have an improper value in the config file and have been set to their default value:\n" + l_varList;
                }

                // l_message stays null when nothing was migrated, defaulted or rejected.
                if (!string.IsNullOrEmpty(l_warning))
                    l_message = l_warning;
            }
            catch (Exception e)
            {
                // Only a missing file is wrapped in a ConfigException that names the path. Every
                // other exception, including parse errors, is rethrown with its stack trace
                // intact.
                if (e is FileNotFoundException)
                    throw new ConfigException(string.Format("File not found : '{0}'", x_pathname));
                throw;
            }

            return l_message;
        }


        /// <summary>
        /// Selects the serializer in both methods; any other value leads to a ConfigException.
        /// </summary>
        public enum FileFormat
        {
            XML,
            JSON
        }
    }
}
