/*
 * Reads a USB readout endpoint on a highest-priority background thread, hands each transfer to an
 * IUFE_ThreadSyncWriter, and tracks bytes, errors, and overall, windowed and peak rates. start
 * configures the endpoint, resets the rates and launches the thread. The thread informs the writer
 * and loops until stop, a full writer, or a timeout with StopOnTimeout set, then calls the end
 * callback with the timeout and full flags. close must come after the thread has ended: unless the
 * last transfer was partial, it drains the remaining full buffers, then finishes the writer and
 * drops it. kill instead aborts the thread and finishes the writer without draining.
 */
using System;
using System.Diagnostics;
using System.Threading;
using UFE_DramedorFrontEnd.USB;

namespace UFE_DramedorFrontEnd.Thread
{
    public class UFE_ThreadUniSyncIO : IDisposable
    {
        /// <summary>
        /// The windowed rate is recomputed on every fifth pass: the counter steps from 0 to 4 over
        /// four passes, and the fifth pass computes the rate and resets the counter.
        /// </summary>
        private const byte m_averaging = 4;
        private Action<bool, bool> m_endReadoutCb;
        private bool m_running;
        /// <summary>
        /// Set at the end of the thread when the last transfer length differs from the configured
        /// size; close then skips draining.
        /// </summary>
        private bool m_bufferFlushed;
        private int m_EPinBufSz;
        private System.Threading.Thread m_tListen;
        private UFE_USB m_usb;
        /// <summary>
        /// Shared by the thread, close and kill. close sets it to null, so each start needs a
        /// writer again.
        /// </summary>
        private IUFE_ThreadSyncWriter m_writer;
        public ulong XferBytes { get; private set; }
        public uint XferRate { get; private set; }
        public uint RealTimeXferRate { get; private set; }
        public uint MaxXferRate { get; private set; }
        public uint Errors { get; private set; }
        public bool CheckTimeoutErrors { get; set; }
        /// <summary>
        /// Only takes effect when CheckTimeoutErrors is false; with both false, a failed transfer
        /// is ignored and the loop continues.
        /// </summary>
        public bool StopOnTimeout { get; set; }
        public int EPinQueueSize { get; set; }
        public int EPinPacketsPerXfer { get; set; }
        public int EPinPacketSize { get; set; }
        public uint EPinTimeout { get; set; }
        public int EPinBufSz { get { return m_EPinBufSz; } }
        public DateTime StartTime { get; private set; }
        public bool AutoResetOnTimeout { get; set; }
        public bool IsAlive { get { return m_tListen?.IsAlive ?? false; } }
        /// <summary>
        /// True from start until close or kill, so it can stay true after the thread has ended,
        /// while close is still due.
        /// </summary>
        public bool IsOpen { get; private set; }

        public UFE_ThreadUniSyncIO(UFE_USB x_usb, Action<bool, bool> x_endReadoutCb)
        {
            m_usb = x_usb;
            m_endReadoutCb = x_endReadoutCb;
            m_running = false;
            IsOpen = false;
            // The endpoint DMA reset after a failed transfer is on by default, and transfers
            // default to 8 packets of 256 bytes.
            AutoResetOnTimeout = true;
            EPinPacketsPerXfer = 8;
            EPinPacketSize = 256;
        }

        public virtual void Dispose ()
        {
            dispose();
            GC.SuppressFinalize(this);
        }

        private void dispose (bool x_disposing = true)
        {
            if (x_disposing)
            {
                try
                {
                    kill();
                    m_endReadoutCb = null;
                    m_usb = null;
                }
                finally
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        ~UFE_ThreadUniSyncIO()
        {
            // The finalizer passes false, which does nothing, so cleanup happens only through
            // Dispose.
            dispose(false);
        }

        public void stop()
        {
            // Ends the loop after its current pass. The thread then calls the end callback, and
            // close is still needed to drain and finish the writer.
            m_running = false;
        }

        public void kill()
        {
            m_running = false;
            // Aborts and joins the thread, finishes the writer and resets the endpoint DMA without
            // draining; IsOpen then becomes false, so a later close does nothing.
            if (m_tListen != null && m_tListen.IsAlive)
            {
                Trace.WriteLine("RSt:kill rq");
                m_tListen.Abort();
                m_tListen.Join();
                m_tListen = null;
                m_writer.onXferFinished();
                m_usb.resetEPxInDMA(1);
                IsOpen = false;
            }
        }

        public void start(IUFE_ThreadSyncWriter x_writer)
        {
            // Unlike a false return, a missing callback or writer throws here before anything
            // starts.
            if (m_endReadoutCb == null)
                throw new InvalidOperationException("The EndReadoutCb handle passed to the thread is null");
            if (x_writer == null)
                throw new InvalidOperationException("The Synchronous Writer passed to the thread is null");
            m_running = true;
            // compute XferData size
            if (EPinPacketSize > m_usb.ReadoutEPIn.MaxPacketSize)
                EPinPacketSize = m_usb.ReadoutEPIn.MaxPacketSize;
            // Example: the defaults give 8 × 256 = 2048 bytes per transfer, with each packet
            // clamped to MaxPacketSize. The thread's buffer is sized by MaxPacketSize, so the
            // transfer always fits.
            m_EPinBufSz = EPinPacketSize * EPinPacketsPerXfer;

            // configure the USB endpoint
            m_usb.ReadoutEPIn.TimeOut = EPinTimeout;
            m_usb.ReadoutEPIn.XferSize = m_EPinBufSz;

            // reset stats
            MaxXferRate = 0u;
            // Rates and the byte count are reset here on the caller's thread, while Errors and
            // StartTime are reset on the new thread.
            RealTimeXferRate = 0u;
            XferBytes = 0ul;
            XferRate = 0u;
            m_writer = x_writer;
            // run the thread
            m_tListen = new System.Threading.Thread(xferThread);
            m_tListen.IsBackground = true;
            m_tListen.Priority = ThreadPriority.Highest;
            m_tListen.Start();
            // Marked open only after the thread has started.
            IsOpen = true;
        }

        private void xferThread()
        {
            // get pointers
            if (m_writer == null)
            {
                throw new InvalidOperationException("The Synchronous Writer passed to the thread is not of expected type or is null");
            }

            // Starts at the configured size so that, if stop comes before the first transfer, the
            // buffer is not taken as flushed.
            int EPinByteXfer = m_EPinBufSz;
            bool timeout = false;
            // reset statistics
            Errors = 0;
            StartTime = DateTime.Now;
            DateTime realTimeStart = StartTime;
            m_bufferFlushed = false;
            byte realTimeAveraging = 0;
            ulong realTimeBytes = 0;
            // allocate an OverlapXferData (with syncXferData, an array is sufficient!)
            byte[] EPinBuf = new byte[EPinPacketsPerXfer * m_usb.ReadoutEPIn.MaxPacketSize];

            m_writer.onXferStarting(() => XferBytes, StartTime, EPinBufSz, EPinPacketsPerXfer);

            // process data
            while (m_running)
            {
                // Reset on each pass because XferData replaces it with the length actually read.
                EPinByteXfer = m_EPinBufSz;
                if (m_usb.ReadoutEPIn.XferData(EPinBuf, ref EPinByteXfer))
                    XferBytes += (ulong)EPinByteXfer;
                else
                {
                    // get EP status
                    if (CheckTimeoutErrors)
                    {
                        Errors++;
                        m_writer.onTimeoutError();
                    }
                    else if (StopOnTimeout)
                    {
                        timeout = true;
                        m_running = false;
                    }
                    // Every failed transfer is traced with the endpoint's error and status values,
                    // whatever the timeout mode.
                    Trace.WriteLine(String.Format("RSt:TOUT, {0}, {1}, {2:X}",
                        m_usb.ReadoutEPIn.LastError,
                        m_usb.ReadoutEPIn.NtStatus,
                        m_usb.ReadoutEPIn.UsbdStatus)
                        );
                    if(AutoResetOnTimeout)
                    {
                        // When AutoResetOnTimeout is set, the DMA reset runs after every failed
                        // transfer, even when the loop goes on.
                        m_usb.resetEPxInDMA(1);
                        Trace.WriteLine(String.Format("RSt:EP1In reset"));
                    }
                }

                // stop at the requested bytes limit value
                if (m_writer.IsFull)
                    m_running = false;

                // update statistics (sanity check to not use flushed buffers)
                if(EPinByteXfer > 0)
                    Errors += m_writer.processBufferAndWrite(EPinBuf, EPinByteXfer, false);

                // evaluate transfer rate
                var delta = DateTime.Now - StartTime;
                // XferRate is bytes per millisecond since StartTime. MaxXferRate keeps the highest
                // windowed rate, and the overall rate is also considered once the loop ends.
                if (delta.TotalMilliseconds > 0)
                    XferRate = (uint)(XferBytes / delta.TotalMilliseconds);
                // real time delimited statistics
                if (realTimeAveraging == m_averaging)
                {
                    // Example: five passes of 2048 bytes in 20 ms give 10240 / 20 = 512 bytes per
                    // millisecond.
                    delta = DateTime.Now - realTimeStart;
                    if (delta.TotalMilliseconds > 0)
                        RealTimeXferRate = (uint)((XferBytes - realTimeBytes) / delta.TotalMilliseconds);
                    realTimeStart = DateTime.Now;
                    realTimeAveraging = 0;
                    // The window restarts from the current count and time.
                    realTimeBytes = XferBytes;
                }
                else
                    realTimeAveraging++;
                // max xfer rate
                if (MaxXferRate < RealTimeXferRate)
                    MaxXferRate = RealTimeXferRate;
            }
            // special case : stop reading after a partial buffer transfer, there is still the expected byte count box to fetch
            if (!(EPinByteXfer == m_EPinBufSz))
                m_bufferFlushed = true;
            // max xfer rate
            if (MaxXferRate < XferRate)
                MaxXferRate = XferRate;

            // call the UpdateUI end readout callback
            m_endReadoutCb(timeout, m_writer.IsFull);
        }

        /// <summary>
        /// Runs on the caller's thread and relies on m_bufferFlushed, which the thread sets only as
        /// it ends, so it belongs after the end callback. With x_getRemainingBytes false, the
        /// drained data is counted but not written.
        /// </summary>
        public void close (Boolean x_getRemainingBytes = true)
        {
            // The drain uses the endpoint's DMA buffer size rather than m_EPinBufSz; starting the
            // length at that size makes the loop run at least once.
            byte[] EPinBuf = new byte[(int)m_usb.DMAinfo.m_readoutEPIn.m_bufferSize];
            int EPinByteXfer = (int)m_usb.DMAinfo.m_readoutEPIn.m_bufferSize;
            // Closing twice, or closing after kill, does nothing because IsOpen is already false.
            if (IsOpen)
            {
                // get all the packets from the two buffers, and then, the last 16 bits word
                // don't forget one thing : the device keeps X+1 packets, and has X+2 advertised, last packets are incomplete
                // in that situation, xferData from .net is forced to block until timeout...
                if (!m_bufferFlushed)
                {
                    int flush = 0;
                    // Keeps reading while each read fills the whole DMA buffer. A short read is
                    // processed and then ends the loop; a failed read breaks out at once.
                    while (EPinByteXfer == (int)m_usb.DMAinfo.m_readoutEPIn.m_bufferSize)
                    {
                        EPinByteXfer = (int)m_usb.DMAinfo.m_readoutEPIn.m_bufferSize;
                        if (m_usb.ReadoutEPIn.XferData(EPinBuf, ref EPinByteXfer))
                            XferBytes += (ulong)EPinByteXfer;
                        else
                        {
                            // get EP status
                            if (CheckTimeoutErrors)
                            {
                                Errors++;
                                m_writer.onTimeoutError();
                            }
                            Trace.WriteLine(String.Format("RSt:TOUT, {0}, {1}, {2:X}",
                                m_usb.ReadoutEPIn.LastError,
                                m_usb.ReadoutEPIn.NtStatus,
                                m_usb.ReadoutEPIn.UsbdStatus)
                                );
                            if (AutoResetOnTimeout)
                            {
                                m_usb.resetEPxInDMA(1);
                                Trace.WriteLine(String.Format("RSt:EP1In reset"));
                            }
                            // The break skips both the count and the write for the failed read.
                            break;
                        }
                        // Counts successful reads, including the final short one.
                        ++flush;
                        // process remaining or delete them to avoid having corrupted files on stop (sanity check to not use flushed buffers)
                        if (EPinByteXfer > 0 & x_getRemainingBytes)
                            Errors += m_writer.processBufferAndWrite(EPinBuf, EPinByteXfer, false);
                    }
                    Trace.WriteLine(String.Format("RSt:Flush {0} buffers", flush));
                }
                // The writer is finished even when draining was skipped.
                m_writer.onXferFinished();
                m_writer = null;
                Trace.WriteLine("RSt:Closed");
                IsOpen = false;
            }
        }
    }
}
