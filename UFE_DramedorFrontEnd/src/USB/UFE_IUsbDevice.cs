using System;

namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Provides Friendly Name, Product ID, Vendor ID and USB Address of a device.
	/// </summary>
	public interface UFE_IUsbDevice
	{
		string FriendlyName { get; }
		UFE_IUsbTreeNode UsbTree { get; }
		UInt16 ProductID { get; }
		UInt16 VendorID { get; }
		byte UsbAddress { get; }
	}
}
