using System;

namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Provides an array of devices which is a collection of
	/// UFE_IUsbDevice implementations.
	/// </summary>
	public interface UFE_IUsbDeviceList : IDisposable
	{
		/// <summary>
		/// Raised when a device is plugged in or removed.
		/// </summary>
		event UsbAddRemoveHandler DeviceAttached;
		event UsbAddRemoveHandler DeviceRemoved;
		int Count { get; }
		/// <summary>
		/// Index must be from 0 to Count - 1.
		/// </summary>
		UFE_IUsbDevice this[int x_index] { get; }
	}

	public delegate void UsbAddRemoveHandler();
}
