namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Provides device abstractions via the ControlEndPt endpoint,
	/// and a link to the RootNode of the device USB tree.
	/// </summary>
	public interface UFE_ICyUsbDevice : UFE_IUsbDevice
	{
		/// <summary>
		/// Endpoint 0, used for vendor and class requests.
		/// </summary>
		UFE_ICyControlEndPoint ControlEndPt { get; }
		/// <summary>
		/// Looks up an endpoint by its USB address.
		/// </summary>
		UFE_ICyUsbEndPoint EndPointOf(byte x_address);
		void ReConnect();
	}
}
