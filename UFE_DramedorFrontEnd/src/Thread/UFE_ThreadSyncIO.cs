/*
 * Reads a USB readout endpoint on a dedicated highest-priority background thread and hands every
 * block to an IUFE_ThreadSyncWriter, while keeping byte, error and rate figures. start clamps the
 * packet size, configures the endpoint and launches the thread, passing the writer as its
 * parameter. The thread calls the start-readout callback, informs the writer, then loops until
 * stop, a full writer or an unchecked timeout ends it. It then calls the stop-readout callback and
 * drains packets until a short packet or an end word that the check callback accepts. Finally it
 * gives the end callback the byte count read from the trailing word, together with the timeout
 * flag.
 */
using System;
using System.Threading;
using UFE_DramedorFrontEnd.USB;

namespace UFE_DramedorFrontEnd.Thread
{
    public class UFE_ThreadSyncIO : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance: stop or kill on one instance also ends the
        /// loop of any other running instance.
        /// </summary>
        private static bool m_bRunning;
        private Action m_startReadoutRqCb;
        private Action m_stopReadoutRqCb;
        private Action<uint, bool> m_updateUIendReadoutCb;
        /// <summary>
        /// Receives the last word of each full packet while draining; returning accepts it as the
        /// end word, while throwing rejects it and draining goes on.
        /// </summary>
        private Action<uint> m_checkStopReadoutCb;
        private int m_EPinBufSz;
        private System.Threading.Thread m_tListen;
        private UFE_USB m_usb;
        public UInt64 XferBytes { get; private set; }
        public UInt32 XferRate { get; private set; }
        public UInt32 Errors { get; private set; }
        public bool CheckTimeoutErrors { get; set; }
        public int EPinQueueSize { get; set; }
        public int EPinPacketsPerXfer { get; set; }
        public int EPinPacketSize { get; set; }
        public UInt32 EPinTimeout { get; set; }
        public int EPinBufSz { get { return m_EPinBufSz; } }
        public Byte RefreshRate { get; set; }
        public DateTime StartTime { get; private set; }

        private bool m_disposed = false;

        public UFE_ThreadSyncIO(UFE_USB x_usb, Action x_startReadoutRqCb, Action x_stopReadoutRqCb, Action<uint, bool> x_endReadoutCb, Action<uint> x_checkStopReadoutCb)
        {
            m_usb = x_usb;
            m_startReadoutRqCb = x_startReadoutRqCb;
            m_stopReadoutRqCb = x_stopReadoutRqCb;
            m_updateUIendReadoutCb = x_endReadoutCb;
            m_checkStopReadoutCb = x_checkStopReadoutCb;
            m_bRunning = false;
            // The defaults give 8 packets of 256 bytes, a 2048-byte transfer, unless start clamps
            // the packet size.
            EPinPacketsPerXfer = 8;
            EPinPacketSize = 256;
            RefreshRate = 100;        // refresh status every 100 packets
        }

        ~UFE_ThreadSyncIO()
        {
            Dispose();
        }

        public virtual void Dispose ()
        {
            // Guarded so that a second Dispose, or the finalizer after Dispose, does nothing.
            if (!m_disposed)
            {
                try
                {
                    // The thread is killed before the callbacks are cleared, so it can no longer
                    // be calling them.
                    kill();
                    m_startReadoutRqCb = null;
                    m_stopReadoutRqCb = null;
                    m_updateUIendReadoutCb = null;
                    m_usb = null;
                }
                finally
                {
                    m_disposed = true;
                    GC.SuppressFinalize(this);
                }
            }
        }

        public void stop()
        {
            // Only ends the main loop after its current transfer; the thread still drains the
            // endpoint and calls the end callbacks.
            m_bRunning = false;
        }

        public void kill()
        {
            m_bRunning = false;
            if (m_tListen != null && m_tListen.IsAlive)
            {
                // Join blocks the caller until the aborted thread has exited, so m_tListen is
                // cleared only once nothing runs on it.
                m_tListen.Abort();
                m_tListen.Join();
                m_tListen = null;
            }
        }

        public bool start(IUFE_ThreadSyncWriter x_writer)
        {
            // Returns false instead of throwing when a callback or the writer is missing, and
            // nothing is started then.
            if (m_stopReadoutRqCb == null || m_startReadoutRqCb == null || m_updateUIendReadoutCb == null || x_writer == null)
                return false;
            m_bRunning = true;
            // compute XferData size
            if (EPinPacketSize > m_usb.ReadoutEPIn.MaxPacketSize)
                EPinPacketSize = m_usb.ReadoutEPIn.MaxPacketSize;
            // Example: if MaxPacketSize were 64, the default 256 is clamped to 64 and each
            // transfer asks for 8 × 64 = 512 bytes. The thread's buffer is sized as packets ×
            // MaxPacketSize, so the transfer always fits.
            m_EPinBufSz = EPinPacketSize * EPinPacketsPerXfer;

            // configure the USB endpoint
            m_usb.ReadoutEPIn.TimeOut = EPinTimeout;
            m_usb.ReadoutEPIn.XferSize = m_EPinBufSz;

            // run the thread
            m_tListen = new System.Threading.Thread(xferThread);
            m_tListen.IsBackground = true;
            m_tListen.Priority = ThreadPriority.Highest;
            // The writer goes in as the thread parameter and is cast back in xferThread.
            m_tListen.Start(x_writer);
            return true;
        }

        public bool isAlive()
        {
            return m_tListen?.IsAlive ?? false;
        }

        private void xferThread(object param)
        {
            IUFE_ThreadSyncWriter writer = param as IUFE_ThreadSyncWriter;
            if (writer == null)
                throw new InvalidOperationException("Object passed to the thread is not of expected type or is null");

            int EPinByteXfer;
            int EPstatusRefresh = 0;
            bool timeout = false;
            // reset statistics
            Errors = 0;
            // Statistics are reset on the new thread, so reading them right after start may still
            // show the previous run.
            XferBytes = 0;
            StartTime = DateTime.Now;
            // allocate an OverlapXferData (with syncXferData, an array is sufficient!)
            Byte[] EPinBuf = new Byte[EPinPacketsPerXfer * m_usb.ReadoutEPIn.MaxPacketSize];

            // configure the USB as starting readout
            m_startReadoutRqCb();

            // The writer gets a delegate rather than a number, so it always reads the live
            // XferBytes.
            writer.onXferStarting(() => XferBytes, StartTime, EPinBufSz, EPinPacketsPerXfer);

            // process data
            while (m_bRunning)
            {
                // sync transfer
                EPinByteXfer = m_EPinBufSz;
                // get data
                if (m_usb.ReadoutEPIn.XferData(EPinBuf, ref EPinByteXfer))
                {
                    // update statistics
                    XferBytes += (UInt32)EPinByteXfer;
                    EPstatusRefresh++;
                }
                else
                {
                    // get EP status
                    if(CheckTimeoutErrors)
                    {
                        // With CheckTimeoutErrors set, a failed transfer is counted and reported
                        // to the writer, and the loop keeps going. Otherwise the first failure
                        // ends the loop and is reported as a timeout.
                        Errors++;
                        writer.onTimeoutError();
                    }
                    else
                    {
                        timeout = true;
                        m_bRunning = false;
                    }
                }
                // A full writer ends the loop, but the buffer just read is still passed to the
                // writer below.
                if(writer.IsFull)
                    m_bRunning = false;

                // update statistics
                Errors += writer.processBufferAndWrite(EPinBuf, EPinByteXfer, false);
                // The rate is bytes per millisecond since StartTime: 2,048,000 bytes after 1000 ms
                // give 2048.
                var delta = DateTime.Now - StartTime;
                // Bytes per millisecond, once some time has passed; the loop keeps going until
                // stop, a full writer or a timeout.
                if (delta.TotalMilliseconds > 0)
                    XferRate = (uint)(XferBytes / delta.TotalMilliseconds);
            }

            // The 10 ms pauses separate the last main-loop transfer, the stop request and the
            // first drain read.
            System.Threading.Thread.Sleep(10);
            // ask to stop readout and ask for last data
            m_stopReadoutRqCb();
            System.Threading.Thread.Sleep(10);
            // Drain reads are single packets. The length is not reset inside the loop, which only
            // continues after a full packet, so it stays at MaxPacketSize.
            EPinByteXfer = m_usb.ReadoutEPIn.MaxPacketSize;
            // read until the expected end of transfer word is found
            Boolean lookingForLastWord = true;
            while (lookingForLastWord)
            {
                if (m_usb.ReadoutEPIn.XferData(EPinBuf, ref EPinByteXfer))
                {
                    // update statistics
                    XferBytes += (UInt32)EPinByteXfer;

                    // test for the end of transfer word packet
                    lookingForLastWord = (EPinByteXfer == m_usb.ReadoutEPIn.MaxPacketSize);
                    // A full packet may end with the end word, so its last 4 bytes are offered to
                    // the check callback; a short packet is taken as the last one.
                    if (lookingForLastWord)
                    {
                        // case of a packet full, test with the last word and check the end word presence
                        UInt32 lastPacket = BitConverter.ToUInt32(EPinBuf, EPinByteXfer - 4);
                        try
                        {
                            m_checkStopReadoutCb(lastPacket);
                            lookingForLastWord = false;
                        }
                        catch (Exception) { }
                    }

                    // The last 4 bytes of the final packet are the end word and are kept from the
                    // writer, though XferBytes already counts them. Example: a final 12-byte
                    // packet gives 8 bytes to the writer, and the word at offset 8 is the end
                    // word.
                    if(!lookingForLastWord)
                    { 
                        // truncate remaining bytes received if necessary
                        EPinByteXfer -= 4;
                    }
                    if (EPinByteXfer > 0)
                    {
                        // process remaining data
                        Errors += writer.processBufferAndWrite(EPinBuf, EPinByteXfer, true);
                    }
                }
                else
                {
                    // no more data
                    EPinByteXfer = -1;
                    // -1 marks that no end word was read, so the expected byte count stays 0.
                    lookingForLastWord = false;
                }
            }
            writer.onXferFinished();

            // get expected byte count
            UInt32 expectByteCount = 0;
            // Reads the word just past the bytes given to the writer. A final packet shorter than
            // 4 bytes leaves the length negative, so the count is 0 in that case as well.
            if (EPinByteXfer >= 0)
            {
                expectByteCount = BitConverter.ToUInt32(EPinBuf, EPinByteXfer);
            }

            // call the UpdateUI end readout callback
            m_updateUIendReadoutCb(expectByteCount, timeout);
        }
    }
}
