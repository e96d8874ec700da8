/*
 * Binds a named parameter to a VariableStructure and forwards every Base operation (compare, copy,
 * defaults, XML and JSON, bit-array packing) to that structure. SetParam and GetParam add a 16-bit
 * ParamValue on top. SetParam packs the structure into its bit array and reads the bits as a
 * number. GetParam splits a number into bits and unpacks them into the structure. Both throw
 * unless createBitArray has run first, and since that method is protected, a subclass must call
 * it. UsbParam is a fixed structure of USB transfer settings whose accessors rely on the order in
 * which its variables are added.
 */
using System;
using System.Collections;
using System.Xml;

namespace UFE_DramedorFrontEnd.Config
{
	public class SetParam : Param
	{
		public SetParam(string x_name, Base x_parent, UFE_VersionUpdater x_versionUpdater = null)
			: base(x_name, x_parent, x_versionUpdater)
		{
		}

		public UInt16 ParamValue
		{
			get
			{
				// CopyTo into an int array needs room for every bit; the array made by
				// createBitArray has 16 bits, so one int holds them all with its upper half zero.
				int[] l_values = new int[1];
				if (m_bitArray == null)
					throw new ConfigException(string.Format("Set all to bit Array for Param '{0}' is not possible : no bit already array created for this device", TreeName + Name));

				// The structure's current values are packed into the bit array before it is read,
				// so the result reflects the latest variable values.
				m_varStruct.setToBitArray(ref m_bitArray);
				m_bitArray.CopyTo(l_values, 0);

				// Bit i of the array becomes bit i of the number, e.g. bits 0 and 2 set give 5.
				return (UInt16)l_values[0];
			}
		}
	}
	public class GetParam : Param
	{
		public GetParam(string x_name, Base x_parent, UFE_VersionUpdater x_versionUpdater = null)
			: base(x_name, x_parent, x_versionUpdater)
		{
		}
		public UInt16 ParamValue
		{
			set
			{
				if (m_bitArray == null)
					throw new ConfigException(string.Format("Set all to bit Array for Param '{0}' is not possible : no bit already array created for this device", TreeName + Name));

				// For a value of 5 this gives two bytes whose first has bits 0 and 2 set on a
				// little-endian machine, so bit i of the BitArray matches bit i of the value.
				byte[] l_bytes = BitConverter.GetBytes(value);
				BitArray l_bitExtract = new BitArray(l_bytes);
				m_varStruct.setFromBitArray(l_bitExtract);
			}
		}
	}
	public class Param : Base
	{
		public VariableStructure m_varStruct;
		protected BitArray m_bitArray;
		public Param(string x_name, Base x_parent, UFE_VersionUpdater x_versionUpdater = null)
			: base(x_name, x_parent, x_versionUpdater)
		{
			// The structure takes the param's own name, parent and version updater, as it is the
			// one that finds the param's entry in a file.
			m_varStruct = new VariableStructure(x_name, x_parent, x_versionUpdater);
		}

		public override void compare(Base x_base)
		{
			// Only the inner structures are compared, after the other object is confirmed to be a
			// Param; a type mismatch throws instead of returning a result.
			if (!(x_base is Param))
				throw new ConfigException(string.Format("Comparison Error : Param '{0}' is not the same type of '{1}'", TreeName + Name, x_base.TreeName + x_base.Name));
			m_varStruct.compare(((Param)x_base).m_varStruct);
		}
		public override UInt16 BitSize
		{
			get { return m_varStruct.BitSize; }
		}
		public override void checkAndClearBitArray(ref BitArray x_bitArray)
		{
			if (x_bitArray == null)
				throw new ConfigException(string.Format("Check and clear bit Array for device '{0}' is not possible : no bit array created", TreeName + Name));

			m_varStruct.checkAndClearBitArray(ref x_bitArray);
		}

		public override void setDefault()
		{
			m_varStruct.setDefault();
		}

		public override void writeXML(XmlWriter x_writer)
		{
			m_varStruct.writeXML(x_writer);
		}
		public override void writeJson(Newtonsoft.Json.Linq.JArray x_jsonArray)
		{
			m_varStruct.writeJson(x_jsonArray);
		}
		public override void readXML(XmlNode x_node, UFE_VersionNumber x_xmlVersion)
		{
			m_varStruct.readXML(x_node, x_xmlVersion);
		}
		public override void readJson(Newtonsoft.Json.Linq.JArray x_jsonArray, UFE_VersionNumber x_xmlVersion)
		{
			m_varStruct.readJson(x_jsonArray, x_xmlVersion);
		}
		public override void copy(Base x_src)
		{
			if (!(x_src is Param))
				throw new ConfigException(string.Format("Copy source '{0}' incompatible with Param '{1}'", x_src.TreeName + x_src.Name, TreeName + Name));

			m_varStruct.copy(((Param)x_src).m_varStruct);
		}
		public override void setFromBitArray(BitArray x_bitArray)
		{
			m_varStruct.setFromBitArray(x_bitArray);
		}
		public override void setToBitArray(ref BitArray x_bitArray)
		{
			m_varStruct.setToBitArray(ref x_bitArray);
		}
		protected void createBitArray()
		{
			// The structure must fit the 16 bits that ParamValue exchanges; the array is always 16
			// long, so bits past the structure's size stay false.
			if (m_varStruct.BitSize > 16)
				throw new ConfigException(string.Format("Bit size of all structure variables greater than 16-bits '{0}'", TreeName + Name));
			m_bitArray = new BitArray(16);
		}
	}
	public class UsbParam : VariableStructure
	{
		public UsbParam(Base x_parent, bool x_queueEn, UFE_VersionUpdater x_versionUpdater = null)
			: base("UsbParam", x_parent, x_versionUpdater)
		{
			// The accessors below read m_var by position, so these Add calls must keep this order,
			// from Timeout at index 0 through Queues at index 6.
			m_var.Add(new Variable(this, Variable.VarType.UInt32, "Timeout", 0, 0xFFFFFFFF, 32, "1500", 0));
			m_var[0].UnitName = "ms";
			m_var.Add(new Variable(this, Variable.VarType.Bool, "StopOnTimeout", "True", 0));
			m_var.Add(new Variable(this, Variable.VarType.Bool, "AutoResetOnTimeout", "True", 0));
			m_var.Add(new Variable(this, Variable.VarType.UInt16, "PacketSize", 32, 12288, 16, "12288", 0));
			m_var[3].UnitName = "B";
			m_var.Add(new Variable(this, Variable.VarType.Byte, "Packets", 1, 32, 8, "8", 0));
			m_var.Add(new Variable(this, Variable.VarType.UInt32, "FileLimit", 1, 0xFFFFFFFF, 32, "1024", 0));
			m_var[5].UnitName = "KB";
			// Queues is added in both branches so index 6 always exists; without queue support it
			// is created with the same values but marked Graphical.Disabled.
			if (x_queueEn)
				m_var.Add(new Variable(this, Variable.VarType.Byte, "Queues", 1, 8, 8, "1", 0));
			else
				m_var.Add(new Variable(this, Variable.VarType.Byte, "Queues", 1, 8, 8, "1", 0, false, false, false, null, Variable.Graphical.Disabled));
		}
		public Variable Timeout { get { return m_var[0]; } }
		public Variable StopOnTimeout { get { return m_var[1]; } }
		public Variable AutoResetOnTimeout { get { return m_var[2]; } }
		public Variable PacketSize { get { return m_var[3]; } }
		public Variable Packets { get { return m_var[4]; } }
		public Variable FileLimitKB { get { return m_var[5]; } }
		public Variable Queues { get { return m_var[6]; } }
	}
}
