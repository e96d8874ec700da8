// Stand-in for the Cypress CyUSB library and the USB board behind it. The real library and the
// device are not available here; only the types and members that UFE_USBDevice_Win.cs calls are
// given, and every transfer is answered by the simulated board in SimBoard.cs.
// Settings (environment variables, read when a USBDeviceList is constructed; each list owns its
// own simulated board):
//   CYUSB_STUB_MODE         app (default): application firmware, vendor 0x206B product 0x0C00
//                           bootloader: the USB chip's bootloader, vendor 0x04B4 product 0x00F3
//                           none: no device listed
//   CYUSB_STUB_DAQFILE      path of a .daq file whose bytes the board streams on endpoint 0x81
//                           during readout; unset = empty stream
//   CYUSB_STUB_TOP_VERSION  top-design firmware version answered, major.minor, default 3.0
using System;
using System.Collections.Generic;
using System.Threading;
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

    /// <summary>
    /// Lists the one simulated board (or none). Attach and remove events are posted to the
    /// synchronization context current at construction, or raised on a thread-pool thread.
    /// </summary>
    public class USBDeviceList : IDisposable
    {
        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        private readonly SynchronizationContext m_context;
        /// <summary>
        /// On a WinForms thread the events go through a control of that thread: Mono's
        /// WindowsFormsSynchronizationContext posts through one control made by the first thread
        /// that used it, so on any later UI thread its posts are never delivered.
        /// </summary>
        private readonly Control m_invoker;
        private readonly SimBoard m_board;
        private volatile bool m_disposed;

        public USBDeviceList(byte x_deviceMask)
        {
            m_context = SynchronizationContext.Current;
            if (m_context is WindowsFormsSynchronizationContext)
            {
                m_invoker = new Control();
                IntPtr l_handle = m_invoker.Handle;
            }
            m_board = new SimBoard(this, (x_deviceMask & CyConst.DEVICES_CYUSB) != 0);
        }

        public int Count { get { return m_board.Device == null ? 0 : 1; } }

        public USBDevice this[int x_index]
        {
            get
            {
                USBDevice l_device = m_board.Device;
                if (l_device == null || x_index != 0) throw new IndexOutOfRangeException();
                return l_device;
            }
        }

        internal void raise(bool x_attached)
        {
            if (m_disposed) return;
            Action l_call = () =>
            {
                if (!m_disposed) (x_attached ? DeviceAttached : DeviceRemoved)?.Invoke(this, EventArgs.Empty);
            };
            try
            {
                if (m_invoker != null) m_invoker.BeginInvoke(l_call);
                else if (m_context != null) m_context.Post(l_state => l_call(), null);
                else ThreadPool.QueueUserWorkItem(l_state => l_call());
            }
            catch (InvalidOperationException)
            {
                // The list's thread or its control is gone: nobody is left to tell.
            }
        }

        public void Dispose()
        {
            m_disposed = true;
            if (m_invoker != null && !m_invoker.InvokeRequired) m_invoker.Dispose();
        }
    }

    public class USBDevice : IDisposable
    {
        internal USBDevice() { }

        public string FriendlyName { get; protected set; }
        public ushort ProductID { get; protected set; }
        public ushort VendorID { get; protected set; }
        public byte USBAddress { get; protected set; }
        public TreeNode Tree { get; protected set; }
        public void Dispose() { }
    }

    public class CyUSBDevice : USBDevice
    {
        internal SimBoard Board { get; }
        internal readonly List<CyUSBEndPoint> m_endPoints = new List<CyUSBEndPoint>();

        internal CyUSBDevice(SimBoard x_board) { Board = x_board; }

        public CyControlEndPoint ControlEndPt { get; protected set; }

        public CyUSBEndPoint EndPointOf(byte x_address)
        {
            if (x_address == 0) return ControlEndPt;
            return m_endPoints.Find(l_ep => l_ep.Address == x_address);
        }

        public void ReConnect() { Board.reconnect(); }
    }

    public class CyFX3Device : CyUSBDevice
    {
        /// <summary>
        /// Builds the device as the board shows it: the control endpoint, plus the readout (0x01,
        /// 0x81) and serial (0x02, 0x82) bulk endpoints when x_bulk is set.
        /// </summary>
        internal CyFX3Device(SimBoard x_board, ushort x_vendorId, ushort x_productId, string x_name, byte x_address, bool x_bulk)
            : base(x_board)
        {
            VendorID = x_vendorId;
            ProductID = x_productId;
            FriendlyName = x_name;
            USBAddress = x_address;
            ControlEndPt = new CyControlEndPoint(this);
            Tree = new TreeNode(x_name);
            Tree.Nodes.Add(new TreeNode("Control endpoint (0x00)") { Tag = ControlEndPt });
            if (x_bulk)
            {
                m_endPoints.Add(new CyUSBEndPoint(this, 0x01, 16384, 15));
                m_endPoints.Add(new CyUSBEndPoint(this, 0x81, 16384, 15));
                m_endPoints.Add(new CyUSBEndPoint(this, 0x02, 1024, 0));
                m_endPoints.Add(new CyUSBEndPoint(this, 0x82, 1024, 0));
                TreeNode l_interface = new TreeNode("Interface 0");
                foreach (CyUSBEndPoint l_ep in m_endPoints)
                {
                    string l_dir = (l_ep.Address & 0x80) != 0 ? "in" : "out";
                    l_interface.Nodes.Add(new TreeNode(string.Format("Bulk {0} endpoint (0x{1:X2})", l_dir, l_ep.Address)) { Tag = l_ep });
                }
                TreeNode l_config = new TreeNode("Configuration 1");
                l_config.Nodes.Add(l_interface);
                Tree.Nodes.Add(l_config);
            }
        }

        public bool IsBootLoaderRunning() { return Board.isBootLoaderRunning(this); }

        /// <summary> No job calls it: always the failure code 1, nothing done. </summary>
        public int DownloadFw(string x_fileName, FX3_FWDWNLOAD_MEDIA_TYPE x_mediaType) { return 1; }
    }

    public class CyUSBEndPoint
    {
        internal CyUSBDevice Device { get; }

        internal CyUSBEndPoint(CyUSBDevice x_device, byte x_address, int x_maxPktSize, byte x_burst)
        {
            Device = x_device;
            Address = x_address;
            MaxPktSize = x_maxPktSize;
            SSMaxBurst = x_burst;
            TimeOut = 10000;
            XferSize = x_maxPktSize;
        }

        public byte Address { get; protected set; }
        public int MaxPktSize { get; protected set; }
        public byte SSMaxBurst { get; protected set; }
        public uint LastError { get; protected set; }
        public uint NtStatus { get; protected set; }
        public uint UsbdStatus { get; protected set; }
        public uint TimeOut { get; set; }
        public int XferSize { get; set; }

        public virtual bool XferData(ref byte[] x_buf, ref int x_len)
        {
            return Device.Board.bulkXfer(this, x_buf, ref x_len);
        }

        internal void setStatus(uint x_lastError, uint x_ntStatus, uint x_usbdStatus)
        {
            LastError = x_lastError;
            NtStatus = x_ntStatus;
            UsbdStatus = x_usbdStatus;
        }
    }

    public class CyControlEndPoint : CyUSBEndPoint
    {
        internal CyControlEndPoint(CyUSBDevice x_device) : base(x_device, 0x00, 512, 0) { }

        public byte Direction { get; set; }
        public ushort Index { get; set; }
        public byte ReqCode { get; set; }
        public byte ReqType { get; set; }
        public byte Target { get; set; }
        public ushort Value { get; set; }
        public bool bIn { get { return (Direction & 0x80) != 0; } }

        public override bool XferData(ref byte[] x_buf, ref int x_len)
        {
            return Device.Board.controlXfer(this, x_buf, ref x_len);
        }
    }
}
