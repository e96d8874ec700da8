/*
 * Checks that the received data is a run of 32-bit words, each one greater than the last, and logs
 * every break in the run to a file as semicolon-separated text. The IO thread must call
 * onXferStarting first, which stores the live byte-count delegate, resets the run and writes the
 * header. It then calls processBufferAndWrite for each buffer, which returns the number of breaks
 * found, and ends with onXferFinished or onTimeoutError, which append rows using the same count.
 * IsFull is always false, so this writer never ends a transfer by itself.
 */
using System;
using System.IO;
using System.Threading;

namespace UFE_DramedorFrontEnd.Thread
{
    /// <summary>
    /// Handles data received by the Thread
    /// </summary>
    public class UFE_ThreadSyncCheckRAM : IUFE_ThreadSyncWriter
    {
        private FileStream m_file;
        private UInt32 m_prevVal;
        /// <summary>
        /// True until the first word of a run has been read as the seed; that word is stored but
        /// never compared.
        /// </summary>
        private Boolean m_1st;
        private Func<UInt64> m_xferBytes;

        public UFE_ThreadSyncCheckRAM(FileStream x_file)
        {
            if (x_file == null)
            {
                throw new ArgumentException("x_file");
            }
            m_file = x_file;
        }

        public virtual Boolean IsFull
        {
            get
            {
                return false;
            }
        }

        public virtual void onXferStarting(Func<UInt64> x_xferBytes, DateTime x_startTime, int x_EPinBufSz, int x_EPinPacketsPerXfer)
        {
            if (x_xferBytes == null)
            {
                throw new ArgumentNullException("Error while trying to start the file synchronous writer : no delegates for xferBytes");
            }
            m_xferBytes = x_xferBytes;
            // Reset so that a new run's first word seeds the check instead of being compared with
            // the last word of the previous run.
            m_prevVal = 0;
            m_1st = true;
            String info = "Start=;" + x_startTime.ToString() + "\n;m_EPinBufSz=;m_EPinPacketsPerXfer=\n;" + x_EPinBufSz.ToString() + ";" + x_EPinPacketsPerXfer.ToString() + "\n";
            info += "xferBytes;index(<m_EPinBufSz);byteIndex;val;prevVal;val-prevVal\n";
            // The text is written as the raw bytes of its chars, two per char, so a 10-char string
            // writes 20 bytes rather than ASCII.
            byte[] buffer = new byte[info.Length * sizeof(char)];
            Buffer.BlockCopy(info.ToCharArray(), 0, buffer, 0, buffer.Length);
            m_file.Write(buffer, 0, buffer.Length);    // write start time and header
        }

        public virtual void onXferFinished()
        {
            DateTime d = DateTime.Now;
            String info = "End=;" + d.ToString() + "\nXferBytes=;" + m_xferBytes().ToString() + "\n";
            byte[] buffer = new byte[info.Length * sizeof(char)];
            Buffer.BlockCopy(info.ToCharArray(), 0, buffer, 0, buffer.Length);
            m_file.Write(buffer, 0, buffer.Length);
        }

        public virtual void onTimeoutError()
        {
            String info = m_xferBytes().ToString() + ";;;XFER not finished\n";
            byte[] buffer = new byte[info.Length * sizeof(char)];
            Buffer.BlockCopy(info.ToCharArray(), 0, buffer, 0, buffer.Length);
            m_file.Write(buffer, 0, buffer.Length);
        }

        public virtual UInt32 processBufferAndWrite(byte[] x_buf, Int32 x_len, Boolean x_remainingBytes)
        {
            UInt32 error = 0;
            // The loop steps a whole word at a time, so x_len is expected to be a multiple of 4.
            for (int g = 0; g < x_len; g = g + 4)
            {
                if (m_1st) { m_prevVal = BitConverter.ToUInt32(x_buf, 0); m_1st = false; }
                else
                {
                    UInt32 val = BitConverter.ToUInt32(x_buf, g);
                    // Unsigned addition wraps in the default unchecked context, so 4294967295
                    // followed by 0 counts as consecutive.
                    if (val != (m_prevVal + 1))
                    {
                        error++;
                        // Example: a previous word of 10 and a value of 15 give 15 - 11 = 4; a
                        // value below the expected one gives a negative delta.
                        Int32 delta = (Int32)val - ((Int32)m_prevVal + 1);
                        // The IO loops add this buffer's length to the count before they call
                        // here, so subtracting x_len gives the buffer's start: a count of 4096, a
                        // length of 2048 and an offset of 8 give byte 2056.
                        UInt64 byteIndex = m_xferBytes() - (uint)x_len + (uint)g;
                        String info = m_xferBytes().ToString() + ";" + g.ToString() + ";" + byteIndex.ToString() + ";" + val.ToString() + ";" + m_prevVal.ToString() + ";" + delta.ToString() + "\n";
                        byte[] buffer = new byte[info.Length * sizeof(char)];
                        Buffer.BlockCopy(info.ToCharArray(), 0, buffer, 0, buffer.Length);
                        m_file.Write(buffer, 0, buffer.Length);
                    }
                    // Updated after a break too, so one jump produces one row instead of a row for
                    // every later word.
                    m_prevVal = val;
                }
            }
            return error;
        }
    }
}
