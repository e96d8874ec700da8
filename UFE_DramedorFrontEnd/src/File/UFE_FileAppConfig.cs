/*
 * Callback signatures for reading and writing app configuration, passing the XML node or writer by
 * reference.
 */
using System.Xml;

namespace UFE_DramedorFrontEnd.File
{
	public delegate void UFE_FileAppConfigReadCallback(ref XmlNode x_xmlNode);
	public delegate void UFE_FileAppConfigWriteCallback(ref XmlWriter x_xmlWriter);
}
