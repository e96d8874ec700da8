/*
 * Groups an ordered list of Variables under one named node of the configuration tree and forwards
 * each Base operation (saving, loading, defaulting, bit packing) to every variable in list order.
 * Copy and compare pair variables by list index with another VariableStructure, so both sides need
 * the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UFE_DramedorFrontEnd.Config
{
    public class VariableStructure : Base
    {
        /// <summary>
        /// Order matters: it sets the order of the XML attributes and the pairing by index in copy
        /// and compare.
        /// </summary>
        public List<Variable> m_var;

        // Constructor
        public VariableStructure(String x_name, Base x_parent, UFE_VersionUpdater x_versionUpdater = null)
            : base(x_name, x_parent, x_versionUpdater) { m_var = new List<Variable>(); }

        public override void copy(Base x_src)
        {
            if (this == null) throw new ConfigException($"Copy source '{x_src.TreeName + x_src.Name}' incompatible with Variable Structure '{TreeName + Name}'");
            // Assigns through the Value setter, so the destination's own limits apply and a value
            // it rejects throws ConfigException. A source that is not a VariableStructure fails
            // the cast, and one with fewer variables fails on indexing.
            for (int i = 0; i < m_var.Count; i++) m_var[i].Value = ((VariableStructure)x_src).m_var[i].Value;
        }

        /// <summary>
        /// Linear search by exact name; returns the position of the first match, or -1 when no
        /// variable has that name.
        /// </summary>
        public int getIndex(String x_name)
        {
            int i, index = (-1);
            for (i = 0; i < m_var.Count; i++)
                if (m_var[i].Name == x_name)
                    break;
            if (i < m_var.Count)
                index = i;
            return index;
        }

        public override void setDefault()
        {
            for (byte i = 0; i < m_var.Count; i++)
                m_var[i].Value = m_var[i].Default;
        }

        public override void writeXML(XmlWriter x_writer)
        {
            x_writer.WriteStartElement(Name);
            foreach (Variable var in m_var)
            {
                var.writeXML(x_writer);
            }
            x_writer.WriteEndElement();
        }

        public override void writeJson(JArray x_jsonArray)
        {
            x_jsonArray.Add(UFE_ConfigToJson.CreateJsonObject(Name, m_var));
        }

        public override void readXML(XmlNode x_node, UFE_VersionNumber x_xmlVersion)
        {
            // The structure's node is located once; each variable then reads its own attribute
            // from it.
            XmlNode node = FindXMLNode(x_node, x_xmlVersion);
            foreach (Variable var in m_var)
            {
                var.readXML(node, x_xmlVersion);
            }
        }

        public override void readJson(JArray x_jsonArray, UFE_VersionNumber x_xmlVersion)
        {
            JObject node = FindJsonObject(x_jsonArray, x_xmlVersion);
            foreach (Variable var in m_var)
            {
                var.readJson(node, x_xmlVersion);
            }
        }

        public override void setToBitArray(ref BitArray x_bitArray)
        {
            foreach (Variable var in m_var)
                var.setToBitArray(ref x_bitArray);
        }

        public override void setFromBitArray(BitArray x_bitArray)
        {
            foreach (Variable var in m_var)
                var.setFromBitArray(x_bitArray);
        }

        public override void checkAndClearBitArray(ref BitArray x_bitArray)
        {
            foreach (Variable var in m_var)
                var.checkAndClearBitArray(ref x_bitArray);
        }

        public override ushort BitSize
        {
            // Total bits of all variables, cast to ushort. It is a sum of widths and does not
            // depend on where each variable sits in the bit array.
            get { return (ushort)m_var.Sum(l_v => l_v.BitSize); }
        }

        public override void compare(Base x_base)
        {
            if (this == null) throw new ConfigException($"Comparison Error : Variable Structure '{TreeName + Name}' is not the same type of '{x_base.TreeName + x_base.Name}'");
            for (byte i = 0; i < m_var.Count; i++)
            {
                string otherValue = ((VariableStructure)x_base).m_var[i].Value;
                // Compares the string forms, so equal numbers always match; the first mismatch
                // throws ConfigException naming both sides.
                if (m_var[i].Value != otherValue)
                    throw new ConfigException($"Comparison Error : variable '{m_var[i].Name}={m_var[i].Value}' of '{TreeName + Name}' is not the equal to '{((VariableStructure)x_base).m_var[i].Name}={otherValue}' of '{x_base.TreeName + x_base.Name}'");
            }
        }
    }
}
