/*
 * Keeps reading the serial link on a background thread that the constructor starts, decoding the
 * bytes as UTF-8 and passing each piece of text to a callback on that thread. Dispose aborts the
 * thread, while the finalizer does nothing.
 */
using System;
using System.Text;
using System.Threading;

namespace UFE_DramedorFrontEnd.USB
{
    public class AutomaticReader : IDisposable
    {
        private UFE_SerialCom m_com;
        private Action<String> m_updateText;
        private System.Threading.Thread m_tRead;

        public UInt16 ByteLevel { get; private set; }
        /// <summary>
        /// Counts reads that returned fewer than ByteLevel bytes, such as a read that hit the time
        /// limit or a failed transfer.
        /// </summary>
        public UInt16 TimeoutErrorNb { get; set; }

        public AutomaticReader(UFE_SerialCom x_com, Action<String> x_updateText, UInt16 x_byteLevel = 1)
        {
            m_com = x_com;
            m_updateText = x_updateText;
            ByteLevel = x_byteLevel;
            TimeoutErrorNb = 0;
            m_tRead = new System.Threading.Thread(readThread);
            m_tRead.IsBackground = true;
            m_tRead.Priority = ThreadPriority.Normal;
            m_tRead.Start();
        }

        public virtual void Dispose ()
        {
            dispose();
            GC.SuppressFinalize(this);
        }

        private void dispose (bool x_disposing = true)
        {
            if (x_disposing)
                m_tRead.Abort();
        }

        ~AutomaticReader()
        {
            dispose(false);
        }

        private void readThread()
        {
            byte[] buffer = new byte[ByteLevel];
            // The decoder keeps the first bytes of a character split across chunks until the rest
            // arrives.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            while (true)
            {
                // With the default ByteLevel of 1, each pass is a single one-byte transfer.
                int count = m_com.Read(buffer, 0, ByteLevel);
                if (count < ByteLevel)
                    TimeoutErrorNb++;
                char[] chars = new char[decoder.GetCharCount(buffer, 0, count)];
                decoder.GetChars(buffer, 0, count, chars, 0);
                // Runs on the reader thread and is called even when nothing was decoded, with an
                // empty string.
                m_updateText(new String(chars));
            }
        }
    }
}
