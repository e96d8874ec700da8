/*
 * Represents a device as an ordered list of child config items and fans every Base operation out
 * over that list in order. A device can own a bit array whose size must equal the sum of its
 * children's bit sizes. createBitArray builds and verifies that array, setAllToBitArray has the
 * children pack their values into it, and setAllFromBitArray loads it from received bits and has
 * the children unpack it. When BitArrayMsbFirst is set, bit order is reversed between the internal
 * array and the outside. Copy and compare pair children by list position, so both devices must
 * share the same layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Xml;

using UFE_DramedorFrontEnd.Protocol;

namespace UFE_DramedorFrontEnd.Config
{
	public class Device : Base
	{
		public List<Base> m_list;
		private BitArray m_bitArray;
		public bool BitArrayMsbFirst { get; }
		public DeviceIndexList.DeviceIndex DeviceIndex { get; }

		/// <summary>
		/// Returns a copy so callers cannot change the device's internal bits.
		/// </summary>
		public BitArray BitArray { get { return (BitArray)m_bitArray.Clone(); } }
		public UFE_UserSetConfigParams UserSetParams { get; private set; }
		public Device(string x_name, Base x_parent = null, bool x_bitArrayMsbFirst = false, DeviceIndexList.DeviceIndex x_deviceIndex = null, UFE_VersionUpdater x_versionUpdater = null)
			: base(x_name, x_parent, x_versionUpdater)
		{
			m_list = new List<Base>();
			BitArrayMsbFirst = x_bitArrayMsbFirst;
			DeviceIndex = x_deviceIndex;
		}
		/// <summary>
		/// A null argument is ignored; a second non-null assignment throws, so the params can be
		/// set only once.
		/// </summary>
		protected void assignUserSetConfigParams(UFE_UserSetConfigParams x_param)
		{
			if (x_param != null)
			{
				if (UserSetParams != null)
				{
					throw new ConfigException("Can't assign UserSetConfigParams more than once");
				}
				else
				{
					UserSetParams = x_param;
				}
			}
		}
		protected void createBitArray(UInt16 x_bitSize)
		{
			// The declared size must equal the children's total bits, e.g. children of 8 and 24
			// bits need a declaration of 32.
			if (BitSize != x_bitSize)
				throw new ConfigException(string.Format("Bit size declaration incompatible with variables within device '{0}'", TreeName + Name));

			// create bit array
			m_bitArray	= new BitArray(x_bitSize);

			// check uninitialized bits
			BitArray l_checkBitArray = new BitArray(x_bitSize);
			// Coverage check: all bits start true, each child clears the bits it uses, and any bit
			// left true belongs to no variable; e.g. if children cover only bits 0 to 30 of 32,
			// index 31 is reported.
			l_checkBitArray.SetAll(true);
			checkAndClearBitArray(ref l_checkBitArray);
			for (int i = 0; i < x_bitSize; i++)
				if (l_checkBitArray.Get(i))
					throw new ConfigException(string.Format("'{0}' Device check bit array error at index '{1}' : the value should be 0", TreeName + Name, i));
		}
		public override void setDefault()
		{
			foreach (Base l_base in m_list)
				l_base.setDefault();
		}
		public override void writeXML(XmlWriter x_writer)
		{
			x_writer.WriteStartElement(Name);
			foreach (Base l_base in m_list)
			{
				l_base.writeXML(x_writer);
			}
			x_writer.WriteEndElement();
		}
		public override void writeJson(JArray x_jsonArray)
		{
			x_jsonArray.Add(UFE_ConfigToJson.CreateJsonObject(Name, m_list));
		}
		public override void readXML(XmlNode x_node, UFE_VersionNumber x_xmlVersion)
		{
			// Children read from the node FindXMLNode returns for this device, not from the given
			// parent node.
			XmlNode l_node = FindXMLNode(x_node, x_xmlVersion);
			foreach (Base l_base in m_list)
			{
				l_base.readXML(l_node, x_xmlVersion);
			}
		}
		public override void readJson(JArray x_jsonArray, UFE_VersionNumber x_xmlVersion)
		{
			JArray l_jsonArray = FindJsonArray(x_jsonArray, x_xmlVersion);

			foreach (Base l_base in m_list)
				l_base.readJson(l_jsonArray, x_xmlVersion);
		}
		public override void copy(Base x_src)
		{
			if (!(x_src is Device))
				throw new ConfigException(string.Format("Copy source '{0}' incompatible with device '{1}'", x_src.TreeName + x_src.Name, TreeName + Name));
			// Children are paired by index, so the source must have at least as many children, in
			// the same order.
			for (int l_i = 0; l_i < m_list.Count; l_i++)
				m_list[l_i].copy(((Device)x_src).m_list[l_i]);
		}
		public override void setToBitArray(ref BitArray x_bitArray)
		{
			foreach (Base l_base in m_list)
				l_base.setToBitArray(ref x_bitArray);
		}
		public void setAllToBitArray()
		{
			if (m_bitArray == null)
				throw new ConfigException(string.Format("Set all to bit Array for device '{0}' is not possible : no bit already array created for this device", TreeName + Name));

			foreach (Base l_base in m_list)
				l_base.setToBitArray(ref m_bitArray);
			// The packed bits are reversed into a new array, e.g. with 8 bits the value at index 0
			// ends up at index 7.
			if (BitArrayMsbFirst)
			{
				BitArray l_bitArray = new BitArray(m_bitArray.Count);
				for (int i = 0; i < m_bitArray.Count; i++)
					l_bitArray.Set(i, m_bitArray.Get(m_bitArray.Count - i - 1));
				m_bitArray = l_bitArray;
			}
		}
		public override void setFromBitArray(BitArray x_bitArray)
		{
			foreach (Base l_base in m_list)
				l_base.setFromBitArray(x_bitArray);
		}
		public void setAllFromBitArray(BitArray x_bitArray) // update local bit array
		{
			if (m_bitArray == null)
				throw new ConfigException(string.Format("Set all from bit Array for device '{0}' is not possible : no bit array already created for this device", TreeName + Name));
			// The input may be longer than the device's array; only the first Count bits are used.
			if (m_bitArray.Count > x_bitArray.Count)
				throw new ConfigException(string.Format("Set all from bit Array for device '{0}' is not possible : input bit array differs from bit array created for this device", TreeName + Name));

			if (BitArrayMsbFirst)
			{
				// Reverses the input's first Count bits, e.g. with 16 bits, index 0 takes input
				// bit 15.
				for (int i = 0; i < m_bitArray.Count; i++)
					m_bitArray.Set(i, x_bitArray.Get(m_bitArray.Count - i - 1));
			}
			else
			{
				for (int i = 0; i < m_bitArray.Count; i++)
					m_bitArray.Set(i, x_bitArray.Get(i));
			}
			// Children decode from the internal copy, not the input, so they see bits of the
			// device's size in the device's order.
			foreach (Base l_base in m_list)
				l_base.setFromBitArray(m_bitArray);
		}
		public override void checkAndClearBitArray(ref BitArray x_bitArray)
		{
			if (x_bitArray == null)
				throw new ConfigException(string.Format("Check and clear bit Array for device '{0}' is not possible : no bit array created", TreeName + Name));

			foreach (Base l_base in m_list)
				l_base.checkAndClearBitArray(ref x_bitArray);
		}
		public override void compare(Base x_base)
		{
			if (!(x_base is Device))
				throw new ConfigException(string.Format("Comparison Error : Device '{0}' is not the same type of '{1}'", TreeName + Name, x_base.TreeName + x_base.Name));
			for (int l_i = 0; l_i < m_list.Count; l_i++)
				m_list[l_i].compare(((Device)x_base).m_list[l_i]);
		}
		public override UInt16 BitSize
		{
			get
			{
				// Sum of all children's sizes; the size declared to createBitArray must match it.
				return (UInt16)m_list.Sum(l_base => l_base.BitSize);
			}
		}
	}
}
