/*
 * Lets configuration readers find values saved by older file versions. Each UFE_VersionChange
 * records, for the config version where a change took effect, an earlier name, an earlier parent
 * path and/or a formula that converts an old value. UFE_VersionUpdater keeps these changes sorted
 * by version. Given the version a file was written with, it locates the old XML node or attribute
 * through the earliest change newer than that file. It also runs every newer conversion formula on
 * a value, oldest first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace UFE_DramedorFrontEnd.Config
{

	public class UFE_VersionChange
	{
		public UFE_VersionNumber ConfigVersion { get; private set; }
		public string PreviousName { get; private set; }
		public string PreviousParent { get; private set; }
		public string ConversionFormula { get; private set; }

		public bool HasPreviousName
		{
			get { return !string.IsNullOrWhiteSpace(PreviousName); }
		}
		public bool HasPreviousParent
		{
			get { return !string.IsNullOrWhiteSpace(PreviousParent); }
		}
		public bool HasConversionFormula
		{
			get { return !string.IsNullOrWhiteSpace(ConversionFormula); }
		}

		public UFE_VersionChange(string x_configVersion, string x_previousName, string x_previousParent = null, string x_conversionFormula = null)
		{
			// A change with neither an old name nor a formula would have no effect, so it is
			// rejected; a parent path alone is not enough.
			if (string.IsNullOrWhiteSpace(x_previousName) && string.IsNullOrWhiteSpace(x_conversionFormula))
			{
				throw new ConfigException("VersionUpdate must have either a previous name or a conversion formula");
			}

			this.ConfigVersion = new UFE_VersionNumber(x_configVersion);
			this.PreviousName = x_previousName;
			this.PreviousParent = x_previousParent;
			this.ConversionFormula = x_conversionFormula;
		}

		static DataTable m_dataTable;
		public bool UpdateValue(ref string x_value)
		{
			bool l_converted = HasConversionFormula;

			if (l_converted)
			{
				if (m_dataTable == null)
				{
					// Shared for speed, but a DataTable is not thread safe
					m_dataTable = new DataTable();
				}
				// Every occurrence of the text "value" in the formula is replaced by the current
				// value before DataTable.Compute evaluates it; e.g. formula "value*2" with "10"
				// becomes "10*2", evaluates to 20 and is stored as "20" in invariant culture.
				x_value = Convert.ToString(m_dataTable.Compute(ConversionFormula.Replace("value", x_value), string.Empty), CultureInfo.InvariantCulture);
			}

			return l_converted;
		}
	}

	public class UFE_VersionUpdater
	{
		UFE_VersionChange[] m_versionChanges;
		public IReadOnlyList<UFE_VersionChange> VersionChanges { get { return m_versionChanges; } }

		public UFE_VersionUpdater(IEnumerable<UFE_VersionChange> x_versionChanges)
		{
			if (x_versionChanges == null) { throw new ConfigException("VersionMigrator null parameter: x_versionChanges"); }

			// Sorted ascending so that lookups pick the earliest matching change and conversions
			// run oldest first.
			m_versionChanges = x_versionChanges.OrderBy(v => v.ConfigVersion, UFE_VersionNumber.Comparer).ToArray();
			if (m_versionChanges.Length == 0) { throw new ConfigException("VersionMigrator empty list: x_versionChanges"); }
		}

		public XmlAttribute FindXMLAttribute(XmlNode x_parentNode, UFE_VersionNumber x_xmlVersion)
		{
			XmlAttribute l_foundAttribute = null;
			XmlNode l_foundNode = x_parentNode;

			// Takes the earliest rename whose version is later than the file's; e.g. with renames
			// at 1.2 and 2.0, a 1.0 file uses the 1.2 entry, while a 2.0 file matches none and
			// this returns null.
			var l_change = m_versionChanges.Where(v => v.HasPreviousName && v.ConfigVersion.CompareTo(x_xmlVersion) > 0).FirstOrDefault();
			if (l_change != null)
			{
				if (l_change.HasPreviousParent)
				{
					// The old parent is a backslash-separated path relative to the given node,
					// where ".." steps to the parent and any other segment selects a child; a
					// missing segment stops the walk and no attribute is returned.
					var l_splitPreviousParent = l_change.PreviousParent.Split('\\');
					for (int i = 0; i < l_splitPreviousParent.Length; i++)
					{
						if (l_splitPreviousParent[i] == "..")
							l_foundNode = l_foundNode.ParentNode;
						else
						{
							l_foundNode = l_foundNode.SelectSingleNode(l_splitPreviousParent[i]);

							// if not found : try new naming
							if (l_foundNode == null)
							{
								break;
							}
						}
					}
				}
				if (l_foundNode != null)
					l_foundAttribute = l_foundNode.Attributes[l_change.PreviousName];
			}

			return l_foundAttribute;
		}
		public XmlNode FindXMLNode(XmlNode x_parentNode, UFE_VersionNumber x_xmlVersion)
		{
			XmlNode l_foundNode = null;

			var l_change = m_versionChanges.Where(v => v.HasPreviousName && v.ConfigVersion.CompareTo(x_xmlVersion) > 0).FirstOrDefault();
			if (l_change != null)
			{
				if (l_change.HasPreviousParent)
				{
					l_foundNode = x_parentNode;
					var l_splitPreviousParent = l_change.PreviousParent.Split('\\');
					for (int i = 0; i < l_splitPreviousParent.Length; i++)
					{
						if (l_splitPreviousParent[i] == "..")
							l_foundNode = l_foundNode.ParentNode;
						else
						{
							l_foundNode = l_foundNode.SelectSingleNode(l_splitPreviousParent[i]);

							// if not found : try new naming
							if (l_foundNode == null)
							{
								break;
							}
						}
					}
					if (l_foundNode != null)
						l_foundNode = l_foundNode.SelectSingleNode(l_change.PreviousName);
				}
				else
					l_foundNode = x_parentNode.SelectSingleNode(l_change.PreviousName);
			}

			return l_foundNode;
		}
		public bool UpdateValue(ref string x_value, UFE_VersionNumber x_xmlVersion)
		{
			bool l_updated = false;

			if (x_value != null)
			{
				// Every conversion newer than the file applies, each to the previous result, so a
				// value from a very old file passes through all intermediate formulas; a null
				// value is left as is and false is returned.
				var l_changes = m_versionChanges.Where(v => v.HasConversionFormula && v.ConfigVersion.CompareTo(x_xmlVersion) > 0);
				foreach (var l_change in l_changes)
				{
					if (l_change.UpdateValue(ref x_value))
						l_updated = true;
				}
			}

			return l_updated;
		}
	}
}
