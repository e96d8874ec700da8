/*
 * Writes each received buffer's bytes straight to a file stream and reports full once the live
 * transfer count reaches a byte limit, which makes the IO loops stop. onXferStarting must run
 * before IsFull is read, because it supplies the count delegate. The finishing and timeout hooks
 * do nothing.
 */
using System;
using System.IO;
using System.Threading;

namespace UFE_DramedorFrontEnd.Thread
{
    /// <summary>
    /// Handles data received by the Thread
    /// </summary>
    public class UFE_ThreadSyncWriteFile : IUFE_ThreadSyncWriter
    {
        private Func<UInt64> m_xferBytes;
        private FileStream m_file;

        /// <summary>
        /// Maximum data we are able to gather before shutting down the thread
        /// </summary>
        public UInt64 LimitBytes { get; set; }
        public virtual Boolean IsFull
        {
            get
            {
                // Example: with the default limit, this stays false until the count reaches
                // 81,920,000. The IO loops add each buffer to the count before checking and still
                // write that buffer, so the file can pass the limit by up to one transfer.
                return LimitBytes >= 0 && !(m_xferBytes() < LimitBytes);
            }
        }
        
        /// <summary>
        /// The default limit is 80 × 1024 × 1000 = 81,920,000 bytes.
        /// </summary>
        public UFE_ThreadSyncWriteFile(FileStream x_file, UInt64 x_limitBytes = 80 * 1024 * 1000)
        {
            if (x_file == null)
            {
                throw new ArgumentNullException("x_file");
            }
            if(x_limitBytes < 0)
            {
                throw new ArgumentException("x_limitBytes");
            }
            m_file = x_file;
            LimitBytes = x_limitBytes;
        }

        public virtual void onXferStarting(Func<UInt64> x_xferBytes, DateTime x_startTime,  int x_EPinBufSz, int x_EPinPacketsPerXfer)
        {
            if(x_xferBytes == null)
            {
                throw new ArgumentNullException("Error while trying to start the file synchronous writer : no delegates for xferBytes");
            }
            m_xferBytes = x_xferBytes;
        }

        public virtual void onXferFinished()
        {

        }

        public virtual void onTimeoutError()
        {

        }

        public virtual UInt32 processBufferAndWrite (byte[] x_buf, Int32 x_len, Boolean x_remainingBytes)
        {
            // Writes the first x_len bytes unchanged, ignores x_remainingBytes and reports no
            // errors.
            m_file.Write(x_buf, 0, x_len);
            return 0;
        }
    }
}
