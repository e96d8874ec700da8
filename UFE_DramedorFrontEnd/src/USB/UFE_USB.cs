/*
 * Finds the board among the attached USB devices, binds its endpoints and queries its firmware
 * through control requests. The constructor hooks the caller's attach and remove handlers to a
 * device list. The UI then calls setDevice, which fills a ComboBox and passes the chosen index to
 * selectDevice. selectDevice resets per-device state and binds Device and its endpoints through
 * getEndpointsOfNode. For the application product ID only, it then reads the firmware version and
 * after that the DMA layout; this order is needed because getDmaInfo decides UART support from
 * FX3FwVersion. Every control request sets the fields of Device.ControlEndPt just before its Read,
 * so those fields are shared state between calls.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace UFE_DramedorFrontEnd.USB
{
    public class UFE_USB : IDisposable
    {
        /// <summary>
        /// selectDevice queries firmware only when both m_dramedorVendorID and m_dramedorProductID
        /// match. A device with m_cypressVendorID gets endpoints and a name but no firmware
        /// requests.
        /// </summary>
        private const Int16 m_dramedorVendorID   = 0x206B;
        private const Int16 m_dramedorProductID  = 0x0C00;   
        private const Int16 m_cypressVendorID = 0x04B4;
        #region /////////////////// FX3_PINNOUTS //////////////////////
        /// <summary>
        /// Chooses what setDevice does: ATTACH and REMOVE rebuild the ComboBox list, while SELECT
        /// takes the user's current choice.
        /// </summary>
        public enum SetDevice { ATTACH, REMOVE, SELECT};
        #endregion

        #region /////////////////// CLASS ATTRIBUTES //////////////////

        /// <summary>
        /// Created by selectDevice only when the firmware reports UART support and OnSerial was
        /// requested; setNull drops it.
        /// </summary>
        public  UFE_SerialCom           m_serial;

        /// <summary>
        /// Set once from the constructor argument and asks for a serial channel. OnSerialDetected
        /// records whether one was actually opened for the current device.
        /// </summary>
        public  bool                    OnSerial            { get; private set; }
        public  bool                    OnSerialDetected    { get; private set; }
        /// <summary>
        /// True only while the selected device carries m_dramedorProductID; this is the value
        /// selectDevice passes to m_FEBSelected.
        /// </summary>
        public  bool                    IsApplicationPIDrunning { get; private set; }

        /// <summary>
        /// FX3DMAInfo is a struct, so this returns a copy: callers get a snapshot that later
        /// getDmaInfo calls do not update.
        /// </summary>
        public  FX3DMAInfo		        DMAinfo 			{ get { return m_DMAinfo; }}

        /// <summary>
        /// Null until a version read succeeds on an application device. enableLed and getDmaInfo
        /// treat null as firmware without LED or UART support.
        /// </summary>
        public  UFE_VersionNumber       FX3FwVersion        { get; private set; }
        public  UFE_IUsbDeviceList      Devices             { get; private set; }
        public  UFE_ICyUsbDevice        Device              { get; private set; }
        public  UFE_ICyControlEndPoint  EndPointCtrl        { get; private set; }
        public  UFE_ICyUsbEndPoint      ReadoutEPOut        { get; private set; }
        public  UFE_ICyUsbEndPoint      ReadoutEPIn         { get; private set; }
        public  UFE_ICyUsbEndPoint      SerialComEPOut      { get; private set; }
        public  UFE_ICyUsbEndPoint      SerialComEPIn       { get; private set; }

        /// <summary>
        /// MaxPacketSize covers a whole burst, so dividing by the burst length gives one packet:
        /// 16384 / (15 + 1) = 1024. SSMaxBurst is a byte, so the divisor is at least 1, but a null
        /// endpoint throws.
        /// </summary>
        public  int                     ReadoutEPInPacketSize   { get { return ReadoutEPIn  .MaxPacketSize/(ReadoutEPIn  .SSMaxBurst+1); } }
        public  int                     ReadoutEPOutPacketSize  { get { return ReadoutEPOut .MaxPacketSize/(ReadoutEPOut .SSMaxBurst+1); } } 

        /// <summary>
        /// Bus id as shown before the colon in the ComboBox text (UsbAddress - 1); setDevice
        /// reselects the device with this id after each list rebuild. Its starting value 0 matches
        /// a device at UsbAddress 1.
        /// </summary>
        private int                     m_deviceBusSelected     = 0;
        /// <summary>
        /// Invoked at the end of every selectDevice call with IsApplicationPIDrunning.
        /// </summary>
        private Action<bool>            m_FEBSelected;       
        private FX3DMAInfo              m_DMAinfo;

        #endregion

        #region /////////////// CLASS INNER ATTRIBUTES ////////////////

		/// <summary>
		/// DMA layout of one endpoint: buffer size counted in USB packets, the same size in bytes,
		/// and the number of buffers.
		/// </summary>
		public struct DMAInfo
		{
			public byte  m_bufferUSBPacketMultiple;
			public UInt32 m_bufferSize;
			public byte  m_bufferNb;
		};

         /// <summary>
         /// One DMAInfo per endpoint, in the order the firmware sends them in getDmaInfo's reply.
         /// </summary>
         public struct FX3DMAInfo
		{
			public DMAInfo m_readoutEPIn;
			public DMAInfo m_readoutEPOut;
			public DMAInfo m_serialComEPIn;
			public DMAInfo m_serialComEPOut;
		};

        #endregion

        #region ////////////////// INSTANCE //////////////////////

        /// <summary>
        /// Only subscribes to the device list. No device is selected until setDevice or
        /// selectDevice runs, so Device and the endpoints start out null.
        /// </summary>
        public UFE_USB(UsbAddRemoveHandler x_deviceAttached, UsbAddRemoveHandler x_deviceRemoved, Action<bool> x_FEBSelected, bool x_onSerial = false)
        {
            Devices = UFE_USBDeviceListFactory.CreateDeviceList(new[] { m_dramedorVendorID, m_cypressVendorID });
            Devices.DeviceAttached += x_deviceAttached;
            Devices.DeviceRemoved += x_deviceRemoved;

            OnSerial            = x_onSerial;
            OnSerialDetected    = false;
            m_FEBSelected       = x_FEBSelected;
        }

        /// <summary>
        /// The list's Dispose disposes its CyUSB list. All device and endpoint references are
        /// cleared, so a later call that uses Device throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Devices?.Dispose();
            Devices = null;
            Device = null;
            EndPointCtrl = null;
            ReadoutEPOut = null;
            ReadoutEPIn = null;
            SerialComEPOut = null;
            SerialComEPIn = null;
        }

        #endregion

        #region ////////////////// FUNCTIONS //////////////////////

        /// <summary>
        /// Binds endpoints by USB address; bit 7 set (0x81, 0x82) marks the IN direction. The
        /// readout pair must exist, since its TimeOut is set without a null check. The serial pair
        /// is optional and gets a fixed 2000 ms timeout.
        /// </summary>
        public void setEndPoint(uint x_msReadoutTimeout = 1000)
        {
            ReadoutEPOut            = Device.EndPointOf(0x01);
            ReadoutEPOut.TimeOut    = x_msReadoutTimeout;
            ReadoutEPIn             = Device.EndPointOf(0x81);
            ReadoutEPIn.TimeOut     = x_msReadoutTimeout;
            SerialComEPIn           = Device.EndPointOf(0x82);
            if (SerialComEPIn != null)  SerialComEPIn.TimeOut   = 2000;
            SerialComEPOut          = Device.EndPointOf(0x02);
            if (SerialComEPOut != null) SerialComEPOut.TimeOut  = 2000;
            EndPointCtrl            = Device.ControlEndPt;
        }

        /// <summary>
        /// Returns to the no-device state: endpoints, serial channel and all DMA fields are
        /// cleared. FX3FwVersion and IsApplicationPIDrunning are left for selectDevice to reset.
        /// </summary>
        public void setNull()
        {
            m_serial = null;
            Device = null;
            ReadoutEPIn = null;
            ReadoutEPOut = null;
            SerialComEPIn = null;
            SerialComEPOut = null;
            EndPointCtrl = null;
            clearDMAinfo();
            OnSerialDetected = false;
        }

        /// <summary>
        /// Reads the number before the first colon of a ComboBox item, so "3:(0x...) name" gives 3.
        /// Text without a leading number throws FormatException, and a value above 255 throws
        /// OverflowException.
        /// </summary>
        public static byte getBusId(string x_devNameText)
        {
            string[] busDecompose = x_devNameText.Split(':');
            return Convert.ToByte(busDecompose[0]);
        }

        public string setDevice(SetDevice x_type, ComboBox x_cBox)
        {
            int selIndex = -1;
            if (x_type == SetDevice.REMOVE || x_type == SetDevice.ATTACH)
            {
                // Rebuilding from scratch keeps each item index equal to its Devices index, which
                // selectDevice relies on.
                if (x_cBox.Items.Count > 0) x_cBox.Items.Clear();

                for (int devIterator = 0; devIterator < Devices.Count; devIterator++)
                {
                    var device = Devices[devIterator];

                    string itemName = (device.UsbAddress-1) + ":(0x" + device.VendorID.ToString("X4") + " - 0x" + device.ProductID.ToString("X4") + ") " + device.FriendlyName;

                    x_cBox.Items.Add(itemName);

                    // Matching by bus id rather than by index keeps the same board selected when
                    // another device is attached or removed ahead of it.
                    if(m_deviceBusSelected == device.UsbAddress-1)
                        selIndex = devIterator;
                }

                // When the previous board is gone, selIndex stays -1 and selectDevice below clears
                // Device.
                if (selIndex >= 0)
                {
                    x_cBox.SelectedIndex = selIndex;
                }
            }
            else // SetDevice.SELECT :
            {
                // The parsed bus id is remembered so the next ATTACH or REMOVE rebuild reselects
                // this device.
                m_deviceBusSelected = getBusId(x_cBox.Text);
                selIndex            = x_cBox.SelectedIndex;
            }

            return selectDevice(selIndex);
        }

        public string selectDevice(int x_deviceIndex)
        {
            string name       = "Dramedor Front End Interface - no device";
            UFE_IUsbDevice dev      = null;
      
            // Per-device state is reset first, so a failed or different selection never keeps the
            // previous board's version or serial flag.
            IsApplicationPIDrunning = false;
            FX3FwVersion            = null;
            OnSerialDetected        = false;

            // Receives -1 from setDevice when no item matched the remembered bus id.
            if (x_deviceIndex < 0 || x_deviceIndex >= Devices.Count)
            {
                Device = null;
            }
            else
            {
                dev = Devices[x_deviceIndex];
                if(dev != null)
                {
                    if (dev.VendorID  == m_dramedorVendorID)
                    {
                        Device = (UFE_ICyUsbDevice)dev;

                        // Endpoints must be bound before getDmaInfo, whose buffer sizes read
                        // ReadoutEPInPacketSize and the serial endpoints.
                        getEndpointsOfNode(Device.UsbTree);

                        name                    = Device.FriendlyName;
                        IsApplicationPIDrunning = dev.ProductID == m_dramedorProductID;

                        if (IsApplicationPIDrunning)
                        {
                            // The version is read before getDmaInfo, which sizes its request from
                            // FX3FwVersion.
                            FX3FwVersion = getVersion();

                            bool isUart;
                            getDmaInfo(out isUart);

                            // A serial channel needs both the firmware's UART support and the
                            // constructor's OnSerial request.
                            if (isUart && OnSerial)
                            {
                                m_serial = new UFE_SerialCom(this);
                                OnSerialDetected = true;
                            }
                        }
                    }
                    else if (dev.VendorID == m_cypressVendorID)
                    {
                        // This branch reads no firmware data, so IsApplicationPIDrunning stays
                        // false and FX3FwVersion stays null.
                        Device = (UFE_ICyUsbDevice)dev;

                        getEndpointsOfNode(Device.UsbTree);

                        name = Device.FriendlyName;
                    }
                    // Another vendor's device is no board: the previous board's device and
                    // endpoints are dropped with the rest.
                    else setNull();
                }
                else setNull();
            }

            // Runs on every path, including those with no device, and passes false unless an
            // application device was found.
            m_FEBSelected.Invoke(IsApplicationPIDrunning);

            return name;
        }

        /// <summary>
        /// Walks the tree depth-first. Each leaf that holds a non-control endpoint triggers
        /// setEndPoint(1500), which fetches all four endpoints from Device by address rather than
        /// from the leaf, so repeated calls bind the same endpoints. If no such leaf exists, the
        /// endpoint properties keep their previous values.
        /// </summary>
        private void getEndpointsOfNode(UFE_IUsbTreeNode x_devTree)
        {
            if (x_devTree.Nodes.Count > 0)
            {
                foreach (var node in x_devTree.Nodes)
                {
                    getEndpointsOfNode(node);
                }
            }
            else
            {
                var endPoint = x_devTree.EndPoint;
                // Leaves whose text contains "Control" are skipped by name alone.
                if(endPoint != null && !x_devTree.FriendlyName.Contains("Control"))
                {
                    setEndPoint(1500);
                }
            }
        }

        /// <summary>
        /// Sends request 0x23 with value 2 as a one-byte control read; both the returned byte and
        /// the success flag are discarded.
        /// </summary>
        public void wrappupEP2InDMA()
        {
            Device.ControlEndPt.ReqType             = 0x20;
            Device.ControlEndPt.Target              = 0x02;
            Device.ControlEndPt.ReqCode             = 0x23;
            Device.ControlEndPt.Value               = 0x02;
            Device.ControlEndPt.Index               = 0x00;
            byte[]      buff                        = new byte[1];
            int         len                         = 1;
            Device.ControlEndPt.Read(buff, ref len);
        }

        public void resetEPxInDMA(byte x_ep)
        {
            // Checked before the control endpoint is touched, so a bad value sends nothing: 1 and
            // 2 pass, while 0 or 3 throws.
            if (x_ep > 0x02 || x_ep == 0x00) throw new System.IndexOutOfRangeException("Reset EPIN DMA : EP must be set between 1 and 2");

            Device.ControlEndPt.ReqType             = 0x20;
            Device.ControlEndPt.Target              = 0x02;
            Device.ControlEndPt.ReqCode             = 0x24;
            // The endpoint number travels in the request's Value field.
            Device.ControlEndPt.Value               = x_ep;
            Device.ControlEndPt.Index               = 0x00;
            byte[]      buff                        = new byte[1];
            int         len                         = 1;
            Device.ControlEndPt.Read(buff, ref len);
        }

        /// <summary>
        /// Request 0x20 returns two bytes with the minor number first: {0x02, 0x00} becomes version
        /// 0.2, taking the major number from buff[1] and the minor from buff[0]. A failed read
        /// returns null.
        /// </summary>
        private UFE_VersionNumber getVersion()
        {
            UFE_VersionNumber vRet  = null;
            Device.ControlEndPt.ReqType = 0x20;
            Device.ControlEndPt.Target  = 0x02;
            Device.ControlEndPt.ReqCode = 0x20;
            Device.ControlEndPt.Value   = 0x00;
            Device.ControlEndPt.Index   = 0x00;
            byte[] buff  = new byte[2];
            int    len   = 2;
            if(Device.ControlEndPt.Read(buff, ref len))
                vRet = new UFE_VersionNumber((UInt16)(buff[1]), (UInt16)(buff[0]));

            return vRet;
        }

        public bool enableLed(bool x_enable)
        {
            bool ret = false;
            // Only firmware newer than 0.1 gets this request. Older or unknown firmware returns
            // false without any transfer.
            if(FX3FwVersion != null && FX3FwVersion > new UFE_VersionNumber(0x00, 0x01))
            {
                Device.ControlEndPt.ReqType = 0x20;
                Device.ControlEndPt.Target  = 0x02;
                Device.ControlEndPt.ReqCode = 0x22;

                // The value is inverted: enabling sends 0 and disabling sends 1.
                Device.ControlEndPt.Value = (UInt16)(x_enable ? 0x00 : 0x01);
                Device.ControlEndPt.Index = 0x00;
                byte[] buff = new byte[1];
                int len = 1;
                if (Device.ControlEndPt.Read(buff, ref len))
                    ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Request 0x21 returns two bytes per endpoint, the packet multiple and then the buffer
        /// count, in the order readout IN, readout OUT, serial IN, serial OUT. Firmware newer than
        /// 0.1 sends all four pairs (8 bytes); older firmware sends only the readout pairs (4
        /// bytes). x_uart is set from the version even when the read fails.
        /// </summary>
        private bool getDmaInfo(out bool x_uart)
        {
            bool ret = false;
            Device.ControlEndPt.ReqType = 0x20;
            Device.ControlEndPt.Target  = 0x02;
            Device.ControlEndPt.ReqCode = 0x21;
            Device.ControlEndPt.Value   = 0x00;
            Device.ControlEndPt.Index   = 0x00;

            x_uart = FX3FwVersion != null ? FX3FwVersion > new UFE_VersionNumber(0x00, 0x01) : false; // Version 0.2 and later add UART

            int len     = x_uart ? 8 : 4;
            byte[] buff = new byte[len];
            
            if (Device.ControlEndPt.Read(buff, ref len))
            {
                m_DMAinfo.m_readoutEPIn.m_bufferUSBPacketMultiple 	= buff[0];
				m_DMAinfo.m_readoutEPIn.m_bufferNb 					= buff[1];
                // Byte size is packet size times the multiple: 1024-byte packets with a multiple
                // of 16 give 16384.
                m_DMAinfo.m_readoutEPIn.m_bufferSize 				= (UInt32)(ReadoutEPInPacketSize*buff[0]);

                m_DMAinfo.m_readoutEPOut.m_bufferUSBPacketMultiple  = buff[2];
				m_DMAinfo.m_readoutEPOut.m_bufferNb 				= buff[3];
                m_DMAinfo.m_readoutEPOut.m_bufferSize 				= (UInt32)(ReadoutEPOutPacketSize*buff[2]);

                if (x_uart)
                {
                    // Serial packet size uses the same per-burst division as
                    // ReadoutEPInPacketSize. Both serial endpoints must be bound whenever x_uart
                    // is true.
                    int packetSize = SerialComEPIn.MaxPacketSize / (SerialComEPIn.SSMaxBurst + 1);
                    m_DMAinfo.m_serialComEPIn.m_bufferUSBPacketMultiple = buff[4];
                    m_DMAinfo.m_serialComEPIn.m_bufferNb = buff[5];
                    m_DMAinfo.m_serialComEPIn.m_bufferSize = (UInt32)(packetSize * buff[4]);

                    packetSize = SerialComEPOut.MaxPacketSize / (SerialComEPOut.SSMaxBurst + 1);
                    m_DMAinfo.m_serialComEPOut.m_bufferUSBPacketMultiple = buff[6];
                    m_DMAinfo.m_serialComEPOut.m_bufferNb = buff[7];
                    m_DMAinfo.m_serialComEPOut.m_bufferSize = (UInt32)(packetSize * buff[6]);
                }
                else
                {
                    // Without UART only the serial entries are zeroed, which keeps the readout
                    // values just read.
                    clearDMAinfo(true);
                }

                ret = true;
            }
            else
                clearDMAinfo();

            return ret;
        }

        /// <summary>
        /// With x_uartOnly true only the two serial entries are zeroed; with false all four are.
        /// </summary>
        private void clearDMAinfo(bool x_uartOnly = false)
        {
            if(!x_uartOnly)
            {
                m_DMAinfo.m_readoutEPIn.m_bufferUSBPacketMultiple = 0;
                m_DMAinfo.m_readoutEPIn.m_bufferNb                = 0x00;
                m_DMAinfo.m_readoutEPIn.m_bufferSize              = 0;
                m_DMAinfo.m_readoutEPOut.m_bufferUSBPacketMultiple= 0;
                m_DMAinfo.m_readoutEPOut.m_bufferNb               = 0x00;
                m_DMAinfo.m_readoutEPOut.m_bufferSize             = 0;
            }

            m_DMAinfo.m_serialComEPIn.m_bufferUSBPacketMultiple = 0;
            m_DMAinfo.m_serialComEPIn.m_bufferNb = 0x00;
            m_DMAinfo.m_serialComEPIn.m_bufferSize = 0;
            m_DMAinfo.m_serialComEPOut.m_bufferUSBPacketMultiple = 0;
            m_DMAinfo.m_serialComEPOut.m_bufferNb = 0x00;
            m_DMAinfo.m_serialComEPOut.m_bufferSize = 0;
        }

        /// <summary>
        /// Queries the device again through getDmaInfo rather than reusing DMAinfo, then formats
        /// one block per endpoint. When the read fails, x_str stays empty and false is returned.
        /// The serial blocks appear only when this call's isUart is true.
        /// </summary>
        public bool getDmaSize(out string x_str)
        {
            bool isUart;
            bool ret    = getDmaInfo(out isUart);
            x_str       = "";

			if(ret)
			{
                x_str += "GPIF to USB :\r\n";
                x_str += string.Format("  - EP = 0x{0:X}\r\n",        ReadoutEPIn.Address);
                x_str += string.Format("  - Packet Size = {0}\r\n",   ReadoutEPInPacketSize);
                x_str += string.Format("  - Burst Len = {0}\r\n",     ReadoutEPIn.SSMaxBurst+1);
                // Multiplies back by the burst length: (15 + 1) × 1024 = 16384.
                x_str += string.Format("  - Max Packet Size = {0}\r\n", (ReadoutEPIn.SSMaxBurst+1) * ReadoutEPInPacketSize);
                x_str += string.Format("  - Dma buffer size = {0} x PacketSize = {1}\r\n", m_DMAinfo.m_readoutEPIn.m_bufferUSBPacketMultiple, m_DMAinfo.m_readoutEPIn.m_bufferSize);
                x_str += string.Format("  - Dma buffers nb = {0}\r\n", m_DMAinfo.m_readoutEPIn.m_bufferNb);
                // Total DMA memory is the buffer count times the buffer size: 4 × 16384 = 65536.
                x_str += string.Format("  - All Dma size = {0}\r\n",  m_DMAinfo.m_readoutEPIn.m_bufferNb * m_DMAinfo.m_readoutEPIn.m_bufferSize);

                x_str += "USB to GPIF:\r\n";
                x_str += string.Format("  - EP = 0x{0:X}\r\n",        ReadoutEPOut.Address);
                x_str += string.Format("  - Packet Size = {0}\r\n",   ReadoutEPOutPacketSize);
                x_str += string.Format("  - Burst Len = {0}\r\n",     ReadoutEPOut.SSMaxBurst+1);
                x_str += string.Format("  - Max Packet Size = {0}\r\n", (ReadoutEPOut.SSMaxBurst+1) * ReadoutEPOutPacketSize);
                x_str += string.Format("  - Dma buffer size = {0} x PacketSize = {1}\r\n", m_DMAinfo.m_readoutEPOut.m_bufferUSBPacketMultiple, m_DMAinfo.m_readoutEPOut.m_bufferSize);
                x_str += string.Format("  - Dma buffers nb = {0}\r\n", m_DMAinfo.m_readoutEPOut.m_bufferNb);
                x_str += string.Format("  - All Dma size = {0}\r\n",  m_DMAinfo.m_readoutEPOut.m_bufferNb * m_DMAinfo.m_readoutEPOut.m_bufferSize);

                if (isUart)
                {
                    int packetSize = SerialComEPIn.MaxPacketSize / (SerialComEPIn.SSMaxBurst + 1);
                    x_str += "UART to USB :\r\n";
                    x_str += string.Format("  - EP = 0x{0:X}\r\n", SerialComEPIn.Address);
                    x_str += string.Format("  - Packet Size = {0}\r\n", packetSize);
                    x_str += string.Format("  - Burst Len = {0}\r\n", SerialComEPIn.SSMaxBurst + 1);
                    x_str += string.Format("  - Max Packet Size = {0}\r\n", (SerialComEPIn.SSMaxBurst + 1) * packetSize);
                    x_str += string.Format("  - Dma buffer size = {0} x PacketSize = {1}\r\n", m_DMAinfo.m_serialComEPIn.m_bufferUSBPacketMultiple, m_DMAinfo.m_serialComEPIn.m_bufferSize);
                    x_str += string.Format("  - Dma buffers nb = {0}\r\n", m_DMAinfo.m_serialComEPIn.m_bufferNb);
                    x_str += string.Format("  - All Dma size = {0}\r\n", m_DMAinfo.m_serialComEPIn.m_bufferNb * m_DMAinfo.m_serialComEPIn.m_bufferSize);

                    x_str += "USB to UART:\r\n";
                    packetSize = SerialComEPOut.MaxPacketSize / (SerialComEPOut.SSMaxBurst + 1);
                    x_str += string.Format("  - EP = 0x{0:X}\r\n", SerialComEPOut.Address);
                    x_str += string.Format("  - Packet Size = {0}\r\n", packetSize);
                    x_str += string.Format("  - Burst Len = {0}\r\n", SerialComEPOut.SSMaxBurst + 1);
                    x_str += string.Format("  - Max Packet Size = {0}\r\n", (SerialComEPOut.SSMaxBurst + 1) * packetSize);
                    x_str += string.Format("  - Dma buffer size = {0} x PacketSize = {1}\r\n", m_DMAinfo.m_serialComEPOut.m_bufferUSBPacketMultiple, m_DMAinfo.m_serialComEPOut.m_bufferSize);
                    x_str += string.Format("  - Dma buffers nb = {0}\r\n", m_DMAinfo.m_serialComEPOut.m_bufferNb);
                    x_str += string.Format("  - All Dma size = {0}\r\n", m_DMAinfo.m_serialComEPOut.m_bufferNb * m_DMAinfo.m_serialComEPOut.m_bufferSize);

                }
			}

            return ret;
        }

        #endregion
    }
}
