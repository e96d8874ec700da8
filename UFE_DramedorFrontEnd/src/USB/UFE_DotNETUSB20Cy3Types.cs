namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// These follow the USB bmRequestType bit layout: direction in bit 7, type in bits 5 to 6,
	/// recipient in bits 0 to 4.
	/// </summary>
	public static class Const
	{
		public const byte DIR_TO_DEVICE = 0x00;
		public const byte DIR_FROM_DEVICE = 0x80;
		/// <summary>
		/// Vendor request type; OR it with a direction and a target, e.g. 0x80 | 0x40 | 0x02 gives
		/// 0xC2.
		/// </summary>
		public const byte REQ_VENDOR = 0x40;
		public const byte REQ_CLASS = 0x20;
		public const byte TGT_ENDPT = 0x02;
		public const byte SINGLE_XFER_LEN = 38;
		/// <summary>
		/// All bits set, the largest uint value.
		/// </summary>
		public const uint INFINITE = 0xffffffff;
	}

	/// <summary>
	/// Result codes of a firmware download.
	/// </summary>
	public enum FX3_FWDWNLOAD_ERROR_CODE
		: int
	{
		SUCCESS							  = 0,   /* Operation was successful.                   */
		FAILED							  = 1,   /* Failed to load firmware.                    */
		INVALID_MEDIA_TYPE			    = 2,   /* Invalid media type specified for download.  */
		INVALID_FWSIGNATURE			    = 3,   /* Signature of firmware binary is corrupt.    */
		DEVICE_CREATE_FAILED		    = 4,   /* Device not found or not available           */
		INCORRECT_IMAGE_LENGTH		    = 5,   /* The firmware binary loaded is corrupt.      */
		INVALID_FILE				    = 6,   /* The specified firmware binary is invalid.   */
		SPILASH_ERASE_FAILED		    = 7,   /* Failed to erase SPI Flash.                  */
		CORRUPT_FIRMWARE_IMAGE_FILE	    = 8,   /* Failed to read firmware file, file corrupt  */
		EXCEED_IMAGE_LENGTH   		    = 9,   /* Firmware image is too large */
		I2CE2PROM_UNKNOWN_I2C_SIZE	    = 10   /* Unsupported I2C eeprom */
	};

	/// <summary>
	/// Where the firmware is loaded to.
	/// </summary>
	public enum FX3_FWDWNLOAD_MEDIA_TYPE
		: int
	{
		RAM			= 0x01,
		I2CE2PROM	= 0x02,
		SPIFLASH	= 0x03
	}
}
