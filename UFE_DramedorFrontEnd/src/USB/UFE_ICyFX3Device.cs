namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Provides a Control EP0 XferData abstraction for implementing FX3 VendorRequest.
	/// <br/>
	/// Bulk transfers occur via the bulk EPs.
	/// </summary>
	public interface UFE_ICyFX3Device : UFE_IUsbDevice
	{
		/// <summary>
		/// Loads a firmware file into the chosen media and reports the result as an error code.
		/// </summary>
		FX3_FWDWNLOAD_ERROR_CODE DownloadFw(string x_filename, FX3_FWDWNLOAD_MEDIA_TYPE x_enMediaType);

		/// <summary>
		/// This is a boolean property which returns a TRUE if bootloader binary is running
		/// in the FX3 else returns FALSE.
		/// </summary>
		bool IsBootLoaderRunning { get; }
	}
}
