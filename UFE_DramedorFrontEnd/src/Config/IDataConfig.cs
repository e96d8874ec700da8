/*
 * Exposes a configuration's root name, devices, versions, device memory size, and hardware and
 * firmware identifier lists.
 */
using System;

namespace UFE_DramedorFrontEnd.Config
{
	public interface IDataConfig
	{
		string RootName { get; }
		Device[] Devices { get; }
		UFE_VersionNumber Version { get; }
		UFE_VersionNumber MinFpgaVersion { get; }
		UInt16 DeviceMemorySize { get; }
		UFE_VersionIdentifierList HardwareVIds { get; }
		UFE_VersionIdentifierList FirmwareVIds { get; }
	}
}
