/*
 * Exchanges serial bytes over a pair of USB endpoints. Read assembles a requested count from
 * packet-sized transfers within a time limit, flushRead takes one transfer to empty the input, and
 * Write sends a copy of a slice or a single byte. Enabled is true only when both endpoints exist;
 * Write checks it, but Read and flushRead do not.
 */
using System;
using System.Threading;

namespace UFE_DramedorFrontEnd.USB
{
    public class UFE_SerialCom
    {
        private UFE_USB m_usb;

        public int ReadTimeout { get; set; }

        public UFE_SerialCom(UFE_USB x_usb)
        {
            m_usb = x_usb;
            // ReadTimeout is in milliseconds, with 1000 as the default.
            ReadTimeout = 1000;
        }

        public Boolean Enabled { get { return m_usb.SerialComEPIn != null && m_usb.SerialComEPOut != null; } }

        public int Read(byte[] x_buffer, int x_offset, int x_count)
        {
            int len = 0;
            byte[] buffer = new byte[x_count];
            DateTime start = DateTime.Now;
            int maxRead = 0;
            while (true)
            {
                maxRead = x_count - len;
                // Full packets are read while at least one packet's worth remains. The remainder
                // is requested as one short transfer, preceded by wrappupEP2InDMA and, when the
                // whole request was larger than a packet, by a 3 ms pause. Example: 100 bytes with
                // 64-byte packets are read as 64, then 36.
                if (maxRead >= m_usb.SerialComEPIn.MaxPacketSize)
                    maxRead = m_usb.SerialComEPIn.MaxPacketSize;
                else
                {
                    if (x_count > m_usb.SerialComEPIn.MaxPacketSize)
                        System.Threading.Thread.Sleep(3);
                    m_usb.wrappupEP2InDMA();
                }
                // XferData replaces maxRead with the length read, and only that much is copied to
                // x_offset + len. A failed transfer returns what has been gathered so far.
                if (m_usb.SerialComEPIn.XferData(buffer, ref maxRead))
                {
                    Buffer.BlockCopy(buffer, 0, x_buffer, len + x_offset, maxRead);
                    len += maxRead;
                }
                else
                {
                    break;
                }
                TimeSpan d = DateTime.Now - start;
                // The time limit is checked only after a transfer returns, so one blocking
                // transfer can run past ReadTimeout.
                if (len >= x_count || d.TotalMilliseconds >= ReadTimeout)
                {
                    break;
                }
            }
            return len;
        }

        public Int32 flushRead(int x_len)
        {
            byte[] buffer = new byte[x_len];
            m_usb.wrappupEP2InDMA();
            if (!m_usb.SerialComEPIn.XferData(buffer, ref x_len))
                x_len = -1;
            // Either the number of bytes read and discarded, or -1 when the transfer failed.
            return x_len;
        }

        public void flushRead()
        {
            flushRead(m_usb.SerialComEPIn.MaxPacketSize);
        }

        public bool Write(byte[] x_buffer, int x_offset, int x_count)
        {
            bool success = false;
            if(Enabled)
            {
                // XferData sends from index 0 of the array, so the slice is first copied into its
                // own array.
                byte[] b = new byte[x_count];
                Array.Copy(x_buffer, x_offset, b, 0, x_count);
                success = m_usb.SerialComEPOut.XferData(b, ref x_count);
            }
            return success;
        }

        public bool Write(byte x_byte)
        {
            bool success = false;
            if (Enabled)
            {
                var b = new byte[1];
                var len = 1;
                b[0] = x_byte;
                success = m_usb.SerialComEPOut.XferData(b, ref len);
            }
            return success;
        }
    }
}
