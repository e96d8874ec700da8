// Stand-in for the Cypress CyUSB library and the USB board behind it. The real library and the
// device are not available here; only the types and members that UFE_USBDevice_Win.cs calls are
// given. The device behind them is filled in by the simulated board.
using System;
using System.Windows.Forms;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 0x01;
    }

    public enum FX3_FWDWNLOAD_MEDIA_TYPE
    {
        RAM = 0x01,
        I2CE2PROM = 0x02,
        SPIFLASH = 0x03
    }

    public class USBDeviceList : IDisposable
    {
        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        public USBDeviceList(byte x_deviceMask) { }

        public int Count { get { return 0; } }
        public USBDevice this[int x_index] { get { throw new IndexOutOfRangeException(); } }
        public void Dispose() { }
    }

    public class USBDevice : IDisposable
    {
        public string FriendlyName { get; protected set; }
        public ushort ProductID { get; protected set; }
        public ushort VendorID { get; protected set; }
        public byte USBAddress { get; protected set; }
        public TreeNode Tree { get; protected set; }
        public void Dispose() { }
    }

    public class CyUSBDevice : USBDevice
    {
        public CyControlEndPoint ControlEndPt { get; protected set; }
        public CyUSBEndPoint EndPointOf(byte x_address) { return null; }
        public void ReConnect() { }
    }

    public class CyFX3Device : CyUSBDevice
    {
        public bool IsBootLoaderRunning() { return false; }
        public int DownloadFw(string x_fileName, FX3_FWDWNLOAD_MEDIA_TYPE x_mediaType) { return 1; }
    }

    public class CyUSBEndPoint
    {
        public byte Address { get; protected set; }
        public int MaxPktSize { get; protected set; }
        public byte SSMaxBurst { get; protected set; }
        public uint LastError { get; protected set; }
        public uint NtStatus { get; protected set; }
        public uint UsbdStatus { get; protected set; }
        public uint TimeOut { get; set; }
        public int XferSize { get; set; }
        public virtual bool XferData(ref byte[] x_buf, ref int x_len) { x_len = 0; return false; }
    }

    public class CyControlEndPoint : CyUSBEndPoint
    {
        public byte Direction { get; set; }
        public ushort Index { get; set; }
        public byte ReqCode { get; set; }
        public byte ReqType { get; set; }
        public byte Target { get; set; }
        public ushort Value { get; set; }
        public bool bIn { get { return (Direction & 0x80) != 0; } }
    }
}
