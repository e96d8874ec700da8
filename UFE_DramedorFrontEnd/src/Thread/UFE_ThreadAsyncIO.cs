using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using CyUSB;
using UFE_DramedorFrontEnd.USB;

namespace UFE_DramedorFrontEnd.Thread
{
    /// <summary>
    /// Class for running readout in a thread
    /// </summary>
	public class UFE_ThreadAsyncIO
	{
        #region members
        /// <summary>
        /// Thread while
        /// </summary>
		private static bool        m_bRunning;

        /// <summary>
        /// t1 used for transfert rate computation
        /// </summary>
		private DateTime		   m_t1;
        /// <summary>
        /// t2 used for transfert rate computation
        /// </summary>
		private DateTime		   m_t2;
        /// <summary>
        /// Elapsed time for transfert rate computation
        /// </summary>
		private TimeSpan		   m_elapsed;
        /// <summary>
        /// Total bytes read during/to stop readout
        /// </summary>
		private ulong			   m_xferBytes;
        /// <summary>
        /// rate of transfert in bytes/ms
        /// </summary>
		private uint			   m_xferRate;
        /// <summary>
        /// Number of errors while readout
        /// </summary>
		private uint			   m_errors;

        /// <summary>
        /// Amount of endpoint internal buffers
        /// </summary>
		private int                m_EPinQueueSz;
        /// <summary>
        /// Packet sample ?
        /// </summary>
		private int                m_EPinPacketPerTransert;
        /// <summary>
        /// EndPointInBufferSize = EPinQueueSz * EndPointIn.MaxPktSize
        /// </summary>
		private int                m_EPinBufSz;
        
        /// <summary>
        /// rate refresh of UI values amount of frames between refresh
        /// </summary>
		private byte               m_refreshRate;
        /// <summary>
        /// Limit bytes readout
        /// </summary>
		private ulong			   m_limitBytes;

        /// <summary>
        /// bool when true check ram of fx3, else read file mode
        /// </summary>
		private bool               m_checkRAM;

        /// <summary>
        /// Endpoint class in usb
        /// </summary>
        private USB.USB m_usb;
        /// <summary>
        /// Form pointer
        /// </summary>
		private Form               m_form;

        /// <summary>
        /// binary disk write
        /// </summary>
		private FileStream         m_file;
        /// <summary>
        /// Readout Thread
        /// </summary>
		private System.Threading.Thread	   m_tListen; // main thread
        #endregion

        #region callbacks pointers
        /// <summary>
        /// Pointer to Form function : this is for syncing main gui with this backgourd thread : exceptionCallback
        /// </summary>
        private UFE_ThreadExceptionCallback m_exceptionCb;

        private UFE_voidFunc m_stopReadoutRqCb;
        private UFE_voidFunc m_startReadoutRqCb;

        /// <summary>
        /// Pointer to Form function : this is for syncing main gui with this background thread : UpdateUIendReadout
        /// </summary>
        private UFE_ThreadEndReadoutRqCallback m_updateUIendReadoutCb;

        /// <summary>
        /// Pointer to Form function : this is for syncing main gui with this backgourd thread : UpdateUI
        /// </summary>
        private UFE_ThreadUpdateUICallback m_updateUICb;
        #endregion
        #region getters/setters

        /// <summary>
        /// total bytes read from readout getter
        /// </summary>
        public ulong   XferBytes     => m_xferBytes;
        /// <summary>
        /// transfert bytes/(elapsed milliseconds) getter
        /// </summary>
        public uint   XferRate      => m_xferRate;
        /// <summary>
        /// amount of errors getter
        /// </summary>
        public uint   Errors        => m_errors;

        /// <summary>
        /// check ram flag setter
        /// </summary>
        public bool  CheckRAM { get => m_checkRAM; set => m_checkRAM = value; }
        /// <summary>
        /// Limit bytes getter and setter
        /// </summary>
        public ulong LimitBytes { get => m_limitBytes; set => m_limitBytes = value; }
        /// <summary>
        /// amount of usb buffers getter and setter
        /// </summary>
        public int   EPinQueueSize { get => m_EPinQueueSz; set => m_EPinQueueSz = value; }
        /// <summary>
        /// fx3 buffer packets getter and setter
        /// </summary>
        public int   EPinPacketPerTransert { get => m_EPinPacketPerTransert; set => m_EPinPacketPerTransert = value; }
        /// <summary>
        /// fx3 buffer sizes getter
        /// </summary>
        public int   EPinBufSz => m_EPinBufSz;
        /// <summary>
        /// ui refresh rate in frames setter and getter
        /// </summary>
        public byte RefreshRate { get => m_refreshRate; set => m_refreshRate = value; }

        #endregion

        /// <summary>
        /// Constructor of UFE_ThreadAsyncIO 
        /// </summary>
        /// <param name="x_form">Form from main form pointer in order to call Form.Invoke on UI elements</param>
        /// <param name="x_usb">in order to access endpoints info</param>
        /// <param name="x_exceptionCb">exception callback : UFE_ThreadExceptionCallback</param>
        /// <param name="x_stopReadoutRqCb">stop readout callback</param> 
        /// <param name="x_startReadoutRqCb">start readout callback</param>
        /// <param name="x_updateUIendReadoutCb">readout ended callback : UFE_ThreadEndReadoutRqCallback</param>
        /// <param name="x_updateUICb">update UI callback : UFE_ThreadUpdateUICallback</param>
        public UFE_ThreadAsyncIO(Form x_form, 
            USB.USB x_usb, 
            UFE_ThreadExceptionCallback x_exceptionCb, 
            UFE_voidFunc x_stopReadoutRqCb, 
            UFE_voidFunc x_startReadoutRqCb, 
            UFE_ThreadEndReadoutRqCallback x_updateUIendReadoutCb, 
            UFE_ThreadUpdateUICallback x_updateUICb)
		{
            // Callbacks are run through m_form.Invoke, so the form must stay alive for as long as
            // the thread runs.
            m_form = x_form;
            m_usb = x_usb;
            m_exceptionCb = x_exceptionCb;
            m_stopReadoutRqCb = x_stopReadoutRqCb;
            m_startReadoutRqCb = x_startReadoutRqCb;
            m_updateUIendReadoutCb = x_updateUIendReadoutCb;
            m_updateUICb = x_updateUICb;

            //----------------------------------

            m_bRunning = false;

            // defaults
            m_checkRAM = false;
            // Defaults: 8 queued transfers and 100 batches per UI refresh. The buffer size stays 0
            // until start() reads MaxPktSize.
            m_EPinQueueSz = 8; // sample value
            m_EPinPacketPerTransert = 16; // sample value
            m_EPinBufSz = 0; // we don't compute EndPointIn.MaxPktSize*m_EPinQueueSz yet 
            m_refreshRate = 100;
            // The byte limit applies only in file mode.
            m_limitBytes = 81920000u; // sample value
		}

        /// <summary>
        /// Request stop this class thread
        /// </summary>
		public void stop()
		{
            // Cooperative stop: the loop sees the flag at its next iteration, finishes the pending
            // slots, drains the endpoint and calls back to the UI.
            m_bRunning = false;
        }

        /// <summary>
        /// Kill thread via thread.Abort
        /// </summary>
        public void kill()
        {
            // FORCED STOP (normal method is with this.stop)
            m_bRunning = false;

            if (m_tListen != null)
            {
                if (m_tListen.IsAlive)
                {
                    // Abort raises ThreadAbortException inside xferThread, and Join waits for it
                    // to unwind. A forced kill always ends in a ThreadException thrown to the
                    // caller.
                    m_tListen.Abort();
                    // wait for m_tlisen to really abort
                    m_tListen.Join();
                    m_tListen = null; // important to avoid false isAlive positive while starting thread
                    throw new ThreadException("Error while stopping thread : kill has been forced");
                }
            }
        }

        /// <summary>
        /// Start this class thread for readout
        /// </summary>
        /// <param name="x_file">file to write to only used is mode sw check is off</param>
        public bool start(FileStream x_file)
        {
            // check if constructor was made correctly
            if (m_exceptionCb == null || m_stopReadoutRqCb == null || m_updateUIendReadoutCb == null || m_updateUICb == null)
                return false;

            // set thread for running
            m_bRunning = true;

            // calculate buffer size in param
            m_EPinBufSz = m_usb.EndPointIn.MaxPktSize * m_EPinQueueSz;

            // pointer to file access
            m_file = x_file;

            // start thread that runs infinitely
            m_tListen = new System.Threading.Thread(xferThread);
            // A background thread does not keep the process alive on exit. Highest priority
            // reduces the gap between the device filling a buffer and the next transfer being
            // queued.
            m_tListen.IsBackground = true;
            m_tListen.Priority = ThreadPriority.Highest;
            m_tListen.Start();

            return true;
        }

        /// <summary>
        /// Is thread running/allocated/free in cpu ?
        /// </summary>
        /// <returns>true if running/allocated/free</returns>
        public bool isAlive()
        {
            // Throws if start() has never run, or after kill()/threadException() have cleared the
            // thread.
            return m_tListen.IsAlive;
        }

        #region UFE_ThreadAsyncIO::xferThread thread method
        /// <summary>
        /// ::: THREAD READ THIS !
        /// Async Xfer loop that locks and load using lockNLoad handled by THIS thread
        /// </summary>
        public void xferThread()
		{
            // setup usb xfer parameters 
            byte[][] cmdBufs = new byte[m_EPinQueueSz][];
            // Jagged arrays: each row is allocated in lockNLoad, one per queue slot. They are
            // created here so the slot buffers can be reached after lockNLoad returns.
            byte[][] xferBufs = new byte[m_EPinQueueSz][];
            byte[][] overlaps = new byte[m_EPinQueueSz][];
            ISO_PKT_INFO[][] pktsInfo = new ISO_PKT_INFO[m_EPinQueueSz][];

            GCHandle hCmdBufs = GCHandle.Alloc(cmdBufs[0], GCHandleType.Pinned);
            GCHandle hXferBufs = GCHandle.Alloc(xferBufs[0], GCHandleType.Pinned);
            GCHandle hOverlap = GCHandle.Alloc(overlaps[0], GCHandleType.Pinned);
            GCHandle hPktsInfo = GCHandle.Alloc(pktsInfo[0], GCHandleType.Pinned);

            try
            {
                // A NullReferenceException, or the ThreadException thrown by a failed
                // BeginDataXfer, is caught and reported to the UI.
                lockNLoad(cmdBufs, xferBufs, overlaps, pktsInfo);
            }
            catch (NullReferenceException nEx)
            {
                // this can detect endpoint IO readout error : can be timeout error and not reading error
                nEx.GetBaseException();
                threadException();
            }
            catch (ThreadException)
            {
                threadException();
            }
            finally
            {
                // These handles are freed on every path, a forced abort included.
                hCmdBufs.Free();
                hXferBufs.Free();
                hOverlap.Free();
                hPktsInfo.Free();
            }

        }

        /// <summary>
        /// Write xferflow data to file
        /// </summary>
        /// <param name="x_cmdBufs">Pinned command read fx3 buffers</param>
        /// <param name="x_xferBufs">Pinned data read fx3 buffers</param>
        /// <param name="x_overLaps">Pinned overlapping read fx3 buffers</param>
        /// <param name="x_pktsInfo">Pinned packets info read fx3 buffers</param>
        public unsafe void lockNLoad(
            byte[][] x_cmdBufs, 
            byte[][] x_xferBufs, 
            byte[][] x_overLaps, 
            ISO_PKT_INFO[][] x_pktsInfo)
        {
            // -----------------------------------------------
            // 1. prepare xfers
            // -----------------------------------------------

            // index
            int i;

            // set up various variables
            GCHandle[] hCmdBufs = new GCHandle[m_EPinQueueSz];
            // One pinned handle per slot buffer. The native driver writes into these buffers while
            // a transfer is pending, so the GC must not move them until the slot is finished.
            GCHandle[] hXferBufs = new GCHandle[m_EPinQueueSz];
            GCHandle[] hPktsInfo = new GCHandle[m_EPinQueueSz];
            GCHandle[] hOverLaps = new GCHandle[m_EPinQueueSz];
            bool[] bXfers = new bool[m_EPinQueueSz];

            try
            {
                for (i = 0; i < m_EPinQueueSz; ++i)
                {
                    // init buffers
                    x_cmdBufs[i] = new byte[38 + ((m_usb.EndPointIn.XferMode == XMODE.DIRECT) ? m_EPinBufSz : 0)];
                    x_xferBufs[i] = new byte[m_EPinBufSz];
                    // The overlap buffer must hold both the driver's signal area and a native
                    // OVERLAPPED, so take the larger size.
                    int oSz = System.Math.Max(CyConst.OverlapSignalAllocSize, sizeof(OVERLAPPED));
                    x_overLaps[i] = new byte[oSz];
                    x_pktsInfo[i] = new ISO_PKT_INFO[m_EPinPacketPerTransert];

                    // pinned to heap = don't destroy while readout of this s
                    hCmdBufs[i] = GCHandle.Alloc(x_cmdBufs[i], GCHandleType.Pinned);
                    hXferBufs[i] = GCHandle.Alloc(x_xferBufs[i], GCHandleType.Pinned);
                    hPktsInfo[i] = GCHandle.Alloc(x_pktsInfo[i], GCHandleType.Pinned);
                    hOverLaps[i] = GCHandle.Alloc(x_overLaps[i], GCHandleType.Pinned);

                    // create struct of type defined in parameter inside overlap var allocated memory
                    // read memory from a block from pointer address of pinned data to structure of type OVERLAPPED
                    OVERLAPPED ov = (OVERLAPPED)Marshal.PtrToStructure(hOverLaps[i].AddrOfPinnedObject(), typeof(OVERLAPPED));
                    // event is kernel object and is waited via WaitForSingleObject
                    ov.hEvent = PInvoke.CreateEvent(0, 0, 0, 0);
                    // write memory of memory of structure to unmanaged memory in hoverlaps [i]. True = overwrite remaining part of memory if original smaller than hOverlaps[i] 
                    Marshal.StructureToPtr(ov, hOverLaps[i].AddrOfPinnedObject(), true);
                    // initial begin data with bEndpoint type -> success signalled by event here
                    // end point is type of xfer, like bulkiso and this is the is begin data with bulkiso endpoint object

                    // size if command sent to firmware, not size to read (is adapted automatically)
                    int cSz = m_EPinBufSz;

                    // net initiate initiate data transfer i from xferbuffer ib ulk case or set xferbuffer with packet in iso case
                    if (!m_usb.EndPointIn.BeginDataXfer(ref x_cmdBufs[i], ref x_xferBufs[i], ref cSz, ref x_overLaps[i]))
                        throw new ThreadException("Error while preparing 1st readout transfert");
                }

                // main loop
                xferData(x_cmdBufs, x_xferBufs, x_overLaps, x_pktsInfo, hOverLaps, bXfers);
            }
            finally
            {
                // Transfers still queued when the loop ends, or when the setup or the loop throws or
                // is aborted, are recalled first, so the driver writes no more into the buffers
                // unpinned below. The slots are set up in order, so the release stops at the first
                // slot that has no handles.
                m_usb.EndPointIn?.Abort();
                // free up the allocated data
                for (i = 0; i < m_EPinQueueSz && hOverLaps[i].IsAllocated; ++i)
                {
                    // retrieve close handle and allocated memory
                    // read memory from a block from pointer address of pinned data to structure of type OVERLAPPED
                    OVERLAPPED ov = (OVERLAPPED)Marshal.PtrToStructure(hOverLaps[i].AddrOfPinnedObject(), typeof(OVERLAPPED));
                    // close event kernel object
                    PInvoke.CloseHandle(ov.hEvent);

                    // unpin allocated arrays so as to let it be collected by garbage collector
                    hCmdBufs[i].Free();
                    // Unpin only after the loop, since a slot may have been queued and finished until
                    // the run stopped.
                    hXferBufs[i].Free();
                    hPktsInfo[i].Free();
                    hOverLaps[i].Free();

                    x_cmdBufs[i] = null;
                    x_xferBufs[i] = null;
                    x_overLaps[i] = null;

                }

                // run garbage collector routine
                GC.Collect();
            }
        }

        /// <summary>
        /// ::: READ THIS !
        /// 
        /// Main loop that xfer data, where endpoint buffers are already prepared with pin and allocated 
        /// </summary>
        /// <param name="x_cmdBufs">Pinned command read fx3 buffers</param>
        /// <param name="x_xferBufs">Pinned data read fx3 buffers</param>
        /// <param name="x_overLaps">Pinned overlapping read fx3 buffers</param>
        /// <param name="x_pktsInfo">Pinned packets info read fx3 buffers</param>
        /// <param name="x_handleOverlap">Handles of allocated memory objects in order to interact with it in .NET garbage collection momde</param>
        /// <param name="x_xferOk">signal that xfers worked : that xfer is completed</param>
        public void xferData(
            byte[][] x_cmdBufs,
            byte[][] x_xferBufs,
            byte[][] x_overLaps,
            ISO_PKT_INFO[][] x_pktsInfo,
            GCHandle[] x_handleOverlap,
            bool[] x_xferOk)
        {
            // buffers indexes
            int EPinId = 0;
            int EPinIdForRefresh = 0;

            // amount of bytes xferred by endpoint at wait for completion
            int EPInBufferRead = 0;
            // bytes each slot's finished transfer holds, the only ones written or checked
            int[] xferLen = new int[m_EPinQueueSz];

            // previous counter value in check ram mode
            uint prevVal = 0;

            // first counter value not yet read
            bool bFirstVal = true;

            // reset errors
            m_errors = 0;

            // set xferBytes
            m_xferBytes = 0;

            // first timestamp
            m_t1 = System.DateTime.Now;

            // read from the device as long as m_bRunning
            OVERLAPPED evLocal = new OVERLAPPED();
            if (m_checkRAM)
            {
                // write info header
                string s = $"Start=;{m_t1.ToString()}\n;m_EPinBufSz=;m_EPinQueueSz=\n;{m_EPinBufSz};{m_EPinQueueSz}\n";
                s += "xferBytes;index(<m_EPinBufSz);l_i(<m_EPinQueueSz);byteIndex;val;prevVal;val-prevVal\n";
                // convert in 2 bytes per characters by char per char copy from char to bytes
                byte[] val = new byte[s.Length * 2];
                Buffer.BlockCopy(s.ToCharArray(), 0, val, 0, val.Length);
                // write to file
                m_file.Write(val, 0, val.Length);
            }

            // xfer data loop
            while (m_bRunning)
            {
                // information from previous launched transfer
                evLocal = (OVERLAPPED)Marshal.PtrToStructure(x_handleOverlap[EPinId].AddrOfPinnedObject(), typeof(OVERLAPPED));
                // Wait on the event of the slot whose turn it is; slots are handled in the order
                // they were queued, 0 to m_EPinQueueSz-1, so data is written in arrival order.
                x_xferOk[EPinId] = m_usb.EndPointIn.WaitForXfer(evLocal.hEvent, 500);

                if (!x_xferOk[EPinId])
                {
                    // On a 500 ms wait timeout, abort the pending transfers and wait up to 500 ms
                    // more on the event, so the slot is not finished while the driver still owns
                    // its buffers.
                    m_usb.EndPointIn.Abort();
                    PInvoke.WaitForSingleObject(evLocal.hEvent, 500);
                }

                // case xfer is completed : EndPointIn.XferSize select buffer sz
                if (x_xferOk[EPinId])
                {
                    if (m_usb.EndPointIn.FinishDataXfer(ref x_cmdBufs[EPinId], ref x_xferBufs[EPinId], ref EPInBufferRead, ref x_overLaps[EPinId]))
                    {
                        m_xferBytes += (uint)EPInBufferRead; // bytes amount xferred / read : += end virtual buffer index
                        xferLen[EPinId] = EPInBufferRead;
                    }
                    else
                    {
                        // a failed transfer holds no data to write
                        x_xferOk[EPinId] = false;
                        ++m_errors; // count error mostly timeout
                        if (m_checkRAM)
                        {
                            // good info when xfer (partially completed), eg. the last 2^15 xfer that seem to be never completed
                            string str = $"{m_xferBytes.ToString()};;{EPinId.ToString()};XFER not finished\n";
                            byte[] valbuf = new byte[str.Length * 2];
                            Buffer.BlockCopy(str.ToCharArray(), 0, valbuf, 0, valbuf.Length);
                            m_file.Write(valbuf, 0, valbuf.Length);
                        }
                    }

                    // stop when byte limit is reached outside check ram mode
                    if (m_xferBytes >= m_limitBytes && !m_checkRAM)
                    {
                        m_bRunning = false;
                    }

                 }

                // prepare next xfer when loop of packets/amount of buffers is finished (0->VirtCycleLen, VirtcycleL->0)
                if (++EPinId == m_EPinQueueSz || !m_bRunning)
                {
                    // endbytes is the total xfered up to bEndpoint readout and not full xfer packets/EP in size or EP in queue size etc

                    // case break point in advanced : this gets orders in appropriate to firmware order and put the delay at the end instead of the beggining
                    // also better ordering avoiding data losses even in this paradigm is that data arrives in order : commmand write and data complete read in bEndpoint.XferData
                    // just following order is this : even in a scenario where xfers arrive at same EPinId they are read in order
                    for (int i = EPinId; i < m_EPinQueueSz; ++i)
                    {
                        // These slots still hold the transfers queued before this round: each is
                        // waited on as in the loop above, so none keeps the flag of the previous
                        // round.
                        evLocal = (OVERLAPPED)Marshal.PtrToStructure(x_handleOverlap[i].AddrOfPinnedObject(), typeof(OVERLAPPED));
                        x_xferOk[i] = m_usb.EndPointIn.WaitForXfer(evLocal.hEvent, 500);
                        if (!x_xferOk[i])
                        {
                            m_usb.EndPointIn.Abort();
                            PInvoke.WaitForSingleObject(evLocal.hEvent, 500);
                        }
                        // Only slots whose wait succeeded are finished here. After a stop, a
                        // failed finish is not counted as an error, because the pending transfers
                        // end early.
                        if (x_xferOk[i])
                        {
                            if (m_usb.EndPointIn.FinishDataXfer(ref x_cmdBufs[i], ref x_xferBufs[i], ref EPInBufferRead, ref x_overLaps[i]))
                            {
                                m_xferBytes += (uint)EPInBufferRead; // bytes amount xferred / read : += end virtual buffer index
                                xferLen[i] = EPInBufferRead;
                            }
                            else
                            {
                                x_xferOk[i] = false;
                                // count error mostly timeout
                                if (m_bRunning)
                                    ++m_errors; 

                                if (m_checkRAM)
                                {
                                    // good info when xfer (partially completed), eg. the last 2^15 xfer that seem to be never completed
                                    string str = $"{m_xferBytes.ToString()};;{i.ToString()};XFER not finished\n";
                                    byte[] valbuf = new byte[str.Length * 2];
                                    Buffer.BlockCopy(str.ToCharArray(), 0, valbuf, 0, valbuf.Length);
                                    m_file.Write(valbuf, 0, valbuf.Length);
                                }
                            }

                        }
                       
                    }

                    // data read loop + start transfer again on all xfers
                    for (int i = 0; i < m_EPinQueueSz; ++i)
                    {
                        // process data that has been transferred
                        if (x_xferOk[i])
                        {
                            // key feature of this data taking
                            if (m_checkRAM)
                            {
                                // check amount of buffers
                                for (int j = 0; j < xferLen[i]; j += 4)
                                {
                                    // type int in fpga = need to convert to uint before calculation
                                    if (bFirstVal)
                                    {
                                        // init buffer counting at first count
                                        prevVal = BitConverter.ToUInt32(x_xferBufs[i], 0);
                                        bFirstVal = false;
                                    }
                                    else
                                    {
                                        uint currVal;
                                        // convert type of 4 bytes set to unsigned 32 bytes counter
                                        currVal = BitConverter.ToUInt32(x_xferBufs[i], j);

                                        // check if sequential readout has been done
                                        if (currVal != prevVal + 1)
                                        {
                                            m_errors++;
                                            // calc value delta between current and prev
                                            int val32Diff = (int)currVal - (int)(prevVal + 1);
                                            // byte index from scratch
                                            ulong byteIndex = m_xferBytes - (uint)(m_EPinQueueSz * m_EPinBufSz) + (uint)j + (uint)(i * m_EPinBufSz);
                                            string s = $"{m_xferBytes.ToString()};{j.ToString()};{i.ToString()};{byteIndex.ToString()};{currVal.ToString()};{prevVal.ToString()};{val32Diff.ToString()}\n";

                                            byte[] val = new byte[s.Length * 2];
                                            Buffer.BlockCopy(s.ToCharArray(), 0, val, 0, val.Length);
                                            m_file.Write(val, 0, val.Length);
                                        }

                                        prevVal = currVal;
                                    }
                                }
                            }
                            else
                            {
                                m_file.Write(x_xferBufs[i], 0, xferLen[i]);
                            }

                        }

                        // always continue xfering until break point is seen. EndPointTransferBytesRead is always calculated with buffer sample size as EPinBufSz
                        if (m_bRunning)
                        {
                            // BeginDataXfer takes the length by ref and may change it, so reset it
                            // to the full slot size before each new request.
                            EPInBufferRead = m_EPinBufSz;
                            if (!m_usb.EndPointIn.BeginDataXfer(ref x_cmdBufs[i], ref x_xferBufs[i], ref EPInBufferRead, ref x_overLaps[i]))
                                throw new ThreadException("Error while preparing next readout transfert");
                        }

                    }

                    // R A Z counter for ERi
                    EPinIdForRefresh++;
                    EPinId = 0;

                    //-----------------------------------------

                    // send UI transfer rate and number of errors
                    if (EPinIdForRefresh == m_refreshRate || !m_bRunning)
                    {
                        EPinIdForRefresh = 0;

                        // update t2
                        m_t2 = System.DateTime.Now;
                        // get time sample
                        m_elapsed = m_t2 - m_t1;
                        // set xferRate
                        m_xferRate = (uint)(m_xferBytes / m_elapsed.TotalMilliseconds);

                        // launch function callback pointed by form : UpdateUI in main form
                        if (m_bRunning) 
                            m_form.Invoke(this.m_updateUICb, m_xferRate, m_errors);
                    }
                }
            }
            // Order matters: after a short pause, ask the form to stop the readout, then pause
            // again before draining what is still in the endpoint.
            System.Threading.Thread.Sleep(10);
            m_form.Invoke(this.m_stopReadoutRqCb);
            System.Threading.Thread.Sleep(2);
            // read data left in ednpoints buffers when stop is hit, in order to prevent data losses
            int eolpkt = m_usb.EndPointIn.MaxPktSize;
            byte[] retBytes = new byte[eolpkt];

            bool isDataStillReceived = true;
            while(isDataStillReceived)
            {
                m_usb.EndPointIn.XferData(ref retBytes, ref eolpkt);
                // Add the bytes read before logging, so byteIndex below is taken from the end of
                // this packet.
                m_xferBytes += (uint)eolpkt;

                if (m_checkRAM)
                {
                    // check amount of buffers
                    for (int j = 0; j < eolpkt; j += 4)
                    {
                        uint currVal;
                        // convert type of 4 bytes set to unsigned 32 bytes counter
                        currVal = BitConverter.ToUInt32(retBytes, j);

                        // check if sequential readout has been done
                        if (currVal != prevVal + 1)
                        {
                            m_errors++;
                            // calc value delta between current and prev
                            int val32Diff = (int)currVal - (int)(prevVal + 1);
                            // byte index from scratch
                            ulong byteIndex = m_xferBytes - (uint)eolpkt + (uint)j;
                            string s = $"{m_xferBytes.ToString()};{j.ToString()};;{byteIndex.ToString()};{currVal.ToString()};{prevVal.ToString()};{val32Diff.ToString()}\n";

                            byte[] val = new byte[s.Length * 2];
                            Buffer.BlockCopy(s.ToCharArray(), 0, val, 0, val.Length);
                            m_file.Write(val, 0, val.Length);
                        }

                        prevVal = currVal;
                    }
                }
                else
                {
                    m_file.Write(retBytes, 0, eolpkt);
                }

                // a short packet is the last buffer sent by fx3 and fpga
                if (eolpkt != m_usb.EndPointIn.MaxPktSize)
                {
                    isDataStillReceived = false;
                }
            }

            // write end info in file
            if (m_checkRAM)
            {
                DateTime endTime = System.DateTime.Now;
                string s = $"End=;{endTime.ToString()}\nXferBytes=;{m_xferBytes.ToString()}\n";
                byte[] val = new byte[s.Length * 2];
                Buffer.BlockCopy(s.ToCharArray(), 0, val, 0, val.Length);
                m_file.Write(val, 0, val.Length);
            }

            // update UI button from "Request ..." to start readout
            m_form.Invoke(this.m_updateUIendReadoutCb);
        }

        /// <summary>
        /// ::: THREAD READ THIS !
        /// 
        /// Kill the thread when exceptions happen in main readout thread and send UI update info to Main Gui
        /// </summary>
        public void threadException()
        {
            // Also stops the loop for any caller that reads the shared static flag.
            m_bRunning = false;
            // update t2
            m_t2 = System.DateTime.Now;
            // get time sample
            m_elapsed = m_t2 - m_t1;
            // set xferRate
            m_xferRate = (uint)(m_xferBytes / m_elapsed.TotalMilliseconds);
            // launch function callback pointed by form : exception callback in main form
            m_form.Invoke(m_exceptionCb, m_xferRate);
            // Clearing the thread lets isAlive/kill see that no readout is running.
            m_tListen = null; // important to avoid false isAlive positive while starting thread
        }

        #endregion
    }
}
