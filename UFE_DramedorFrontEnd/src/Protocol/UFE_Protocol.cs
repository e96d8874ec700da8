/*
 * Exchanges 32-bit command and answer words with one board, either over a readout endpoint pair or
 * over a serial channel. Most request methods build a word with UFE_Command, send it through
 * usbCommand, pause briefly, read one word back with usbAnswer and pass it to the matching
 * UFE_Answer method; the Board setter gives both helpers the same ID. On the serial path,
 * startReadout and stopReadout are instead posted to a dedicated thread through a one-slot mailbox
 * guarded by a semaphore and an auto-reset event, and the results come back through the handlers
 * given to the constructor. After a failed read, a reconnect or pipe reset is tried once and not
 * again until a full read succeeds.
 */
using System;
using UFE_DramedorFrontEnd.USB;
using System.Windows.Forms;
using System.Threading;

namespace UFE_DramedorFrontEnd.Protocol
{
    public partial class UFE_Protocol
    {
        /// <summary>
        /// Commands that the serial worker thread accepts through m_threadCmdParam.
        /// </summary>
        public enum ThreadCmdId
        {
            Start,
            Stop
        };
        /// <summary>
        /// Mailbox content for the serial thread: m_cmd selects Start or Stop, and m_arg goes to
        /// the command builder on Start and to the answer check for both commands.
        /// </summary>
        public struct ThreadCommandParam
        {
            public ThreadCmdId m_cmd;
            public ushort m_arg;
            public byte m_option;
        };
        //CRC calculator
        static UFE_CRC m_crc = new UFE_CRC(CRC_16_1A2EB.CRC);

        /// <summary>
        /// Cleared when a failed read triggers a reconnect, and set again only after a read of the
        /// full expected length, so a run of failures reconnects only once.
        /// </summary>
        public bool AllowReconnect { get; private set; } = true;

        byte m_board;
        /// <summary>
        /// Size of each USB command packet and sendConfig chunk; the command word occupies offset
        /// 60, the packet's last four bytes.
        /// </summary>
        const Byte m_bufferSize = 64;
        const Byte m_bufferLastWordIndex = 60;
        /// <summary>
        /// Board IDs must be below this value, so 0 to 126 are accepted.
        /// </summary>
        const Byte m_nbMaxBoard = 127;

        protected UFE_Command m_command;
        protected UFE_Answer m_answer;
        private UFE_USB m_usb;

        private System.Threading.Thread m_serialThread;
        private ThreadCommandParam m_threadCmdParam;
        /// <summary>
        /// Wakes the serial thread once for each posted command.
        /// </summary>
        private System.Threading.AutoResetEvent m_serialThreadEvent;
        /// <summary>
        /// Count is 1 while the mailbox is free. Posters Wait on it before they write
        /// m_threadCmdParam, and the worker Releases it once it has copied the command.
        /// </summary>
        private System.Threading.SemaphoreSlim m_serialThreadCmdFree;
        private Action<string> m_serialThreadExceptionHdl;
        private Action<ThreadCommandParam> m_serialThreadEndHdl;

        /// <summary>
        /// x_command and x_answer default to new instances; the two handlers are checked, and
        /// required, only when the connection is serial.
        /// </summary>
        public UFE_Protocol(UFE_USB x_usb, byte x_board, UFE_Command x_command = null, UFE_Answer x_answer = null,
            Action<string> x_exceptionHandle = null, Action<ThreadCommandParam> x_endHandle = null)
        {
            if (x_usb == null) throw new ArgumentNullException("x_usb");

            if (x_command == null)
                x_command = new UFE_Command();
            if (x_answer == null)
                x_answer = new UFE_Answer();

            m_serialThreadExceptionHdl = x_exceptionHandle;
            m_serialThreadEndHdl = x_endHandle;
            m_command = x_command;
            m_answer = x_answer;
            m_usb = x_usb;
            // Set after m_command and m_answer are assigned because the setter writes the ID into
            // both; an ID of 127 or more throws here.
            Board = x_board;

            if (m_usb.OnSerial)
            {
                // Both handlers are checked before the thread starts, so a missing one leaves no
                // thread behind.
                if (m_serialThreadExceptionHdl == null)
                    throw new ArgumentNullException("m_serialThreadExceptionHdl");
                if (m_serialThreadEndHdl == null)
                    throw new ArgumentNullException("m_serialThreadEndHdl");
                m_serialThread = new System.Threading.Thread(serialThreadBody);
                // Background, so the endlessly looping thread does not keep the process alive.
                m_serialThread.IsBackground = true;
                m_serialThread.Priority = System.Threading.ThreadPriority.Highest;
                m_serialThreadEvent = new AutoResetEvent(false);
                m_serialThreadCmdFree = new SemaphoreSlim(1);
                // Started only after the event and the semaphore exist, since the thread body uses
                // both right away.
                m_serialThread.Start(); //launch serial thread
            }

        }

        public byte Board
        {
            get { return m_board; }
            set
            {
                //m_nbMaxBoard is the maximum number of allowed boards - so strict comparison here
                // Board is copied into the command builder and the answer checker so that headers
                // are built and verified with the same ID.
                if (value >= m_nbMaxBoard)
                    throw new ProtocolException(string.Format("Current board address '{0}' greater than maximum allowed board (Max={1})", value, m_nbMaxBoard));

                m_board = value;
                m_answer.Board = value;
                m_command.Board = value;
            }
        }

        /// <summary>
        /// Fills the whole buffer with repeated copies of the 4-byte idle word in BitConverter's
        /// byte order; a 64-byte packet holds 16 copies until the real command replaces the last
        /// one.
        /// </summary>
        private void fillIdle(Byte[] x_buffer)
        {
            Byte[] l_idleBytes = BitConverter.GetBytes(m_command.idle());
            for (int l_fill = 0; l_fill < x_buffer.Length; l_fill++)
                x_buffer[l_fill] = l_idleBytes[l_fill % sizeof(UInt32)];
        }

        /// <summary>
        /// Defaults to offset 60, so the command word lands in bytes 60 to 63 of a 64-byte packet.
        /// </summary>
        private void putWordToUsbBuf(Byte[] x_buffer, UInt32 x_word, Byte x_byteIndex = m_bufferLastWordIndex)
        {
            putWord(x_word, x_buffer, x_byteIndex);
        }

        /// <summary>
        /// Writes the word's 4 bytes starting at x_byteIndex; the buffer must hold index + 4 bytes,
        /// or the array access throws.
        /// </summary>
        protected static void putWord(UInt32 x_word, Byte[] x_buffer, int x_byteIndex = 0)
        {
            Byte[] l_wordBytes = BitConverter.GetBytes(x_word);
            for (int l_put = 0; l_put < sizeof(UInt32); l_put++)
                x_buffer[l_put + x_byteIndex] = l_wordBytes[l_put];
        }

        private UInt32 getWordFromUsbBuf(Byte[] x_buffer, Byte x_byteIndex = 0)
        {
            return BitConverter.ToUInt32(x_buffer, x_byteIndex);
        }

        /// <summary>
        /// The serial path sends the bare 4-byte word. The USB path sends a full 64-byte
        /// idle-filled packet with the word in its last slot and throws unless all 64 bytes went
        /// out. Both paths throw ProtocolException when the needed endpoint is absent.
        /// </summary>
        private void usbCommand(UInt32 x_word, string x_str)
        {
           
            if (m_usb.OnSerial)
            {
                if (m_usb.SerialComEPOut == null)
                    throw new ProtocolException("No USB endpoint detected: check if the board is connected");

                Byte[] l_data = new Byte[4];
                putWord(x_word, l_data);

                if (!m_usb.m_serial.Write(l_data, 0, 4))
                    throw new ProtocolException(string.Format("Endpoint error during '{0}' protocol command on transfer data from host to usb : transfer error (0 chars transmitted), USB status={1}, {2}, {3:X}",
                        x_str, m_usb.SerialComEPIn.LastError, m_usb.SerialComEPIn.NtStatus, m_usb.SerialComEPIn.UsbdStatus));

            }
            else
            {
                if (m_usb.ReadoutEPOut == null)
                    throw new ProtocolException("No USB endpoint detected: check if the board is connected");


                Byte[] l_cmd = new Byte[m_bufferSize];
                fillIdle(l_cmd);
                putWordToUsbBuf(l_cmd, x_word);

                int l_cmdLen = l_cmd.Length;
                bool l_validTransfer = m_usb.ReadoutEPOut.XferData(l_cmd, ref l_cmdLen);

                if (!l_validTransfer)
                    throw new ProtocolException(
                        string.Format("Endpoint error during '{0}' protocol command on transfer data from host to usb : transfer error (0 chars transmitted), USB status={1}, {2}, {3:X}",
                        x_str, m_usb.ReadoutEPIn.LastError, m_usb.ReadoutEPIn.NtStatus, m_usb.ReadoutEPIn.UsbdStatus));
                if (l_cmdLen != l_cmd.Length)
                    throw new ProtocolException(string.Format("Endpoint error during '{0}' protocol command on transfer data from host to usb : {1} bytes sent ({2} expected)",
                        x_str, l_cmdLen, l_cmd.Length));
            }
        }

        /// <summary>
        /// Reads one 4-byte answer through readUsbBuffer and decodes it with BitConverter. Only the
        /// readout endpoint gets the 1500 ms timeout; the serial endpoint keeps its own setting.
        /// </summary>
        private UInt32 usbAnswer(string x_str)
        {

            UFE_ICyUsbEndPoint l_epIn = m_usb.OnSerial ? m_usb.SerialComEPIn : m_usb.ReadoutEPIn;
            if (l_epIn == null)
                throw new ProtocolException("No USB endpoint detected: check if the board is connected");

            if (!m_usb.OnSerial)
                l_epIn.TimeOut = 1500; //to avoid dead lock if no board in timeout waited for a selected word on readout Ep

            int l_cmdLen = 4;
            byte[] l_rcv = readUsbBuffer(ref l_cmdLen, x_str);
            return getWordFromUsbBuf(l_rcv);
        }

        /// <summary>
        /// Reads exactly x_len bytes, either in one USB transfer or in one serial Read. On return
        /// x_len holds the count actually received. Any shortfall throws.
        /// </summary>
        private Byte[] readUsbBuffer(ref int x_len, string x_str)
        {
            // The requested length is kept here because x_len is overwritten with the count
            // actually received.
            int l_length = x_len;
            Byte[] l_rcv = new Byte[x_len];
            bool l_validTransfer = false;

            // Shows the wait cursor only during the blocking read; it is restored before either
            // error path below throws.
            Cursor.Current = Cursors.WaitCursor;

            if (!m_usb.OnSerial)
                l_validTransfer = m_usb.ReadoutEPIn.XferData(l_rcv, ref x_len);
            else
            {
                x_len = m_usb.m_serial.Read(l_rcv, 0, l_length);
                // A serial Read that returns zero or less counts as a failed transfer; a positive
                // but short count is caught by the length check below.
                l_validTransfer = x_len > 0;
            }

            Cursor.Current = Cursors.Default;

            if (!l_validTransfer)
            { //error mode
                // Only the first failure after a successful read reconnects the USB device or, on
                // serial, calls resetEPxInDMA. AllowReconnect then stays false until a full read
                // succeeds.
                if (AllowReconnect)
                {
                    AllowReconnect = false;
                    if (!m_usb.OnSerial)
                        m_usb.Device.ReConnect(); //reconnect usb
                    else
                        m_usb.resetEPxInDMA(2); //serial port has no reconnect feature, so reset the in pipe directly
                }

                UFE_ICyUsbEndPoint l_epIn = m_usb.OnSerial ? m_usb.SerialComEPIn : m_usb.ReadoutEPIn;

                throw new ProtocolException(string.Format("Endpoint error during '{0}' protocol answer on data transfer from usb to host : timeout or wrong board ID, {1} bytes received ({2} expected), USB status = {3}, {4}, {5:X}",
                    x_str, x_len, l_length, l_epIn.LastError, l_epIn.NtStatus, l_epIn.UsbdStatus));
            }

            // A short but otherwise valid transfer throws without touching AllowReconnect.
            if (x_len != l_length)
            {
                throw new ProtocolException(string.Format("Endpoint error during '{0}' protocol answer on data transfer from usb to host : {1} bytes received ({2} expected)",
                    x_str, x_len, l_length));
            }

            AllowReconnect = true;

            return l_rcv;
        }

        /// <summary>
        /// Loops for the life of the process. Each round waits for a posted command, sends it,
        /// pauses 2 ms, reads and checks the answer, then calls the end handler with the command.
        /// Any exception, including one thrown by the end handler, goes by message to the exception
        /// handler, and the loop waits for the next command.
        /// </summary>
        private void serialThreadBody()
        {
            while (true)
            {
                try
                {
                    m_serialThreadEvent.WaitOne();
                    // The command is copied and its slot freed at once: a start or stop given
                    // while this one is handled is kept for the next round, not mixed into it.
                    ThreadCommandParam l_param = m_threadCmdParam;
                    m_serialThreadCmdFree.Release();
                    switch(l_param.m_cmd)
                    {
                        case ThreadCmdId.Start:
                            usbCommand(m_command.startReadout(l_param.m_arg), "Start readout");
                            System.Threading.Thread.Sleep(2);
                            m_answer.startReadout(usbAnswer("Start readout"), l_param.m_arg);
                            break;
                        case ThreadCmdId.Stop:
                            usbCommand(m_command.stopReadout(), "Stop readout");
                            System.Threading.Thread.Sleep(2);
                            m_answer.stopReadout(usbAnswer("Stop readout"), l_param.m_arg);
                            break;
                    }
                    // Reached only when the send and the answer check both succeeded.
                    m_serialThreadEndHdl(l_param);
                }
                catch (Exception e)
                {
                    m_serialThreadExceptionHdl(e.Message);
                }
            }
        }

        /// <summary>
        /// On serial this posts Stop with argument 1 and returns, and the worker then sends it and
        /// checks the answer. On USB it sends the command without reading an answer, which
        /// checkStopReadout handles.
        /// </summary>
        public void stopReadout()
        {
            if (m_usb.OnSerial)
            {
                // Waits until the worker has taken the previous command, so none is overwritten.
                m_serialThreadCmdFree.Wait();
                m_threadCmdParam.m_cmd = ThreadCmdId.Stop;
                m_threadCmdParam.m_arg = 1;
                m_serialThreadEvent.Set();
            }
            else
                usbCommand(m_command.stopReadout(), "Stop readout");
        }

        /// <summary>
        /// Checks a stop answer word on the USB path only; on serial the worker thread has already
        /// checked it, so the call does nothing.
        /// </summary>
        public void checkStopReadout(UInt32 x_word, UInt16 x_arg)
        {

            if (!m_usb.OnSerial)
                m_answer.stopReadout(x_word, x_arg);
        }

        /// <summary>
        /// On serial this posts Start and may block until the mailbox is free. On USB it sends the
        /// command and reads no answer here.
        /// </summary>
        public virtual void startReadout(UInt16 x_arg)
        {
            if (m_usb.OnSerial)
            {
                m_serialThreadCmdFree.Wait();
                m_threadCmdParam.m_cmd = ThreadCmdId.Start;
                m_threadCmdParam.m_arg = x_arg;
                m_serialThreadEvent.Set();
            }
            else
                usbCommand(m_command.startReadout(x_arg), "Start readout");
        }

        /// <summary>
        /// Sends the request, waits 1 ms, reads one word and lets m_answer check it before the word
        /// is decoded below.
        /// </summary>
        public virtual UFE_VersionNumber firmwareVersion(UFE_Command.FirmwareVersionId x_id)
        {

            usbCommand(m_command.firmwareVersion((UInt16)x_id), "firmware version");
            System.Threading.Thread.Sleep(1);
            UInt32 l_rcv = usbAnswer("firmware version");
            UInt32 subversion = 0;
            m_answer.firmwareVersion(l_rcv);

            // For TOP_DESIGN_FW the low 4 bits are the subversion and the next 12 bits the
            // version, so 0x00012345 gives subversion 5 and version 0x234. Other IDs return the
            // word's low 16 bits with subversion 0.
            if (x_id == UFE_Command.FirmwareVersionId.TOP_DESIGN_FW)
            {
                subversion = l_rcv & 0xF;
                l_rcv = (l_rcv >> 4) & 0xFFF;
            }
            return new UFE_VersionNumber((UInt16)l_rcv, (UInt16)subversion);
        }

        public virtual void setDirectParam(UInt16 x_arg)
        {

            usbCommand(m_command.setDirectParam(x_arg), "set Direct Param");
            System.Threading.Thread.Sleep(1);
            m_answer.setDirectParam(usbAnswer("set Direct Param"), x_arg);
        }

        /// <summary>
        /// The status value comes back through the out argument of m_answer.readStatus.
        /// </summary>
        public virtual UInt16 readStatus()
        {
            usbCommand(m_command.readStatus(), "read status");
            System.Threading.Thread.Sleep(1);
            UInt16 arg;
            m_answer.readStatus(usbAnswer("read status"), out arg);
            return arg;
        }

        public virtual void userGet(UInt16 x_addr, out UInt16 x_arg)
        {
            usbCommand(m_command.userGet(x_addr), "User Get");
            System.Threading.Thread.Sleep(1);
            m_answer.userGet(usbAnswer("User Get"), out x_arg);
        }

        /// <summary>
        /// Indices 0 to 7 are accepted; the same index goes to both the command and the answer
        /// check.
        /// </summary>
        public virtual void userSet(UserSetList.UserSetCommand x_userSetCmd, UInt16 x_arg)
        {
            if (x_userSetCmd.Index > 7)
                throw new ProtocolException(string.Format("Selection for 'user Set' must be within range (0-7)"));
            usbCommand(m_command.userSet(x_userSetCmd.Index, x_arg), "User Set");
            System.Threading.Thread.Sleep(1);
            m_answer.userSet(x_userSetCmd.Index, usbAnswer("User Set"), x_arg);
        }

        /// <summary>
        /// Same exchange as userSet, but it takes the selector directly instead of a
        /// UserSetCommand.
        /// </summary>
        public virtual void userSetDbg(Byte x_select, UInt16 x_arg)
        {
            if (x_select > 7)
                throw new ProtocolException(string.Format("Selection for 'user Set' must be within range (0-7)"));
            usbCommand(m_command.userSet(x_select, x_arg), "User Set");
            System.Threading.Thread.Sleep(1);
            m_answer.userSet(x_select, usbAnswer("User Set"), x_arg);
        }

        /// <summary>
        /// Computes the CRC, builds a frame of ArgLen + 2 words with m_command.sendConfig and sends
        /// it in chunks of at most 64 bytes. It then reads one answer that m_answer.setConfig
        /// receives together with that CRC.
        /// </summary>
        public virtual void sendConfig(DeviceIndexList.DeviceIndex x_device, Int32[] x_configBuffer)
        {
            UFE_ICyUsbEndPoint l_epIn = m_usb.OnSerial ? m_usb.SerialComEPIn : m_usb.ReadoutEPIn;
            if (l_epIn == null)
                throw new ProtocolException("No USB endpoint detected: check if the board is connected");

            if (x_device.Index > 7)
                throw new ProtocolException(string.Format("Device for 'send config' must be within range (0-7)"));

            // Creation of buffer message for sending in 64 bytes sequence
            byte[] l_dataConfigBytes = new Byte[x_device.ArgLen * 2];
            // BlockCopy copies raw bytes: the CRC covers the first ArgLen * 2 bytes of the Int32
            // array's memory, and the copy throws if the array is shorter.
            System.Buffer.BlockCopy(x_configBuffer, 0 * sizeof(Byte), l_dataConfigBytes, 0 * sizeof(Byte), x_device.ArgLen * 2);
            UInt16 l_crc = (UInt16)m_crc.crc(l_dataConfigBytes);

            Byte[] l_cmd = m_command.sendConfig(x_device.Index, x_configBuffer, x_device.ArgLen, l_crc);

            Byte[] l_sendBuffer = new Byte[m_bufferSize];
            int l_transfered = 0;
            bool l_validTransfer = false;
            // Chunking example: ArgLen 20 gives an 88-byte frame, sent as 64 bytes and then 24.
            // l_sendBuffer is reused, and only its first n bytes go out each time.
            for (int l_pos = 0; l_pos < (x_device.ArgLen + 2) * 4; l_pos += m_bufferSize)
            {
                int n = ((x_device.ArgLen + 2) * 4 - l_pos < m_bufferSize) ? (x_device.ArgLen + 2) * 4 - l_pos : m_bufferSize;
                System.Buffer.BlockCopy(l_cmd, l_pos, l_sendBuffer, 0 * sizeof(Byte), n);
                if (m_usb.OnSerial)
                {
                    l_validTransfer = m_usb.m_serial.Write(l_sendBuffer, 0, n);
                }
                else
                {
                    // XferData updates n to the bytes actually sent, which feeds the total checked
                    // below; the serial Write leaves n at the requested count.
                    l_validTransfer = m_usb.ReadoutEPOut.XferData(l_sendBuffer, ref n);
                }
                if (!l_validTransfer)
                {
                    break;
                }
                l_transfered += n;
            }
            if (!l_validTransfer)
                throw new ProtocolException("Endpoint error during 'send config' request on transfer data from host to usb : timeout");

            // Catches short USB transfers that XferData still reported as successful.
            if (l_transfered != (x_device.ArgLen + 2) * 4)
                throw new ProtocolException(string.Format("Endpoint error during 'send config' request on transfer data from host to usb : {0} bytes sent ({1} expected)",
                    l_transfered,
                    (x_device.ArgLen + 2) * 4));
            System.Threading.Thread.Sleep(1);
            m_answer.setConfig(usbAnswer("send config"), l_crc);
        }

        public virtual int[] getConfig(DeviceIndexList.DeviceIndex x_device)
        {
            if (x_device.Index > 7)
                throw new ProtocolException(string.Format("Device for 'send config' must be within range (0-7)"));

            // Pauses before and after the request; the whole (ArgLen + 2) * 4-byte reply is read
            // in one transfer and must arrive in full, so the count passed on equals the requested
            // length.
            System.Threading.Thread.Sleep(3);
            usbCommand(m_command.getConfig(x_device.Index), "get config");
            System.Threading.Thread.Sleep(2);
            int l_cmdLen = (x_device.ArgLen + 2) * 4;
            Byte[] l_rcv = readUsbBuffer(ref l_cmdLen, "get config");
            return m_answer.getConfig(l_rcv, (UInt16)l_cmdLen, x_device.ArgLen, x_device.Index);
        }

        public virtual void validConfig(DeviceIndexList.DeviceIndex x_device)
        {
            if (x_device.Index > 7)
                throw new ProtocolException(string.Format("Device for 'send config' must be within range (0-7)"));
            // m_answer.setConfig receives the low 16 bits of the command word sent as its
            // reference value; applyConfig below does the same.
            UInt32 l_cmd = m_command.validConfig(x_device.Index);
            usbCommand(l_cmd, "valid config");
            System.Threading.Thread.Sleep(1);
            m_answer.setConfig(usbAnswer("valid config"), (UInt16)(l_cmd & 0xFFFF));
        }

        public virtual void applyConfig(byte x_devicesFlags)
        {
            UInt32 l_cmd = m_command.applyConfig(x_devicesFlags);
            usbCommand(l_cmd, "apply config");
            System.Threading.Thread.Sleep(1);
            m_answer.applyConfig(usbAnswer("apply config"), (UInt16)(l_cmd & 0xFFFF));
        }

        /// <summary>
        /// Splits the bit array into 16-bit words and sends each one as a separate userSet with its
        /// own answer check. The first failure throws, and words already sent are not undone.
        /// </summary>
        public virtual void userSetConfig(UFE_UserSetConfigParams x_param, System.Collections.BitArray x_configBuffer)
        {
            UInt16[] l_cmds = m_command.userSetConfig(x_configBuffer, x_param.NbAddrBits, x_param.NbDataWord);
            foreach (UInt16 l_cmd in l_cmds)
            {
                userSet(x_param.UserSetCmd, l_cmd);
            }
        }
    }
}
