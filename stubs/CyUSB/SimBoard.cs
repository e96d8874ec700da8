// Stand-in for the Cypress CyUSB library and the USB board behind it: the simulated board. It is a
// plain stand-in, not a model of the chips; every answer is computed from the words it receives.
// Settings (environment variables, read when a USBDeviceList is constructed):
//   CYUSB_STUB_MODE         app (default) | bootloader | none
//   CYUSB_STUB_DAQFILE      .daq file streamed on endpoint 0x81 during readout; unset = empty stream
//   CYUSB_STUB_TOP_VERSION  top-design firmware version answered, major.minor, default 3.0
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CyUSB
{
    /// <summary>
    /// One simulated board. Control requests: 0x20-0x24 in application mode, 0xA0 (RAM) in
    /// bootloader mode, 0xB0/0xBA/0xBB (id, I2C EEPROM) in programmer mode. Endpoint 0x01 takes
    /// command words and SET_CONFIG frames, answers go to 0x81 as whole transfers; endpoint 0x02 is
    /// looped back to 0x82. A read with nothing pending waits for the endpoint's TimeOut.
    /// </summary>
    internal class SimBoard
    {
        private enum Mode { None, App, Bootloader, Programmer }

        private const byte c_usbAddress = 1;   // bus 0, the one UFE_USB selects first
        private const uint c_board = 0;
        private const byte c_usbChipMajor = 0, c_usbChipMinor = 2;

        // Error flags of the error word (command 30).
        private const ushort c_errWordId = 0x0001, c_errCmdId = 0x0002, c_errSubCmdId = 0x0004,
            c_errFrameIndex = 0x0008, c_errValid = 0x2000, c_errCrcDev = 0x4000;

        // Windows status values left on an endpoint by a failed transfer.
        private const uint c_timeout = 121, c_ntTimeout = 0xC00000B5, c_usbdCanceled = 0xC0010000;
        private const uint c_genFailure = 31, c_ntUnsuccessful = 0xC0000001, c_usbdStall = 0xC0000004;
        private const uint c_notConnected = 1167, c_ntNotConnected = 0xC000009D, c_usbdGone = 0xC0007000;

        /// <summary> Pending IN data: a transfer never reads past a segment marked as its end. </summary>
        private class Segment
        {
            public byte[] m_data;
            public int m_pos;
            public bool m_end;
        }

        private readonly object m_lock = new object();
        private readonly USBDeviceList m_list;
        private readonly string m_daqFile;
        private readonly ushort m_topVersion;
        private Mode m_mode;

        private readonly Queue<Segment> m_readoutIn = new Queue<Segment>();
        private readonly Queue<Segment> m_serialIn = new Queue<Segment>();

        // Endpoint 0x01 parser: partial word, then the open SET_CONFIG frame (null when none).
        private uint m_word;
        private int m_wordBytes;
        private List<ushort> m_frameArgs;
        private int m_frameDevice, m_frameArgCount;
        private ushort m_frameError;

        private ushort m_directParam;
        private readonly ushort[][] m_configs = new ushort[8][];
        private int m_validated;

        private readonly Dictionary<uint, byte[]> m_ram = new Dictionary<uint, byte[]>();
        private readonly byte[] m_eeprom = new byte[512 * 1024];

        private volatile CyFX3Device m_device;
        internal CyFX3Device Device { get { return m_device; } }

        internal SimBoard(USBDeviceList x_list, bool x_listed)
        {
            m_list = x_list;
            string l_mode = (Environment.GetEnvironmentVariable("CYUSB_STUB_MODE") ?? "app").Trim().ToLowerInvariant();
            switch (l_mode)
            {
                case "": case "app": m_mode = Mode.App; break;
                case "bootloader": m_mode = Mode.Bootloader; break;
                case "none": m_mode = Mode.None; break;
                default: throw new ArgumentException("CYUSB_STUB_MODE must be app, bootloader or none, not '" + l_mode + "'");
            }
            if (!x_listed) m_mode = Mode.None;

            m_daqFile = Environment.GetEnvironmentVariable("CYUSB_STUB_DAQFILE");
            if (!string.IsNullOrEmpty(m_daqFile) && !File.Exists(m_daqFile))
                throw new FileNotFoundException("CYUSB_STUB_DAQFILE names a file that does not exist", m_daqFile);

            string l_version = Environment.GetEnvironmentVariable("CYUSB_STUB_TOP_VERSION");
            m_topVersion = 0x30;
            if (!string.IsNullOrEmpty(l_version))
            {
                string[] l_parts = l_version.Trim().Split('.');
                ushort l_major, l_minor = 0;
                if (l_parts.Length > 2 || !ushort.TryParse(l_parts[0], out l_major) || l_major > 0xFFF
                    || (l_parts.Length == 2 && (!ushort.TryParse(l_parts[1], out l_minor) || l_minor > 0xF)))
                    throw new ArgumentException("CYUSB_STUB_TOP_VERSION must be major.minor (major 0-4095, minor 0-15), not '" + l_version + "'");
                m_topVersion = (ushort)((l_major << 4) | l_minor);
            }
            m_device = createDevice();
        }

        private CyFX3Device createDevice()
        {
            switch (m_mode)
            {
                case Mode.App: return new CyFX3Device(this, 0x206B, 0x0C00, "AFE board (stand-in)", c_usbAddress, true);
                case Mode.Bootloader: return new CyFX3Device(this, 0x04B4, 0x00F3, "AFE board USB chip bootloader (stand-in)", c_usbAddress, false);
                case Mode.Programmer: return new CyFX3Device(this, 0x04B4, 0x4720, "AFE board USB chip programmer (stand-in)", c_usbAddress, false);
                default: return null;
            }
        }

        internal bool isBootLoaderRunning(CyFX3Device x_device)
        {
            return x_device == Device && m_mode == Mode.Bootloader;
        }

        /// <summary> Drops pending IN data and any half-received word or frame. </summary>
        internal void reconnect()
        {
            lock (m_lock)
            {
                m_readoutIn.Clear();
                m_serialIn.Clear();
                m_wordBytes = 0;
                m_frameArgs = null;
            }
        }

        #region Transfers

        private bool fail(CyUSBEndPoint x_ep, ref int x_len, uint x_lastError, uint x_ntStatus, uint x_usbdStatus)
        {
            x_ep.setStatus(x_lastError, x_ntStatus, x_usbdStatus);
            x_len = 0;
            return false;
        }

        private bool gone(CyUSBEndPoint x_ep) { return x_ep.Device != Device; }

        internal bool bulkXfer(CyUSBEndPoint x_ep, byte[] x_buf, ref int x_len)
        {
            int l_len = Math.Max(0, Math.Min(x_len, x_buf == null ? 0 : x_buf.Length));
            if ((x_ep.Address & 0x80) != 0)
                return readIn(x_ep, x_ep.Address == 0x81 ? m_readoutIn : m_serialIn, x_buf, l_len, ref x_len);

            lock (m_lock)
            {
                if (gone(x_ep)) return fail(x_ep, ref x_len, c_notConnected, c_ntNotConnected, c_usbdGone);
                if (x_ep.Address == 0x01)
                {
                    for (int l_i = 0; l_i < l_len; l_i++)
                    {
                        m_word |= (uint)x_buf[l_i] << (8 * m_wordBytes);
                        if (++m_wordBytes == 4)
                        {
                            uint l_word = m_word;
                            m_word = 0;
                            m_wordBytes = 0;
                            onWord(l_word);
                        }
                    }
                }
                else if (l_len > 0)
                {
                    // Serial link: looped back to 0x82.
                    byte[] l_copy = new byte[l_len];
                    Buffer.BlockCopy(x_buf, 0, l_copy, 0, l_len);
                    m_serialIn.Enqueue(new Segment { m_data = l_copy });
                    Monitor.PulseAll(m_lock);
                }
                x_ep.setStatus(0, 0, 0);
                x_len = l_len;
                return true;
            }
        }

        /// <summary>
        /// Gives up to x_want bytes, stopping after a segment that ends a transfer; waits up to the
        /// endpoint's TimeOut when nothing is pending.
        /// </summary>
        private bool readIn(CyUSBEndPoint x_ep, Queue<Segment> x_queue, byte[] x_buf, int x_want, ref int x_len)
        {
            lock (m_lock)
            {
                int l_timeout = x_ep.TimeOut > int.MaxValue ? Timeout.Infinite : (int)x_ep.TimeOut;
                Stopwatch l_watch = Stopwatch.StartNew();
                while (x_queue.Count == 0 && !gone(x_ep))
                {
                    int l_elapsed = (int)l_watch.ElapsedMilliseconds;
                    if (l_timeout != Timeout.Infinite && l_elapsed >= l_timeout) break;
                    Monitor.Wait(m_lock, l_timeout == Timeout.Infinite ? Timeout.Infinite : l_timeout - l_elapsed);
                }
                if (gone(x_ep)) return fail(x_ep, ref x_len, c_notConnected, c_ntNotConnected, c_usbdGone);
                if (x_queue.Count == 0) return fail(x_ep, ref x_len, c_timeout, c_ntTimeout, c_usbdCanceled);

                int l_got = 0;
                while (l_got < x_want && x_queue.Count > 0)
                {
                    Segment l_seg = x_queue.Peek();
                    int l_n = Math.Min(x_want - l_got, l_seg.m_data.Length - l_seg.m_pos);
                    Buffer.BlockCopy(l_seg.m_data, l_seg.m_pos, x_buf, l_got, l_n);
                    l_seg.m_pos += l_n;
                    l_got += l_n;
                    if (l_seg.m_pos == l_seg.m_data.Length)
                    {
                        x_queue.Dequeue();
                        if (l_seg.m_end) break;
                    }
                }
                x_ep.setStatus(0, 0, 0);
                x_len = l_got;
                return true;
            }
        }

        internal bool controlXfer(CyControlEndPoint x_ep, byte[] x_buf, ref int x_len)
        {
            lock (m_lock)
            {
                if (gone(x_ep)) return fail(x_ep, ref x_len, c_notConnected, c_ntNotConnected, c_usbdGone);
                bool l_in = x_ep.bIn;
                int l_len = Math.Max(0, Math.Min(x_len, x_buf == null ? 0 : x_buf.Length));
                ushort l_value = x_ep.Value;
                byte[] l_reply = null;  // data of an accepted IN request
                bool l_done = false;    // an OUT request was accepted

                if (m_mode == Mode.App && l_in)
                {
                    switch (x_ep.ReqCode)
                    {
                        case 0x20: l_reply = new byte[] { c_usbChipMinor, c_usbChipMajor }; break;
                        // (packet multiple, buffer count): readout IN, readout OUT, serial IN, serial OUT.
                        case 0x21: l_reply = new byte[] { 16, 4, 16, 2, 1, 4, 1, 4 }; break;
                        case 0x22: l_reply = new byte[] { (byte)l_value }; break;   // LED: 0 on, 1 off
                        // Serial IN data are handed out as they come, so there is nothing to wrap up.
                        case 0x23: l_reply = new byte[] { 0 }; break;
                        case 0x24:
                            if (l_value == 1 || l_value == 2)
                            {
                                (l_value == 1 ? m_readoutIn : m_serialIn).Clear();
                                l_reply = new byte[] { (byte)l_value };
                            }
                            break;
                    }
                }
                else if (m_mode == Mode.Bootloader && x_ep.ReqCode == 0xA0)
                {
                    uint l_addr = ((uint)x_ep.Index << 16) | l_value;
                    if (l_in) l_reply = readRam(l_addr, l_len);
                    else if (l_len > 0) { writeRam(l_addr, x_buf, l_len); l_done = true; }
                    else l_done = startProgram();
                }
                else if (m_mode == Mode.Programmer)
                {
                    // EEPROM address: Value bits 0-1 = address bits 17-18, Value bit 2 = bit 16.
                    int l_addr = ((((l_value & 0x3) << 1) | ((l_value >> 2) & 0x1)) << 16) | x_ep.Index;
                    bool l_inRange = l_addr + l_len <= m_eeprom.Length;
                    if (x_ep.ReqCode == 0xB0 && l_in)
                        l_reply = new byte[] { (byte)'F', (byte)'X', (byte)'3', (byte)'P', (byte)'R', (byte)'O', (byte)'G', 0 };
                    else if (x_ep.ReqCode == 0xBA && !l_in && l_inRange)
                    {
                        Buffer.BlockCopy(x_buf, 0, m_eeprom, l_addr, l_len);
                        l_done = true;
                    }
                    else if (x_ep.ReqCode == 0xBB && l_in && l_inRange)
                    {
                        l_reply = new byte[l_len];
                        Buffer.BlockCopy(m_eeprom, l_addr, l_reply, 0, l_len);
                    }
                }

                if (l_reply != null)
                {
                    l_len = Math.Min(l_len, l_reply.Length);
                    if (l_len > 0) Buffer.BlockCopy(l_reply, 0, x_buf, 0, l_len);
                }
                else if (!l_done)
                    return fail(x_ep, ref x_len, c_genFailure, c_ntUnsuccessful, c_usbdStall);
                x_ep.setStatus(0, 0, 0);
                x_len = l_len;
                return true;
            }
        }

        #endregion

        #region Bootloader and programmer

        private void writeRam(uint x_addr, byte[] x_buf, int x_len)
        {
            for (int l_i = 0; l_i < x_len; l_i++, x_addr++)
            {
                byte[] l_page;
                if (!m_ram.TryGetValue(x_addr >> 12, out l_page))
                    m_ram[x_addr >> 12] = l_page = new byte[4096];
                l_page[x_addr & 0xFFF] = x_buf[l_i];
            }
        }

        private byte[] readRam(uint x_addr, int x_len)
        {
            byte[] l_data = new byte[x_len];
            for (int l_i = 0; l_i < x_len; l_i++, x_addr++)
            {
                byte[] l_page;
                if (m_ram.TryGetValue(x_addr >> 12, out l_page))
                    l_data[l_i] = l_page[x_addr & 0xFFF];
            }
            return l_data;
        }

        /// <summary>
        /// Runs the loaded program (refused when nothing was loaded): the board goes away, then
        /// comes back at the same address as the EEPROM programmer.
        /// </summary>
        private bool startProgram()
        {
            // A zero-length 0xA0 write starts the program whatever address it names, and is
            // refused when no RAM was written. The FX3 bootloader instead jumps to the address
            // given in Value and Index. Whatever was loaded, this stub always comes back as the
            // EEPROM programmer.
            if (m_ram.Count == 0) return false;
            ThreadPool.QueueUserWorkItem(l_state =>
            {
                Thread.Sleep(50);
                lock (m_lock)
                {
                    m_device = null;
                    m_mode = Mode.None;
                    m_ram.Clear();
                    Monitor.PulseAll(m_lock);
                }
                m_list.raise(false);
                Thread.Sleep(200);
                lock (m_lock)
                {
                    m_mode = Mode.Programmer;
                    m_device = createDevice();
                }
                m_list.raise(true);
            });
            return true;
        }

        #endregion

        #region Commands on endpoint 0x01

        private void send(params uint[] x_words)
        {
            byte[] l_data = new byte[x_words.Length * 4];
            Buffer.BlockCopy(x_words, 0, l_data, 0, l_data.Length);
            m_readoutIn.Enqueue(new Segment { m_data = l_data, m_end = true });
            Monitor.PulseAll(m_lock);
        }

        private static uint word(uint x_id, uint x_cmd, uint x_arg)
        {
            return (x_id << 28) | (c_board << 21) | (x_cmd << 16) | x_arg;
        }

        private void answer(uint x_cmd, ushort x_arg) { send(word(8, x_cmd, x_arg)); }

        private void answerError(ushort x_flags) { send(word(8, 30, x_flags)); }

        private void onWord(uint x_word)
        {
            uint l_id = x_word >> 28;
            uint l_board = (x_word >> 21) & 0x7F;
            uint l_cmd = (x_word >> 16) & 0x1F;
            ushort l_arg = (ushort)x_word;

            if (l_id == 8 && l_cmd == 31) return;   // IDLE filler, also inside a frame
            if (m_frameArgs != null)
            {
                if (l_id == 9)
                {
                    if (((x_word >> 16) & 0xFFF) != m_frameArgs.Count || m_frameArgs.Count >= m_frameArgCount)
                        m_frameError |= c_errFrameIndex;
                    m_frameArgs.Add(l_arg);
                    return;
                }
                if (l_id == 10)
                {
                    endFrame(l_board, l_cmd, l_arg);
                    return;
                }
                m_frameArgs = null;                 // a new header cuts the frame short
            }
            if (l_id == 9 || l_board != c_board) return;   // stray argument, or another board's word
            if (l_id != 8)
            {
                answerError(c_errWordId);
                return;
            }

            switch (l_cmd)
            {
                case 0: // DATA_READOUT: bit 0 clear = start, set = stop
                    if ((l_arg & 1) == 0) startStream();
                    else send(word(8, 0, 1));
                    break;
                case 1: // FIRMWARE_VERSION
                    if (l_arg == 0) answer(1, m_topVersion);
                    else if (l_arg == 1) answer(1, 1);
                    else if (l_arg <= 3) answer(1, 0);
                    else answerError(c_errSubCmdId);
                    break;
                case 2: // SET_DIRECT_PARAM
                    m_directParam = l_arg;
                    answer(2, l_arg);
                    break;
                case 3: // READ_STATUS
                    answer(3, status());
                    break;
                case 4: // SET_CONFIG: bit 15 set = validate, clear = frame header
                    if ((l_arg & 0x8000) != 0)
                    {
                        int l_device = (l_arg >> 12) & 0x7;
                        if (m_configs[l_device] == null) answerError(c_errValid);
                        else
                        {
                            m_validated |= 1 << l_device;
                            answer(4, l_arg);
                        }
                    }
                    else
                    {
                        m_frameDevice = (l_arg >> 12) & 0x7;
                        m_frameArgCount = l_arg & 0xFF;
                        m_frameArgs = new List<ushort>(m_frameArgCount);
                        m_frameError = 0;
                    }
                    break;
                case 5: // GET_CONFIG
                    getConfig(l_arg & 0x7);
                    break;
                case 6: // APPLY_CONFIG: flag set of devices
                    if ((l_arg & 0xFF & ~m_validated) != 0) answerError(c_errValid);
                    else answer(6, l_arg);
                    break;
                case 8: case 9: case 10: case 11: case 12: case 13: case 14: case 15: // USER_SET0..7
                    answer(l_cmd, l_arg);
                    break;
                default:
                    answerError(c_errCmdId);
                    break;
            }
        }

        private void endFrame(uint x_board, uint x_cmd, ushort x_crc)
        {
            List<ushort> l_args = m_frameArgs;
            m_frameArgs = null;
            if (x_board != c_board) return;
            ushort l_error = m_frameError;
            if (x_cmd != 4) l_error |= c_errCmdId;
            if (l_args.Count != m_frameArgCount) l_error |= c_errFrameIndex;
            if (l_error == 0 && crc(l_args) != x_crc) l_error |= c_errCrcDev;
            if (l_error != 0)
            {
                answerError(l_error);
                return;
            }
            m_configs[m_frameDevice] = l_args.ToArray();
            m_validated &= ~(1 << m_frameDevice);   // a new config needs a new validation
            answer(4, x_crc);
        }

        private void getConfig(int x_device)
        {
            ushort[] l_config = m_configs[x_device];
            if (l_config == null)
            {
                answerError(c_errCrcDev);
                return;
            }
            uint[] l_words = new uint[l_config.Length + 2];
            l_words[0] = word(8, 5, (uint)((x_device << 12) | (l_config.Length & 0xFF)));
            for (int l_i = 0; l_i < l_config.Length; l_i++)
                l_words[l_i + 1] = (9u << 28) | ((uint)l_i << 17) | l_config[l_i];
            l_words[l_config.Length + 1] = word(10, 5, crc(l_config));
            send(l_words);
        }

        private ushort status()
        {
            int l_status = ((m_directParam >> 7) & 0x1)     // GlobalTrigEn
                | (((m_directParam >> 8) & 0x1) << 1)       // AsicEventEn
                | ((m_validated & 0xF) << 7)                // devices 0..3 validated
                | (((m_directParam >> 9) & 0x1) << 11)      // HvOn
                | (((m_directParam >> 11) & 0x1) << 12);    // InternalGenEn
            return (ushort)l_status;
        }

        /// <summary> Queues the .daq file's bytes on 0x81, ahead of any later answer. </summary>
        private void startStream()
        {
            if (string.IsNullOrEmpty(m_daqFile)) return;
            byte[] l_data;
            try { l_data = File.ReadAllBytes(m_daqFile); }
            catch (IOException) { return; }
            if (l_data.Length == 0) return;
            m_readoutIn.Enqueue(new Segment { m_data = l_data });
            Monitor.PulseAll(m_lock);
        }

        /// <summary>
        /// CRC-16, polynomial 0x1A2EB, init 0xFFFF, over the arguments as little-endian bytes,
        /// each byte taken least significant bit first; no output reflection, no final xor.
        /// </summary>
        private static ushort crc(IEnumerable<ushort> x_args)
        {
            uint l_crc = 0xFFFF;
            foreach (ushort l_arg in x_args)
            {
                for (int l_bit = 0; l_bit < 16; l_bit++)
                {
                    uint l_top = ((l_crc >> 15) ^ ((uint)l_arg >> l_bit)) & 0x1;
                    l_crc = ((l_crc << 1) & 0xFFFF) ^ (l_top != 0 ? 0xA2EBu : 0u);
                }
            }
            return (ushort)l_crc;
        }

        #endregion
    }
}
