using System;
using System.Collections;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using UFE_DramedorFrontEnd.Protocol;
using static UFE_DramedorFrontEnd.Config.UFE_ConfigToJson;

namespace UFE_DramedorFrontEnd.Config
{
    /// <summary> Exception class only used by the config classes when encountering some problems </summary>
    public class ConfigException : Exception
    {
        /// <summary> Contructor </summary>
        /// <param name="x_message"> Exception string </param>
        public ConfigException(string x_message)
            : base(x_message)
        { }
    }

    /// <summary> Base class for configuration elements </summary>
    public abstract class Base
    {
        /// <summary> Configuration element name </summary>
        private string m_name = null;

        /// <summary> Parent config element </summary>
        protected Base m_parent = null;

        /// <summary> Getter for name </summary>
        /// <returns> Configuration element name </returns>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary> Getter for parent </summary>
        /// <returns> Configuration element parent </returns>
        public Base Parent
        {
            get { return m_parent; }
        }

        /// <summary> Getter for version updater (name, parent, conversion) </summary>
        public UFE_VersionUpdater VersionUpdater { get; private set; }

        /// <summary> Get a string with the name of this element including the full path in the tree </summary>
        /// <returns> The "path" of this element </returns>
        public string TreeName
        {
            get
            {
                // Builds the path from the root down, with a trailing backslash after each level.
                // For example, a root "Cfg" with a child "Ch0" gives "Cfg\Ch0\".
                string l_treeName = "";
                if (m_parent != null) l_treeName = m_parent.TreeName;
                return l_treeName + Name + @"\";
            }
        }

        /// <summary> Constructor </summary>
        /// <param name="x_name"> Configuration element name </param>
        /// <param name="x_parent"> Configuration element parent </param>
        /// <param name="x_versionUpdater"> Version Updater element (contains previous names, previous parent and conversion formulas) </param>
        protected Base(string x_name, Base x_parent, UFE_VersionUpdater x_versionUpdater = null)
        {
            m_name = x_name;
            m_parent = x_parent;
            VersionUpdater = x_versionUpdater;
        }

        /// <summary> Set default value to the configuration element </summary>
        public abstract void setDefault();

        /// <summary> Dump the configuration structure to an XML structure </summary>
        /// <param name="x_writer"> XML writer </param>
        public abstract void writeXML(XmlWriter x_writer);

        /// <summary> Dump the configuration structure to a JSON structure </summary>
        /// <param name="x_jsonArray"> JSON array where this structure will append itself </param>
        public abstract void writeJson(JArray x_jsonArray);

        /// <summary> Method to retrieve XML element data, using the Name of the config element </summary>
        /// <param name="x_node"> XML parent node containing the XML block </param>
        /// <param name="x_xmlVersion"> Version of the configuration file, to retrieve version-specific data </param>
        public abstract void readXML(XmlNode x_node, UFE_VersionNumber x_xmlVersion);

        /// <summary> Method to retrieve JSON element data, using the Name of the config element </summary>
        /// <param name="x_jsonArray"> JSON array containing all the version dependent data </param>
        /// <param name="x_xmlVersion"> Version of the configuration file, to retrieve version-specific data </param>
        public abstract void readJson(JArray x_jsonArray, UFE_VersionNumber x_xmlVersion);

        /// <summary> Copy values of an existing structure </summary>
        /// <param name="x_src"> Copy structure </param>
        public abstract void copy(Base x_src);

        /// <summary> Used to generate a configuration bitstream from this configuration structure </summary>
        /// <param name="x_bitArray"> Reference to the configuration bitstream </param>
        public abstract void setToBitArray(ref BitArray x_bitArray);

        /// <summary> Used to decode a configuration bitstream </summary>
        /// <param name="x_bitArray"> Reference to the read-back configuration bitstream </param>
        public abstract void setFromBitArray(BitArray x_bitArray);

        /// <summary> Used to check that a given BC was assigned to a configuration parameter, and edit a local copy of the BC array accordingly </summary>
        /// <param name="x_bitArray"> Bit data that is being checked if variable in this parameter was assigned to any bit </param>
        public abstract void checkAndClearBitArray(ref BitArray x_bitArray);

        /// <summary> Get the size in bits of this variable / data structure </summary>
        public abstract UInt16 BitSize { get; }

        /// <summary> Compare this element with another configuration element </summary>
        public abstract void compare(Base x_base);

        /// <summary> Method to retrieve XML variables/arrays, using the Name of the config element </summary>
        /// <param name="x_parentNode"> XML parent node containing the XML block </param>
        /// <param name="x_xmlVersion"> Version of the configuration file, to retrieve version-specific data </param>
        /// 
        /// <returns> XML node representation of the searched config element </returns>
        protected XmlNode FindXMLNode(XmlNode x_parentNode, UFE_VersionNumber x_xmlVersion)
        {
            // The Name is used directly as an XPath expression, so it must be a valid XML element
            // name.
            XmlNode node = x_parentNode.SelectSingleNode(Name);

            // If not found, try to find it as an entry with a different name
            if (node == null && VersionUpdater != null)
            {
                node = VersionUpdater.FindXMLNode(x_parentNode, x_xmlVersion);
                if (node != null)
                {
                    // Make a note that this node was migrated, to avoid "File modified" message when saving it
                    Variable.m_xmlEntryMigrated.Add(new Tuple<string, string>(TreeName, node.Name));
                }
            }

            if (node == null)
            {
                // A missing node is always a hard error; no default is substituted here.
                throw new ConfigException(@"Error: couldn't find node in XML: " + TreeName);
            }
            return node;
        }

        /// <summary> Method to retrieve a list inside the JSON file </summary>
        /// <param name="x_jsonArray"> JSON parent node containing the JSON block </param>
        /// <param name="x_xmlVersion"> Version of the configuration file, to retrieve version-specific data </param>
        /// 
        /// <returns> JSON array representation of the searched config element </returns>
        protected JArray FindJsonArray(JArray x_jsonArray, UFE_VersionNumber x_xmlVersion)
        {
            // The "as" cast gives null when Children exists but is not an array, so a type
            // mismatch is reported the same way as a missing node.
            JArray node = UFE_ConfigToJson.SearchAndReturnChildren(Name, x_jsonArray) as JArray;
            if (node == null)
            {
                throw new ConfigException(@"Error: couldn't find node in JSON: " + TreeName);
            }

            return node;
        }

        /// <summary> Method to retrieve a leaf, such as a Variable, inside the JSON file </summary>
        /// <param name="x_jsonArray"> JSON parent node containing the JSON block </param>
        /// <param name="x_xmlVersion"> Version of the configuration file, to retrieve version-specific data </param>
        /// 
        /// <returns> JSON object representation of the searched config element </returns>
        protected JObject FindJsonObject(JArray x_jsonArray, UFE_VersionNumber x_xmlVersion)
        {
            // Same lookup as FindJsonArray, but Children must be an object, which is the shape
            // CreateJsonObject writes for variable lists. x_xmlVersion is not used in these JSON
            // lookups.
            JObject node = UFE_ConfigToJson.SearchAndReturnChildren(Name, x_jsonArray) as JObject;
            if (node == null)
            {
                throw new ConfigException(@"Error: couldn't find node in JSON: " + TreeName);
            }

            return node;
        }
    }
}
