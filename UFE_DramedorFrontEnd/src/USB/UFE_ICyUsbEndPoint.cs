using System;

namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Bulk Read and Bulk Write USB transfers occur on individual endpoints.
	/// <br/>
	/// Endpoints are accessed for a given device via the
	/// CyUSBDevice.Endpoints property; or if the Endpoint Index is known,
	/// via the CyUSBDevice.EndPointOf() method for efficiency.
	/// <br/>
	/// This interface must be implemented.
	/// </summary>
	public interface UFE_ICyUsbEndPoint
	{
		byte Address { get; }
		/// <summary>
		/// Largest packet size the endpoint accepts, in bytes.
		/// </summary>
		int MaxPacketSize { get; }
		byte SSMaxBurst { get; }
		uint LastError { get; }
		UInt32 NtStatus { get; }
		UInt32 UsbdStatus { get; }

		/// <summary>
		/// Transfer timeout; for CyUSB endpoints it is in milliseconds.
		/// </summary>
		UInt32 TimeOut { get; set; }
		int XferSize { get; set; }
		/// <summary>
		/// Carries out a transfer in the endpoint's own direction; x_len is updated with the bytes
		/// moved.
		/// </summary>
		bool XferData(byte[] x_buff, ref int x_len);
	}
}
