/*
 * Adapts the CyUSB library to the UFE interfaces that UFE_USB uses. UFE_USBDeviceList wraps
 * CyUSB.USBDeviceList and caches one wrapper per library device, so repeated indexing returns the
 * same object. It also turns parameterless add and remove handlers into EventHandler delegates
 * that it can later unsubscribe. Device wrappers expose identity, a control endpoint and a USB
 * tree. UFE_UsbTreeNode copies the library's TreeNode hierarchy into wrappers whose leaves yield
 * endpoint wrappers, and control transfers go through UFE_CyControlEndPoint, whose Read and Write
 * set the direction before each transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UFE_DramedorFrontEnd.USB.Win
{
    public class UFE_USBDeviceList : IDisposable, UFE_IUsbDeviceList
    {
        public int Count
        {
            get { return m_cyDeviceList.Count; }
        }

        public UFE_IUsbDevice this[int x_index]
        {
            // Wrappers come from GetGenericDevice, so the same library device always yields the
            // same wrapper along with its cached control endpoint.
            get { return GetGenericDevice(m_cyDeviceList[x_index]); }
        }

        private CyUSB.USBDeviceList m_cyDeviceList { get; }

        private Dictionary<CyUSB.USBDevice, UFE_USBDevice> m_deviceMap = new Dictionary<CyUSB.USBDevice, UFE_USBDevice>();
        /// <summary>
        /// Keys are the caller's handlers. Each value holds the EventHandler adapter actually
        /// subscribed to the library, plus a count. Storing the adapter lets remove pass the same
        /// delegate instance to -=, since a fresh lambda would match nothing. Both events share
        /// this map.
        /// </summary>
        private Dictionary<UsbAddRemoveHandler, Tuple<EventHandler, int>> m_activeHandlersMap = new Dictionary<UsbAddRemoveHandler, Tuple<EventHandler, int>>();

        public event UsbAddRemoveHandler DeviceAttached
        {
            add
            {
                // The first add of a handler creates its adapter. Later adds reuse it, so the
                // library event then holds the same delegate more than once.
                var currHandlerAndCount = GetEventHandlerAndCount(value, true);
                m_cyDeviceList.DeviceAttached += currHandlerAndCount.Item1;
                UpdateHandlerCount(value, currHandlerAndCount, 1);
            }
            remove
            {
                var currHandlerAndCount = GetEventHandlerAndCount(value);
                // Removing a handler that was never added finds no entry and does nothing.
                if (currHandlerAndCount?.Item1 != null)
                {
                    m_cyDeviceList.DeviceAttached -= currHandlerAndCount.Item1;
                    UpdateHandlerCount(value, currHandlerAndCount, -1);
                }
            }
        }

        public event UsbAddRemoveHandler DeviceRemoved
        {
            add
            {
                var currHandlerAndCount = GetEventHandlerAndCount(value, true);
                m_cyDeviceList.DeviceRemoved += currHandlerAndCount.Item1;
                UpdateHandlerCount(value, currHandlerAndCount, 1);
            }
            remove
            {
                var currHandlerAndCount = GetEventHandlerAndCount(value);
                if (currHandlerAndCount?.Item1 != null)
                {
                    m_cyDeviceList.DeviceRemoved -= currHandlerAndCount.Item1;
                    UpdateHandlerCount(value, currHandlerAndCount, 1); /* Yes, these guys mean +1: see: https://sourceforge.net/p/libcyusb/bugs/69/ */
                }
            }
        }

        public UFE_USBDeviceList()
        {
            m_cyDeviceList = new CyUSB.USBDeviceList(CyUSB.CyConst.DEVICES_CYUSB);
        }

        /// <summary>
        /// Picks the most specific wrapper by runtime type. CyFX3Device is tested before
        /// CyUSBDevice because an FX3 device is also a CyUSBDevice, as the UFE_CyFX3Device base
        /// call shows. Each result is cached per library device.
        /// </summary>
        private UFE_USBDevice GetGenericDevice(CyUSB.USBDevice x_usbDevice)
        {
            UFE_USBDevice genericDevice;
            if (!m_deviceMap.TryGetValue(x_usbDevice, out genericDevice))
            {
                if (x_usbDevice is CyUSB.CyFX3Device)
                {
                    genericDevice = new UFE_CyFX3Device((CyUSB.CyFX3Device)x_usbDevice);
                }
                else if (x_usbDevice is CyUSB.CyUSBDevice)
                {
                    genericDevice = new UFE_CyUSBDevice((CyUSB.CyUSBDevice)x_usbDevice);
                }
                else
                {
                    genericDevice = new UFE_USBDevice(x_usbDevice);
                }
                m_deviceMap.Add(x_usbDevice, genericDevice);
            }
            return genericDevice;
        }

        /// <summary>
        /// Returns the stored adapter and count if there is one, a fresh adapter with count 1 when
        /// x_allowCreate is set, or null otherwise. The adapter ignores the sender and arguments
        /// and calls the handler with no arguments.
        /// </summary>
        private Tuple<EventHandler, int> GetEventHandlerAndCount(UsbAddRemoveHandler x_value, bool x_allowCreate = false)
        {
            Tuple<EventHandler, int> currHandlerAndCount;
            if (m_activeHandlersMap.TryGetValue(x_value, out currHandlerAndCount))
            {
                currHandlerAndCount = new Tuple<EventHandler, int>(currHandlerAndCount.Item1, currHandlerAndCount.Item2);
            }
            else if (x_allowCreate)
            {
                currHandlerAndCount = new Tuple<EventHandler, int>((s, e) => x_value(), 1);
            }
            return currHandlerAndCount;
        }

        /// <summary>
        /// Drops the entry once the count would reach zero or below. Otherwise it stores a new
        /// tuple, since Tuple is immutable.
        /// </summary>
        private void UpdateHandlerCount(UsbAddRemoveHandler x_value, Tuple<EventHandler, int> x_handlerAndCount, int x_delta)
        {
            if (x_handlerAndCount.Item2 + x_delta <= 0)
            {
                m_activeHandlersMap.Remove(x_value);
            }
            else
            {
                m_activeHandlersMap[x_value] = new Tuple<EventHandler, int>(x_handlerAndCount.Item1, x_handlerAndCount.Item2 + x_delta);
            }
        }

        #region IDisposable Support
        private bool m_disposedValue = false;

        /// <summary>
        /// m_disposedValue ensures the library list is disposed at most once. There is no
        /// finalizer, so only Dispose() reaches this method.
        /// </summary>
        protected virtual void Dispose(bool x_disposing)
        {
            if (!m_disposedValue)
            {
                if (x_disposing)
                {
                    m_cyDeviceList.Dispose();
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    public class UFE_USBDevice : IDisposable, UFE_IUsbDevice
    {
        /// <summary>
        /// Never null, because the constructor rejects null.
        /// </summary>
        protected CyUSB.USBDevice m_usbDevice { get; }

        public string FriendlyName
        {
            get { return m_usbDevice.FriendlyName; }
        }
        public UInt16 ProductID
        {
            get { return m_usbDevice.ProductID; }
        }
        public UInt16 VendorID
        {
            get { return m_usbDevice.VendorID; }
        }
        public byte UsbAddress
        {
            get { return m_usbDevice.USBAddress; }
        }
        public virtual UFE_IUsbTreeNode UsbTree
        {
            // Each access builds a new wrapper tree from the library's Tree, copying the whole
            // child hierarchy.
            get { return new UFE_UsbTreeNode(m_usbDevice.Tree); }
        }

        internal UFE_USBDevice(CyUSB.USBDevice x_usbDevice)
        {
            if(x_usbDevice == null)
            {
                throw new ArgumentNullException(nameof(x_usbDevice));
            }
            m_usbDevice = x_usbDevice;
        }

        public override string ToString()
        {
            // Prints the address, then the vendor and product IDs as four hex digits each: address
            // 3, VID 0x1234 and PID 0x00F1 give "3:1234-00F1".
            return $"{UsbAddress}:{VendorID.ToString("X4")}-{ProductID.ToString("X4")}";
        }

        #region IDisposable Support
        private bool m_disposedValue = false;

        protected virtual void Dispose(bool x_disposing)
        {
            if (!m_disposedValue)
            {
                if (x_disposing)
                {
                    m_usbDevice.Dispose();
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    public class UFE_CyUSBDevice : UFE_USBDevice, UFE_ICyUsbDevice
    {
        #region UFE_ICyUsbDevice
        /// <summary>
        /// Keeps one wrapper while the library returns the same control endpoint object, compared
        /// by reference, and replaces it when that object changes. UFE_USB reads this property once
        /// per field it sets, so the cache keeps all of a request's steps on one wrapper.
        /// </summary>
        public UFE_ICyControlEndPoint ControlEndPt
        {
            get
            {
                if (m_ctrlEndPoint == null || m_ctrlEndPoint.CyControlEndPoint != m_cyUsbDevice.ControlEndPt)
                {
                    m_ctrlEndPoint = new UFE_CyControlEndPoint(m_cyUsbDevice.ControlEndPt);
                }
                return m_ctrlEndPoint;
            }
        }
        public override UFE_IUsbTreeNode UsbTree
        {
            get { return new UFE_UsbTreeNode(m_usbDevice.Tree); }
        }

        /// <summary>
        /// Returns null when the device has no endpoint at that address; otherwise it returns a new
        /// wrapper on every call.
        /// </summary>
        public UFE_ICyUsbEndPoint EndPointOf(byte x_address)
        {
            CyUSB.CyUSBEndPoint cyUsbEP = m_cyUsbDevice.EndPointOf(x_address);
            return cyUsbEP == null ? null : new UFE_CyUSBEndPoint(cyUsbEP);
        }

        public void ReConnect()
        {
            m_cyUsbDevice.ReConnect();
        }
        #endregion

        /// <summary>
        /// The constructor accepts only CyUSB.CyUSBDevice, so this cast yields the stored device.
        /// </summary>
        private CyUSB.CyUSBDevice m_cyUsbDevice
        {
            get { return m_usbDevice as CyUSB.CyUSBDevice; }
        }

        private UFE_CyControlEndPoint m_ctrlEndPoint = null;

        internal UFE_CyUSBDevice(CyUSB.CyUSBDevice x_cyUsbDevice) : base(x_cyUsbDevice)
        {
        }
    }

    public class UFE_CyFX3Device : UFE_CyUSBDevice, UFE_ICyFX3Device
    {
        #region Private
        private CyUSB.CyFX3Device m_cyFX3Device
        {
            get { return m_usbDevice as CyUSB.CyFX3Device; }
        }

        internal UFE_CyFX3Device(CyUSB.CyFX3Device x_cyFX3Device) : base(x_cyFX3Device)
        {
        }
        #endregion // Private

        #region UFE_ICyFX3Device
        public bool IsBootLoaderRunning
        {
            get { return m_cyFX3Device.IsBootLoaderRunning(); }
        }

        /// <summary>
        /// Both enums are converted by numeric value, so FX3_FWDWNLOAD_MEDIA_TYPE and
        /// FX3_FWDWNLOAD_ERROR_CODE must keep the library's numbering.
        /// </summary>
        public FX3_FWDWNLOAD_ERROR_CODE DownloadFw(string x_filename, FX3_FWDWNLOAD_MEDIA_TYPE x_enMediaType)
        {
            return (FX3_FWDWNLOAD_ERROR_CODE)m_cyFX3Device.DownloadFw(x_filename, (CyUSB.FX3_FWDWNLOAD_MEDIA_TYPE)x_enMediaType);
        }
        #endregion
    }

    public class UFE_CyUSBEndPoint : UFE_ICyUsbEndPoint
    {
        public byte Address
        {
            get { return CyUSBEndPoint.Address; }
        }
        public int MaxPacketSize
        {
            // Maps to the library's MaxPktSize; UFE_USB divides it by SSMaxBurst + 1 to get one
            // packet.
            get { return CyUSBEndPoint.MaxPktSize; }
        }
        public byte SSMaxBurst
        {
            get { return CyUSBEndPoint.SSMaxBurst; }
        }
        public UInt32 LastError
        {
            get { return CyUSBEndPoint.LastError; }
        }
        public UInt32 NtStatus
        {
            get { return CyUSBEndPoint.NtStatus; }
        }
        public UInt32 UsbdStatus
        {
            get { return CyUSBEndPoint.UsbdStatus; }
        }
        public UInt32 TimeOut
        {
            get { return CyUSBEndPoint.TimeOut; }
            set { CyUSBEndPoint.TimeOut = value; }
        }
        public Int32 XferSize
        {
            get { return CyUSBEndPoint.XferSize; }
            set { CyUSBEndPoint.XferSize = value; }
        }

        internal CyUSB.CyUSBEndPoint CyUSBEndPoint { get; }

        internal UFE_CyUSBEndPoint(CyUSB.CyUSBEndPoint x_cyUsbEndPt)
        {
            if (x_cyUsbEndPt == null)
            {
                throw new ArgumentNullException(nameof(x_cyUsbEndPt));
            }
            CyUSBEndPoint = x_cyUsbEndPt;
        }

        /// <summary>
        /// Only the local parameter is passed by ref, so a replacement array from the library would
        /// not reach the caller. x_len is passed through, so the caller sees the length the library
        /// leaves in it.
        /// </summary>
        public virtual bool XferData(byte[] x_buff, ref Int32 x_len)
        {
            return CyUSBEndPoint.XferData(ref x_buff, ref x_len);
        }
    }

    public class UFE_CyControlEndPoint : UFE_CyUSBEndPoint, UFE_ICyControlEndPoint
    {
        #region UFE_ICyControlEndPoint
        /// <summary>
        /// Private so callers cannot leave a mismatched direction; Read and Write set it right
        /// before each transfer.
        /// </summary>
        private byte Direction
        {
            get { return CyControlEndPoint.Direction; }
            set { CyControlEndPoint.Direction = value; }
        }
        public UInt16 Index
        {
            get { return CyControlEndPoint.Index; }
            set { CyControlEndPoint.Index = value; }
        }
        public byte ReqCode
        {
            get { return CyControlEndPoint.ReqCode; }
            set { CyControlEndPoint.ReqCode = value; }
        }
        public byte ReqType
        {
            get { return CyControlEndPoint.ReqType; }
            set { CyControlEndPoint.ReqType = value; }
        }
        public byte Target
        {
            get { return CyControlEndPoint.Target; }
            set { CyControlEndPoint.Target = value; }
        }
        public UInt16 Value
        {
            get { return CyControlEndPoint.Value; }
            set { CyControlEndPoint.Value = value; }
        }

        /// <summary>
        /// ReqType, Target, ReqCode, Value and Index must be set before calling. This method only
        /// fixes the direction and runs the transfer.
        /// </summary>
        public bool Read(byte[]  x_buff, ref int x_len)
        {
            bool retVal = false;
            Direction = 0x80; // Direction IN
            retVal = XferData(x_buff, ref x_len);

            return retVal;
        }

        public bool Write(byte[]  x_buff, ref int x_len)
        {
            bool retVal = false;
            Direction = 0x00; // Direction OUT
            retVal = XferData(x_buff, ref x_len);

            return retVal;
        }
        #endregion

        internal CyUSB.CyControlEndPoint CyControlEndPoint
        {
            get { return CyUSBEndPoint as CyUSB.CyControlEndPoint; }
        }

        internal UFE_CyControlEndPoint(CyUSB.CyControlEndPoint x_cyCtrlEndPt) : base(x_cyCtrlEndPt)
        {
            // Starts with the library endpoint's own direction; Read and Write override it for
            // each transfer.
            Direction = x_cyCtrlEndPt.bIn ? (byte)0x80 : (byte)0x00;
        }

        /// <summary>
        /// Calls through the CyControlEndPoint reference, so control transfers use that type's
        /// XferData.
        /// </summary>
        public override bool XferData(byte[] x_buff, ref Int32 x_len)
        {
            return CyControlEndPoint.XferData(ref x_buff, ref x_len);
        }
    }

    [System.Diagnostics.DebuggerDisplay("FriendlyName = {FriendlyName}, ChildrenCount = {Nodes.Count}")]
    public class UFE_UsbTreeNode : UFE_IUsbTreeNode
    {
        public string FriendlyName
        {
            get { return m_treeNode.Text; }
        }

        /// <summary>
        /// Endpoint nodes carry their library endpoint in Tag. The wrapper is cached and rebuilt
        /// only when Tag points to a different object. A control endpoint gets a
        /// UFE_CyControlEndPoint and any other endpoint a UFE_CyUSBEndPoint, while a non-endpoint
        /// Tag yields null.
        /// </summary>
        public UFE_ICyUsbEndPoint EndPoint
        {
            get
            {
                if (m_treeNode.Tag is CyUSB.CyUSBEndPoint)
                {
                    if (m_endPoint == null || m_endPoint.CyUSBEndPoint != m_treeNode.Tag)
                    {
                        if (m_treeNode.Tag is CyUSB.CyControlEndPoint)
                        {
                            m_endPoint = new UFE_CyControlEndPoint(m_treeNode.Tag as CyUSB.CyControlEndPoint);
                        }
                        else
                        {
                            m_endPoint = new UFE_CyUSBEndPoint(m_treeNode.Tag as CyUSB.CyUSBEndPoint);
                        }
                    }
                }
                else
                {
                    m_endPoint = null;
                }
                return m_endPoint;
            }
        }

        public IReadOnlyCollection<UFE_IUsbTreeNode> Nodes { get; }

        internal UFE_UsbTreeNode(System.Windows.Forms.TreeNode x_treeNode)
        {
            if(x_treeNode == null)
            {
                throw new System.ArgumentNullException(nameof(x_treeNode));
            }
            m_treeNode = x_treeNode;

            // Children are wrapped recursively, once, here. The array is a snapshot that does not
            // follow later changes to the TreeNode, and OfType keeps only TreeNode items.
            Nodes = x_treeNode.Nodes.OfType<System.Windows.Forms.TreeNode>().Select(t => new UFE_UsbTreeNode(t)).ToArray();
        }

        private System.Windows.Forms.TreeNode m_treeNode;
        private UFE_CyUSBEndPoint m_endPoint;
    }
}
