using System;

namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Control endpoint abstraction.
	/// <br/>
	/// Exposes the request fields and the Read / Write transfers,
	/// for use by class / vendor designs.
	/// </summary>
	public interface UFE_ICyControlEndPoint : UFE_ICyUsbEndPoint
	{
		/// <summary>
		/// x_len gives the length to transfer and returns the number of bytes actually moved.
		/// </summary>
		bool Read(byte[] x_buff, ref int x_len);
		bool Write(byte[] x_buff, ref int x_len);

		UInt16 Index { get; set; }
		byte ReqCode { get; set; }
		byte ReqType { get; set; }
		byte Target { get; set; }
		UInt16 Value { get; set; }
	}
}
