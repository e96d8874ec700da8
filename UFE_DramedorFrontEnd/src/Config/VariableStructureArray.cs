/*
 * Holds a fixed array of VariableStructure elements under one named node and passes every Base
 * operation on to each element in array order. The constructor leaves m_array unassigned, so it
 * must be set before any other member is called. Copy and compare pair elements by index with
 * another VariableStructureArray.
 */
using System;
using System.Linq;
using System.Collections;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UFE_DramedorFrontEnd.Config
{
    public class VariableStructureArray : Base
    {
        /// <summary>
        /// Elements are written and read in this order; their bit positions come from each
        /// element's own variables.
        /// </summary>
        public VariableStructure[]  m_array;

        // Constructor
        public VariableStructureArray(String x_name, Base x_parent, UFE_VersionUpdater x_versionUpdater = null)
            : base(x_name, x_parent, x_versionUpdater) { }

        public override void copy(Base x_src)
        {
            if (this == null) throw new ConfigException($"Copy source '{x_src.TreeName + x_src.Name}' incompatible with Variable Structure Array '{TreeName + Name}'");
            // Element-wise copy: a source of another type, or one with fewer elements, makes the
            // call throw.
            for (int i = 0; i < m_array.Length; i++)
                m_array[i].copy(((VariableStructureArray)x_src).m_array[i]);
        }

        public override void setDefault()
        {
            for (byte i = 0; i < m_array.Length; i++)
                m_array[i].setDefault();
        }

        public override void writeXML(XmlWriter x_writer)
        {
            x_writer.WriteStartElement(Name);
            foreach (VariableStructure varStruct in m_array)
            {
                varStruct.writeXML(x_writer);
            }
            x_writer.WriteEndElement();
        }

        public override void writeJson(JArray x_jsonArray)
        {
            x_jsonArray.Add(UFE_ConfigToJson.CreateJsonObject(Name, m_array));
        }

        public override void readXML(XmlNode x_node, UFE_VersionNumber x_xmlVersion)
        {
            // Finds the array's node first; each element then locates its own node inside it
            // through FindXMLNode.
            XmlNode node = FindXMLNode(x_node, x_xmlVersion);
            foreach (VariableStructure varStruct in m_array)
            {
                varStruct.readXML(node, x_xmlVersion);
            }
        }

        public override void readJson(JArray x_jsonArray, UFE_VersionNumber x_xmlVersion)
        {
            // On the JSON side, the array is found once and handed to each element, which picks
            // its own object out of it.
            JArray node = FindJsonArray(x_jsonArray, x_xmlVersion);
            foreach (VariableStructure varStruct in m_array)
            {
                varStruct.readJson(node, x_xmlVersion);
            }
        }

        public override void setToBitArray(ref BitArray x_bitArray)
        {
            foreach (VariableStructure varStruct in m_array)
                varStruct.setToBitArray(ref x_bitArray);
        }

        public override void setFromBitArray(BitArray x_bitArray)
        {
            foreach (VariableStructure varStruct in m_array)
                varStruct.setFromBitArray(x_bitArray);
        }

        public override void checkAndClearBitArray(ref BitArray x_bitArray)
        {
            foreach (VariableStructure varStruct in m_array)
                varStruct.checkAndClearBitArray(ref x_bitArray);
        }

        public override void compare(Base x_base)
        {
            if (this == null) throw new ConfigException($"Comparison Error : Variable Structure Array '{TreeName + Name}' is not the same type of '{x_base.TreeName + x_base.Name}'");
            for (byte i = 0; i < m_array.Length; i++)
                m_array[i].compare(((VariableStructureArray)x_base).m_array[i]);
        }

        public override ushort BitSize
        {
            // Sum of every element's BitSize, again cast to ushort.
            get { return (ushort)m_array.Sum(l_varStruct => l_varStruct.BitSize); }
        }
    }
}
