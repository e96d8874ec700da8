/*
 * Drives the New, Open and Save menu actions for the main configuration, and keeps an application
 * config XML file next to the executable that holds the recent-file menus, the last folder used
 * for each category and a few settings. Reading and writing a configuration, and copying between
 * the tabs and the config, go through delegates passed to the full constructor; this class orders
 * those calls, shows the dialogs and asks whether to save pending changes first. m_fileName is the
 * shared state that decides whether a save can go straight to disk or needs a dialog. The later
 * updates of the app config load it from disk and silently skip the write when it is missing, so
 * readAppConfigFile, which creates it, has to run before them for the recent menus and folders to
 * persist.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using UFE_DramedorFrontEnd.Config;

namespace UFE_DramedorFrontEnd.File
{
    /// <summary>
    /// The menu methods return true only when the requested action went through, so callers can
    /// tell a cancelled dialog or failed write from a completed one.
    /// </summary>
    public class UFE_File
    {
        /// <summary>
        /// Given a ref to the Config/Application node by readAppConfigFile; the constructor sets it
        /// to null, so it must be assigned before readAppConfigFile for the application part to be
        /// read.
        /// </summary>
        public UFE_FileAppConfigReadCallback m_appConfigReadCallback; // XML file
        /// <summary>
        /// Called with the writer placed inside a new Application element, and only when
        /// readAppConfigFile has to create the app config file from scratch.
        /// </summary>
        public UFE_FileAppConfigWriteCallback m_appConfigWriteCallback; // XML file

        public enum DirectoryCategory
        {
            XmlConfig, DAQ, Script, EepromImage, CitirocConfig, ConfigExport
        }
        /// <summary>
        /// Keyed by DirectoryCategory names; readAppConfigFile copies every attribute of
        /// LastDirectories into it, so it may also hold names matching no category, and
        /// SetLastDirectory writes all entries back.
        /// </summary>
        private Dictionary<string, string> m_lastDirectories = new Dictionary<string, string>();

        /// <summary>
        /// This size also sets how many Recent{n} attributes the app config holds, and how many
        /// entries updateMenuRecent keeps.
        /// </summary>
        private const Byte m_nbRecentFiles = 8;
        /// <summary>
        /// FilterIndex 1 in the dialogs selects the first pair, so XML is the initial filter.
        /// </summary>
        private const String m_filesFilter = "XML config Files (.xml)|*.xml|JSON config Files (.json)|*.json|All Files (*.*)|*.*";

        /// <summary>
        /// Empty means no file yet, which makes saveFileMenu go through the Save As dialog.
        /// </summary>
        public String m_fileName;             // final XML file name
        public String m_appConfigFullPathname;    // full pathname of the file where will be saved the apllication configuration (for examle recent files)
        public Boolean SaveDeviceConfigBitArray { get; private set; }

        private Func<String, Boolean> m_readXMLfunc;
        private Action<String> m_writeXMLfunc;
        private MenuItem m_menuRecentFiles;
        private MenuItem m_menuRecentScripts;
        private EventHandler m_menuRecentScriptsClick;
        private EventHandler m_menuRecentFilesClick;
        private Action m_clearGraphicalChangedFlag;
        private Action<Boolean> m_updateFileLabel;
        private Action m_configSetDefault;
        private Action<Boolean> m_setAllTabFromConfig;
        private Action m_setConfigFromAllTab;

        #region CONSTRUCTORS
        /// <summary>
        /// Sets only the app config path, built from the entry assembly's folder; the delegates and
        /// menus stay null, so the menu methods need the full constructor, and readAppConfigFile
        /// then skips both recent lists.
        /// </summary>
        public UFE_File(String x_appConfigFileName)
        {
            String executablePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            m_appConfigFullPathname = Path.Combine(executablePath, x_appConfigFileName);
        }
        

        public UFE_File(Func<String, Boolean> x_readXMLfunc, Action<String> x_writeXMLfunc,
            MenuItem x_menuRecentFiles, EventHandler x_menuRecentFilesClick,
            MenuItem x_menuRecentScripts, EventHandler x_menuRecentScriptsClick,
            Action x_clearGraphicalChangedFlag, Action<Boolean> x_updateFileLabel,
            Action x_configSetDefault, Action<Boolean> x_setAllTabFromConfig, Action x_setConfigFromAllTab, String x_appConfigFileName) :
            this(x_appConfigFileName)
        {
            m_fileName = "";
            m_readXMLfunc = x_readXMLfunc;
            m_writeXMLfunc = x_writeXMLfunc;
            m_menuRecentFiles = x_menuRecentFiles;
            m_menuRecentFilesClick = x_menuRecentFilesClick;
            m_menuRecentScripts = x_menuRecentScripts;
            m_menuRecentScriptsClick = x_menuRecentScriptsClick;
            m_clearGraphicalChangedFlag = x_clearGraphicalChangedFlag;
            m_updateFileLabel = x_updateFileLabel;
            m_configSetDefault = x_configSetDefault;
            m_setAllTabFromConfig = x_setAllTabFromConfig;
            m_setConfigFromAllTab = x_setConfigFromAllTab;
            m_appConfigReadCallback = null;
            m_appConfigWriteCallback = null;
        }
        #endregion
        /* XML */
        public static Boolean readXmlAttribute(String x_attr, ref String x_value, XmlNode x_node)
        {
            // Returns false and leaves x_value unchanged when the attribute is absent (the indexer
            // yields null, so reading Value throws NullReferenceException) or the node has no
            // attribute collection; any other exception propagates to the caller.
            Boolean found = true;
            try
            {
                x_value = x_node.Attributes[x_attr].Value;
            }
            catch (Exception e)
            {
                if (e is NullReferenceException)
                {
                    found = false;
                }
                else throw;
            }
            return found;
        }

        /// <summary>
        /// Returns true once the default config is loaded; false when the user cancels the question
        /// or the Save As dialog, in which case the current config and file name stay as they were.
        /// </summary>
        public Boolean newFileMenu(Boolean x_changed)
        {
            Boolean retVal = false;

            if (x_changed)
            {
                switch (UFE_MainFormBase.ShowMessageBox("Current config. has changed. Do you want to save it first?", "Save", MessageBoxButtons.YesNoCancel, DialogResult.No, UFE_MainFormBase.MessageSeverity.Warning))
                {
                    case DialogResult.Yes:
                        // The tabs are copied into the config first, so the file holds the edit.
                        m_setConfigFromAllTab();
                        retVal = saveFileAs();
                        if (retVal == true)
                        {
                            m_updateFileLabel(false);
                            m_clearGraphicalChangedFlag();
                            newFile();
                        }
                        break;
                    case DialogResult.No:
                        m_clearGraphicalChangedFlag();
                        newFile();
                        retVal = true;
                        break;
                    default:    // used when cancel
                        retVal = false;
                        break;
                }
            }
            else
            {
                newFile();
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Clears the file name so the next save asks for a file, then resets the config to
        /// defaults before pushing it into the tabs, so the tabs show the defaults rather than the
        /// old values.
        /// </summary>
        public void newFile()
        {
            m_fileName = "";
            m_configSetDefault();
            // now update all graphical from global config.
            m_setAllTabFromConfig(false);
            m_updateFileLabel(false);
        }

        /// <summary>
        /// Copies the tabs into the config first, since the write delegate writes the config. With
        /// a known file name and x_saveAs false the file is overwritten without a dialog. Returns
        /// false when the dialog is cancelled or a delegate throws; the exception is shown, not
        /// rethrown.
        /// </summary>
        public Boolean saveFileMenu(Boolean x_saveAs = false)
        {
            Boolean retVal = false;
            try
            {
                // first set all in configuration from graphical module
                m_setConfigFromAllTab();
                if (m_fileName == "" | x_saveAs == true)
                {
                    retVal = saveFileAs();
                    if (retVal == true)
                    {
                        m_updateFileLabel(false);
                        m_clearGraphicalChangedFlag();
                    }
                }
                else
                {
                    m_writeXMLfunc(m_fileName);
                    m_updateFileLabel(false);
                    m_clearGraphicalChangedFlag();
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                UFE_MainFormBase.ShowMessageBox(ex, "Exception on Xml config. file save");
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when a file was actually opened. An empty x_file opens a dialog; a
        /// name, as from the recent menu, is read directly. After a successful open, the migrated
        /// flag from the read delegate is passed to both the label update and the tab refresh.
        /// </summary>
        public Boolean openFileMenu(Boolean x_changed, String x_file = "")
        {
            Boolean retVal = false;
            Boolean l_configMigrated;
            if (x_changed)
            {
                switch (UFE_MainFormBase.ShowMessageBox("Current config. has changed. Do you want to save it first?", "Save", MessageBoxButtons.YesNoCancel, DialogResult.No, UFE_MainFormBase.MessageSeverity.Warning))
                {
                    case DialogResult.Yes:
                        m_setConfigFromAllTab();
                        // With no file name yet, the pending changes need Save As first; if that
                        // dialog is cancelled nothing is opened and false is returned.
                        if (m_fileName == "")
                        {
                            retVal = saveFileAs();
                            if (retVal == true)
                            {
                                m_updateFileLabel(false);
                                m_clearGraphicalChangedFlag();
                                // true only once the file is opened too
                                retVal = openFile(x_file /*default value => open a dialog */ , out l_configMigrated);
                                if (retVal == true)
                                {
                                    m_updateFileLabel(l_configMigrated);
                                    m_setAllTabFromConfig(l_configMigrated);
                                }
                            }
                        }
                        else
                        {
                            // A failed write shows the message and skips the open, so retVal stays
                            // false.
                            try
                            {
                                m_writeXMLfunc(m_fileName);
                                m_clearGraphicalChangedFlag();
                                retVal = openFile(x_file /*default value => open a dialog */, out l_configMigrated);
                                if (retVal == true)
                                {
                                    m_updateFileLabel(l_configMigrated);
                                    m_setAllTabFromConfig(l_configMigrated);
                                }
                            }
                            catch (Exception ex)
                            {
                                UFE_MainFormBase.ShowMessageBox(ex.Message, "Exception on Xml config. file save", UFE_MainFormBase.MessageSeverity.Error);
                            }
                        }
                        break;
                    case DialogResult.No:
                        m_clearGraphicalChangedFlag();
                        retVal = openFile(x_file /*default value => open a dialog */ , out l_configMigrated);
                        if (retVal == true)
                        {
                            m_updateFileLabel(l_configMigrated);
                            m_setAllTabFromConfig(l_configMigrated);
                        }
                        break;
                    // Cancel leaves the config, tabs and file name untouched and returns false.
                    default:    // used when cancel
                        break;
                }
            }
            else
            {
                retVal = openFile(x_file /*default value => open a dialog */, out l_configMigrated);
                if (retVal == true)
                {
                    m_updateFileLabel(l_configMigrated);
                    m_setAllTabFromConfig(l_configMigrated);
                }
            }
            return retVal;
        }

        /// <summary>
        /// m_fileName and the recent list change only after the read delegate returns, so a read
        /// that throws keeps the previous name. Returns false on a cancelled dialog or any
        /// exception, after showing the exception.
        /// </summary>
        private bool openFile(String x_fileNameIn, out Boolean x_configMigrated)
        {
            Boolean retVal = false;
            x_configMigrated = false;
            try
            {
                if (x_fileNameIn == "")
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = m_filesFilter;
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.RestoreDirectory = true;
                    openFileDialog.InitialDirectory = GetLastDirectory(DirectoryCategory.XmlConfig);
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The folder is remembered before reading, so it is kept even when the
                        // read fails.
                        SetLastDirectory(DirectoryCategory.XmlConfig, Path.GetDirectoryName(openFileDialog.FileName));
                        x_configMigrated = m_readXMLfunc(openFileDialog.FileName);
                        m_fileName = openFileDialog.FileName;
                        updateMenuRecent(m_fileName, "RecentFiles", m_menuRecentFiles, m_menuRecentFilesClick);
                        retVal = true;
                    }
                }
                else
                {
                    x_configMigrated = m_readXMLfunc(x_fileNameIn);
                    m_fileName = x_fileNameIn;
                    updateMenuRecent(m_fileName, "RecentFiles", m_menuRecentFiles, m_menuRecentFilesClick);
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                // A ConfigException drops the requested name from the recent files menu and the
                // app config; other exceptions leave the menu alone. When the dialog was used,
                // x_fileNameIn is empty, so only an entry with empty text could match.
                if (ex is ConfigException)
                {
                    cleanMenuRecentFiles(x_fileNameIn);
                }
                UFE_MainFormBase.ShowMessageBox(ex, "Exception on Xml config. file open");
            }
            return retVal;
        }

        /// <summary>
        /// Writes through the delegate before taking the new name, so a failing write keeps
        /// m_fileName and the recent list unchanged; the exception is shown and gives false, as
        /// does a cancelled dialog.
        /// </summary>
        private Boolean saveFileAs()
        {
            Boolean retVal = false;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = m_filesFilter;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.InitialDirectory = GetLastDirectory(DirectoryCategory.XmlConfig);
            try
            {
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    SetLastDirectory(DirectoryCategory.XmlConfig, Path.GetDirectoryName(saveFileDialog.FileName));
                    m_writeXMLfunc(saveFileDialog.FileName);
                    m_fileName = saveFileDialog.FileName;
                    updateMenuRecent(m_fileName, "RecentFiles", m_menuRecentFiles, m_menuRecentFilesClick);
                    retVal = true;                   
                }
            }
            catch (Exception ex)
            {
                UFE_MainFormBase.ShowMessageBox(ex, "Exception on Xml config. file save");
            }
            return retVal;
        }

        /// <summary>
        /// Returns false when a required node or attribute is missing; whatever was read before
        /// that point is kept and the rest of the file is skipped.
        /// </summary>
        public Boolean readAppConfigFile()
        {
            Boolean retVal = true;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(m_appConfigFullPathname);
                XmlNode xmlNode;

                // read recent files
                if (m_menuRecentFilesClick != null)
                {
                    // RecentFiles must hold all of Recent0 to Recent7; a missing one throws
                    // NullReferenceException and ends the read with false. Empty values are
                    // skipped, so the menu lists only the names in use.
                    XmlNode xmlRecentFilesNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode("RecentFiles");
                    for (System.Byte i = 0; i < m_nbRecentFiles; i++)
                    {
                        String fileName = xmlRecentFilesNode.Attributes[string.Format("Recent{0}", i)].Value;
                        if (fileName != "")
                        {
                            MenuItem menuTemp = new MenuItem();
                            menuTemp.Index = i;
                            menuTemp.Text = fileName;
                            menuTemp.Click += new EventHandler(m_menuRecentFilesClick);
                            m_menuRecentFiles.MenuItems.AddRange(new MenuItem[] { menuTemp });
                        }
                    }
                }
                if (m_menuRecentScriptsClick != null)
                {
                    XmlNode xmlRecentScriptsNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode("RecentScriptFiles");
                    // Unlike RecentFiles this element is optional; only when it is present must it
                    // hold all eight attributes.
                    if (xmlRecentScriptsNode != null)
                    {
                        for (System.Byte i = 0; i < m_nbRecentFiles; i++)
                        {
                            string fileName = xmlRecentScriptsNode.Attributes[string.Format("Recent{0}", i)].Value;
                            if (fileName != "")
                            {
                                MenuItem menuTemp = new MenuItem();
                                menuTemp.Index = i;
                                menuTemp.Text = fileName;
                                menuTemp.Click += new EventHandler(m_menuRecentScriptsClick);
                                m_menuRecentScripts.MenuItems.AddRange(new MenuItem[] { menuTemp });
                            }
                        }
                    }
                }
                // Last directories
                xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode("LastDirectories");
                // Optional; an attribute named XmlConfig holding a folder, for example, makes
                // GetLastDirectory(DirectoryCategory.XmlConfig) return that folder.
                if (xmlNode != null)
                {
                    foreach(XmlAttribute attrib in xmlNode.Attributes)
                    {
                        m_lastDirectories[attrib.Name] = attrib.Value;
                    }
                }
                // Misc
                xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode("Misc");
                // Misc is required. Convert.ToBoolean accepts True or False in any case; other
                // text throws FormatException, which the catch below neither reports nor turns
                // into false.
                SaveDeviceConfigBitArray = Convert.ToBoolean(xmlNode.Attributes["SaveDeviceConfigBitArray"].Value);
                // Application part
                if (m_appConfigReadCallback != null)
                {
                    XmlNode xmlAppNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("Application");
                    m_appConfigReadCallback(ref xmlAppNode);
                }
            }
            catch (Exception ex)
            {
                // Only a missing file is handled, by writing a default one: eight empty entries in
                // each recent list, SaveDeviceConfigBitArray False, and an Application element
                // filled by the write callback if set. The result stays true, the menus stay
                // empty, and LastDirectories is left for SetLastDirectory to create.
                if (ex is FileNotFoundException)
                {
                    //write the main "Config"
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.NewLineOnAttributes = true;
                    XmlWriter xmlWriter = XmlWriter.Create(m_appConfigFullPathname, settings);
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Config");
                    xmlWriter.WriteStartElement("UFE");
                    // Write Files parameters
                    xmlWriter.WriteStartElement("RecentFiles");
                    for (int i = 0; i < m_nbRecentFiles; i++)
                    {
                        xmlWriter.WriteAttributeString(string.Format("Recent{0}", i), "");
                    }
                    xmlWriter.WriteEndElement();
                    // Write recent script files
                    xmlWriter.WriteStartElement("RecentScriptFiles");
                    for (int i = 0; i < m_nbRecentFiles; i++)
                    {
                        xmlWriter.WriteAttributeString(string.Format("Recent{0}", i), "");
                    }
                    xmlWriter.WriteEndElement();
                    // Write miscs parameters
                    xmlWriter.WriteStartElement("Misc");
                    xmlWriter.WriteAttributeString("SaveDeviceConfigBitArray", "False");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    // Application part
                    xmlWriter.WriteStartElement("Application");
                    if (m_appConfigWriteCallback != null) m_appConfigWriteCallback(ref xmlWriter);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.Close();
                }
                else if (ex is NullReferenceException)
                {
                    // A missing node or attribute gives false; any other exception is swallowed
                    // and the result stays true.
                    retVal = false;
                }
            }
            return retVal;
        }

        #region RecentFiles_Methods
        /// <summary>
        /// Removes the first menu entry whose text equals the name, then rewrites all eight
        /// RecentFiles attributes from the remaining entries in order, blanking the rest. For
        /// example, removing the third of eight entries moves the next five up one place and sets
        /// Recent7 to empty. Any error, including a missing app config, is ignored.
        /// </summary>
        private void cleanMenuRecentFiles(String x_fileNameIn)
        {
            try
            {
                int i;
                Int32 menuItemsCount = m_menuRecentFiles.MenuItems.Count;
                Boolean found = false;
                for (i = 0; i < menuItemsCount; i++)
                {
                    if (m_menuRecentFiles.MenuItems[i].Text == x_fileNameIn)
                    {
                        found = true;
                        break;
                    }
                }
                if (found == true)
                {
                    m_menuRecentFiles.MenuItems.Remove(m_menuRecentFiles.MenuItems[i]);
                    menuItemsCount = m_menuRecentFiles.MenuItems.Count;

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(m_appConfigFullPathname);

                    XmlNode xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode("RecentFiles");
                    for (i = 0; i < m_nbRecentFiles; i++)
                        xmlNode.Attributes[string.Format("Recent{0}", i)].Value =
                            i < menuItemsCount ? m_menuRecentFiles.MenuItems[i].Text : "";
                    SaveAppConfig(xmlDoc);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Puts the name at the top of the given menu and saves the list under x_xmlElemName. An
        /// existing entry moves up and the entries above it shift down one; a new name adds an
        /// empty slot while fewer than eight exist, otherwise the last entry falls off. For example
        /// [A,B,C] opening C gives [C,A,B], and opening D gives [D,A,B,C].
        /// </summary>
        public void updateMenuRecent(String x_fileNameIn, String x_xmlElemName, System.Windows.Forms.MenuItem x_menuRecentItems, EventHandler x_menuRecentClick)
        {
            int i;
            int menuItemsCount = x_menuRecentItems.MenuItems.Count;
            try
            {
                // first check if file name already opened
                for (i = 0; i < menuItemsCount; i++)
                {
                    if (x_fileNameIn == x_menuRecentItems.MenuItems[i].Text) break;
                }
                // -1 marks a name not yet in the menu.
                if (i == menuItemsCount) i = -1;
                if ((x_menuRecentItems.MenuItems.Count < m_nbRecentFiles) && (i == -1))       // limited to 8 entries and if not already existing
                {
                    MenuItem menuTemp = new MenuItem();
                    menuTemp.Index = x_menuRecentItems.MenuItems.Count;
                    menuTemp.Click += new EventHandler(x_menuRecentClick);
                    x_menuRecentItems.MenuItems.AddRange(new MenuItem[] { menuTemp });
                }
                //and shift the values
                menuItemsCount = i == -1 ? x_menuRecentItems.MenuItems.Count : i + 1;
                for (i = menuItemsCount - 1; i > 0; i--)
                {
                    x_menuRecentItems.MenuItems[i].Text = x_menuRecentItems.MenuItems[i - 1].Text;
                }
                x_menuRecentItems.MenuItems[0].Text = x_fileNameIn;
                // save the menu list in the application config file
                XmlDocument xmlDoc = new XmlDocument();
                // Any error, such as a missing app config, is caught below and ignored, so the
                // menu is updated in memory even when nothing is saved.
                xmlDoc.Load(m_appConfigFullPathname);

                XmlNode xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode(x_xmlElemName);
                // The element is created on demand with all eight attributes, empty, so the
                // indexed writes below find them.
                if (xmlNode == null)
                {
                    xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").AppendChild(xmlDoc.CreateElement(x_xmlElemName));
                    for (i = 0; i < m_nbRecentFiles; i++) xmlNode.Attributes.Append(xmlDoc.CreateAttribute(string.Format("Recent{0}", i)));
                }
                for (i = 0; i < menuItemsCount; i++) xmlNode.Attributes[string.Format("Recent{0}", i)].Value = x_menuRecentItems.MenuItems[i].Text;
                SaveAppConfig(xmlDoc);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Overwrites the whole app config file, indented with one attribute per line; the using
        /// block closes the writer so the file is flushed.
        /// </summary>
        private void SaveAppConfig(XmlDocument x_xmlDoc)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineOnAttributes = true;
            using (XmlWriter xmlWriter = XmlWriter.Create(m_appConfigFullPathname, settings))
            {
                x_xmlDoc.Save(xmlWriter);
            }
        }
        #endregion


        /// <summary>
        /// Fallback when no folder is stored: EepromImage uses a Util folder under the entry
        /// assembly's folder, found through its CodeBase URI; every other category uses the
        /// process's current directory.
        /// </summary>
        public String GetLastDirectory(DirectoryCategory x_categoryName)
        {
            String dir;
            if (!m_lastDirectories.TryGetValue(x_categoryName.ToString(), out dir))
            {
                if (x_categoryName == DirectoryCategory.EepromImage)
                {
                    // default directory for EEPROM_Image is relative to the assembly
                    UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                    dir = Path.Combine(Path.GetDirectoryName(uri.Path), "Util");
                }
                else
                {
                    dir = Environment.CurrentDirectory;
                }
            }
            return dir;

        }

        /// <summary>
        /// The in-memory value is always replaced, but the app config is rewritten only when the
        /// folder differs from the stored one, and then with every entry in the map. Write errors
        /// are ignored, so the new folder still applies for the rest of the session.
        /// </summary>
        public void SetLastDirectory(DirectoryCategory x_categoryName, String x_directory)
        {
            String dir;
            m_lastDirectories.TryGetValue(x_categoryName.ToString(), out dir);
            m_lastDirectories[x_categoryName.ToString()] = x_directory;
            if (x_directory != dir)
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(m_appConfigFullPathname);
                    XmlNode xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").SelectSingleNode("LastDirectories");
                    if (xmlNode == null)
                    {
                        xmlNode = xmlDoc.SelectSingleNode("Config").SelectSingleNode("UFE").AppendChild(xmlDoc.CreateElement("LastDirectories"));
                    }
                    foreach (KeyValuePair<string, string> entry in m_lastDirectories)
                    {
                        var attrib = xmlNode.Attributes[entry.Key];
                        if (attrib == null)
                        {
                            attrib = xmlNode.Attributes.Append(xmlDoc.CreateAttribute(entry.Key));
                        }
                        attrib.Value = entry.Value;
                    }
                    SaveAppConfig(xmlDoc);
                }
                catch
                {
                }
            }

        }
    }
}
