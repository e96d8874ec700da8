using System;
using System.Linq;
using System.Windows.Forms;

using CyUSB;

namespace UFE_DramedorFrontEnd.USB
{
    /// <summary>
    /// USB class managing control and readout endpoints.
    /// </summary>
    public class USB
    {
        /// <summary>
        /// Manager of USB devices
        /// </summary>
        private USBDeviceList m_usbDevices;
        /// <summary>
        /// Device adressed as Cypress device (CyUSBDevice derived from USBDevice)
        /// </summary>
        private CyUSBDevice m_device;

        /// <summary>
        /// Write to FE Bsp
        /// </summary>
        private CyUSBEndPoint m_endPointOut;
        /// <summary>
        /// EndPoint : Read from FE Bsp
        /// </summary>
        private CyUSBEndPoint m_endPointIn;

        /// <summary>
        /// Control endpoint precised also in above endpoints
        /// </summary>
        private CyControlEndPoint m_endPointCtrl;

        /// <summary>
        /// Bus id of current selected device
        /// </summary>
        private int m_deviceBusSelected = 0;

        /// <summary>
        /// Fonction pointer towards Main ::: FebSelected
        /// </summary>
        private UFE_EnableFunc m_FEBSelected;

        /// <summary>
        /// Manager object of detected devices via USbDevice classes
        /// </summary>
        public USBDeviceList Devices => m_usbDevices;
        /// <summary>
        /// Handle of cypress device class.
        /// All endpoint getter below refer to this device
        /// </summary>
        public CyUSBDevice Device => m_device;
        /// <summary>
        /// Control  endpoint getter
        /// </summary>
        public CyControlEndPoint EndPointCtrl => m_endPointCtrl;
        /// <summary>
        /// Write data to fx3 firmware endpoint getter
        /// </summary>
        public CyUSBEndPoint EndPointOut => m_endPointOut;
        /// <summary>
        /// Read data from fx3 firmware endpoint getter
        /// </summary>
        public CyUSBEndPoint EndPointIn => m_endPointIn;
        /// <summary>
        /// Read endpoint packet size getter
        /// </summary>
        public int EndPointInPacketSize => EndPointIn.MaxPktSize / (EndPointIn.SSMaxBurst + 1);
        /// <summary>
        /// Write endpoint packet size getter
        /// </summary>
        public int EndPointOutPacketSize => EndPointOut.MaxPktSize / (EndPointOut.SSMaxBurst + 1);

        /// <summary>
        /// Construct a USB object
        /// </summary>
        /// <param name="x_deviceAttached">device attached callback from Main</param>
        /// <param name="x_deviceRemoved">device removed callback from Main</param>
        /// <param name="x_FEBSelected">feb selected to verif if device is feb</param>
        public USB(EventHandler x_deviceAttached, EventHandler x_deviceRemoved, UFE_EnableFunc x_FEBSelected)
        {
            // Lists only devices bound to the CyUSB driver. Attach and remove events arrive
            // through this list until close() disposes it.
            m_usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            m_usbDevices.DeviceAttached += new EventHandler(x_deviceAttached);
            m_usbDevices.DeviceRemoved += new EventHandler(x_deviceRemoved);
            m_FEBSelected = x_FEBSelected;
        }

        /// <summary>
        /// Close/dispose USBDevices 
        /// </summary>
        public void close()
        {
            if (m_usbDevices != null)
                m_usbDevices.Dispose();
        }

        /// <summary>
        /// Set all endpoint information
        /// </summary>
        /// <param name="x_msTimeout">timeout in ms</param>
        public void setEndPoint(uint x_msTimeout = 1000)
        {
            // device is set already
            // set endpoint objects : endpoint address is found in usb documentation of fx3 firmware
            m_endPointOut = m_device.EndPointOf(0x01); // endpoint 1 out for write
            // This timeout applies to the synchronous reads on this endpoint, including the drain
            // after a readout stops.
            m_endPointOut.TimeOut = x_msTimeout;

            // 0x81 is endpoint 1 with the IN direction bit set. Readout uses only this endpoint.
            m_endPointIn = m_device.EndPointOf(0x81); // endpoint 1 in to read
            m_endPointIn.TimeOut = x_msTimeout;

            m_endPointCtrl = m_device.ControlEndPt;
        }

        /// <summary>
        /// Set all usb objects to null
        /// </summary>
        public void setNull()
        {
            // After this, any property or method that uses Device or an endpoint throws until a
            // device is selected again.
            m_device = null;
            m_endPointIn = null;
            m_endPointOut = null;
            m_endPointCtrl = null;
        }

        /// <summary>
        /// Search bus id present in combobox item names
        /// </summary>
        /// <param name="x_devNameText">devices name presented in gui</param>
        /// <returns>Bus id as byte</returns>
        public static byte getBusId(string x_devNameText)
        {
            // Combo items start with "<USB address - 1>:". The text before the first colon must
            // parse as 0 to 255, or Convert.ToByte throws.
            string[] buf = x_devNameText.Split(':');
            return Convert.ToByte(buf[0]);
        }

        /// <summary>
        /// Set the device associated to this ocj object
        /// </summary>
        /// <param name="x_type">action to trigger while connecting/diconnecting/changing devices</param>
        /// <param name="x_cBox">devices names presented in gui</param>
        /// <returns>Post routine gui uppdate = Name of connected device</returns>
        public string setDevice(SetDevice x_type, ComboBox x_cBox)
        {
            // default
            string name = "Dramedor Front End Interface - no device";
            // temp id of selected USB device name in combobox
            int indexDevSelected = -1;
            // USb temp device
            USBDevice dev = null;

            // case devices are removed or attached
            if (x_type == SetDevice.REMOVE || x_type == SetDevice.ATTACH)
            {
                // remove all since devices can have changed
                if (x_cBox.Items.Count > 0) x_cBox.Items.Clear();
                
                // search devices in list
                for (int i = 0; i < Devices.Count; ++i) // Devices object contains pointers to devices
                {
                    // get usb device
                    USBDevice usbd = Devices[i];
                    // set it's attributes name in combox
                    string str = usbd.USBAddress - 1 + ":(0x" + usbd.VendorID.ToString("X4") + " - 0x" + usbd.ProductID.ToString("X4") + ") " + usbd.FriendlyName;
                    // add item in combobox
                    x_cBox.Items.Add(str);
                    // check if it was selected before if so record index
                    if (m_deviceBusSelected == usbd.USBAddress - 1) // USB address starts from 1 and not 0
                        indexDevSelected = i;
                }
                // a device was selected previously
                if (indexDevSelected >= 0) 
                {
                    // get usb device from list
                    dev = Devices[indexDevSelected];
                    // set combo box index of selected device
                    x_cBox.SelectedIndex = indexDevSelected;
                }

            }
            else // case a device selection in UI combobox is changed
            {
                // update current id via new combobox item selection
                m_deviceBusSelected = getBusId(x_cBox.Text);
                // set device from list
                dev = Devices[x_cBox.SelectedIndex];
            }

            // if device assigned robed in pointer dev
            if (dev != null)
            {
                // if fx3 vendor id (0x04B4) 
                if (dev.VendorID == 1204) // cypress semi manufacturer here
                {
                    // set device of USB class to dev pointer 
                    m_device = (CyUSBDevice)dev;
                    // set all endpoint
                    getEndpointsOfNode(m_device.Tree);
                    // update name to the one of device 
                    name = Device.FriendlyName;
                    //------------------------------
                    // call back to form main to enable/disable function in function of powerup status
                    m_FEBSelected(dev.ProductID == 241); // 0xf1 = 241

                }
                else // device from other manufacturers detected
                    m_FEBSelected(false);
            }
            else
            {
                // there is all except fx3 device -> like at startup
                m_FEBSelected(false);
            }
            return name;
        }
        

        /// <summary>
        /// Select getEndpointsOfNode tree node and gather endpoint info
        /// </summary>
        /// <param name="x_devTree">tree node</param>
        private void getEndpointsOfNode(TreeNode x_devTree)
        {
            // loop on nodes
            foreach (TreeNode n in x_devTree.Nodes)
            {
                // Depth-first walk. setEndPoint runs again for every non-control endpoint found,
                // always with a 1500 ms timeout and the fixed addresses.
                if (n.Nodes.Count > 0) // case the node has children, loop on children
                    getEndpointsOfNode(n);
                else // case no child, no child = possible endpoint
                {
                    // check if node is endpoint
                    CyUSBEndPoint ept = n.Tag as CyUSBEndPoint;
                    if (ept == null) continue; // move onto next child
                    else // case is an endpoint
                    {
                        // check if control or endpoint then apply defaults
                        if (n.Text.Contains("Control"))
                            continue; // this type of endpoint have default values
                        else
                        {
                            // other endpoints : apply default value to endpoint objects : this sets already timeout ms for further BeginDataXfer endpoint readouts calls
                            setEndPoint(1500);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get firmware version
        /// </summary>
        /// <param name="x_str">current firmware version</param>
        /// <returns>true if read</returns>
        public bool getVersion(out string x_str)
        {
            bool readVendorCmdSuccess = false;
            x_str = "";

            // vendor command done by calling control endpoint
            Device.ControlEndPt.ReqType = 0x20; // vendor request type
            Device.ControlEndPt.Target = 2;
            Device.ControlEndPt.ReqCode = 0x20; // this is code of function in fx3 vendor command
            Device.ControlEndPt.Value = 0;
            Device.ControlEndPt.Index = 0;
            byte[] res = new byte[2];
            int sz = 2;

            // Read fails on timeout or stall. Then x_str stays empty and false is returned.
            if (Device.ControlEndPt.Read(ref res, ref sz))
            {
                x_str = $"FX3 version = {res[0]}.{res[1]}";
                readVendorCmdSuccess = true;
            }

            return readVendorCmdSuccess;
        }

        /// <summary>
        /// Get fx3 dma buffers info
        /// </summary>
        /// <param name="x_str">informations to print to ui</param>
        /// <returns>true if read</returns>
        public bool getDmaSize(out string x_str)
        {
            bool readVendorCmdSuccess = false;
            x_str = "";

            // vendor command done by calling control endpoint
            Device.ControlEndPt.ReqType = 0x20; // vendor request type
            Device.ControlEndPt.Target = 2;
            Device.ControlEndPt.ReqCode = 0x21; // this is code of function in fx3 vendor command
            Device.ControlEndPt.Value = 0;
            Device.ControlEndPt.Index = 0;
            // The reply is 4 bytes: buffer size in packets and buffer count for IN, then the same
            // pair for OUT.
            byte[] res = new byte[4];
            int sz = 4;

            if (Device.ControlEndPt.Read(ref res, ref sz))
            {
                x_str = "GPIF to USB :\r\n";
                x_str += $"  - EP = 0x{ EndPointIn.Address:X}\r\n";
                x_str += $"  - Packet Size = { EndPointInPacketSize }\r\n";
                x_str += $"  - Burst Len = { EndPointIn.SSMaxBurst + 1 }\r\n";
                // Cast to long so the product cannot overflow. Example: 16 packets * 1024 bytes =
                // 16384.
                x_str += $"  - Dma buffer size = {res[0]} x PacketSize = {(long)res[0] * EndPointInPacketSize}\r\n";
                x_str += $"  - Dma buffers nb = {res[1]}\r\n";
                x_str += "USB to GPIF:\r\n";
                x_str += $"  - EP = 0x{ EndPointOut.Address:X}\r\n";
                x_str += $"  - Packet Size = { EndPointOutPacketSize }\r\n";
                x_str += $"  - Burst Len = { EndPointOut.SSMaxBurst + 1}\r\n";
                x_str += $"  - Dma buffer size = {res[2]} x PacketSize = {(long)res[2] * EndPointOutPacketSize}\r\n";
                x_str += $"  - Dma buffers nb = {res[3]}\r\n";
                readVendorCmdSuccess = true;
            }

            return readVendorCmdSuccess;
        }

        /// <summary>
        /// Devices change kind
        /// </summary>
        public enum SetDevice
        {
            /// <summary>
            /// device is attached
            /// </summary>
            ATTACH = 0,
            /// <summary>
            /// device is removed
            /// </summary>
            REMOVE = 1,
            /// <summary>
            /// a new device id is selected in ui
            /// </summary>
            SELECT = 2
        }
    }
}
