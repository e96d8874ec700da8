/*
 * Builds the 32-bit request words sent to the FPGA front-end. Each header combines a word ID, the
 * Board number and a command code, shifts them up together by m_wordBoardCmdShift, and then ORs
 * the argument into the low bits. Single-word commands return one UInt32. sendConfig returns a
 * byte buffer of header, argument words and trailer, and userSetConfig packs a bit array into
 * 16-bit words tagged with their index. UFE_Answer checks the replies against the same Board and
 * the echoed arguments.
 */
using Newtonsoft.Json.Linq;
using System;
using UFE_DramedorFrontEnd.USB;

namespace UFE_DramedorFrontEnd.Protocol
{
    public partial class UFE_Protocol
    {
        public class UFE_Command : Mask
        {
            /// <summary>
            /// Board number written into every header and trailer, but not into argument words; it
            /// has to match UFE_Answer.Board for the answers to pass.
            /// </summary>
            public Byte Board { get; set; }
            public UFE_Command()
            {
                Board = 0;
            }
            /// <summary>
            /// Request word types; UFE_Answer checks its header, argument and trailer answers
            /// against the same codes 8, 9 and 10.
            /// </summary>
            protected enum WordId
            {
                CMD_REQ_HEADER = 8,
                CMD_REQ_ARGUMENT = 9,
                CMD_REQ_TRAILER = 10
            }
            /// <summary>
            /// Same values as UFE_Answer.CmdId; USER_SET0 plus a selector gives codes 8 to 15.
            /// </summary>
            protected enum CmdId
            {
                DATA_READOUT = 0,
                FIRMWARE_VERSION = 1,
                SET_DIRECT_PARAM = 2,
                READ_STATUS = 3,
                SET_CONFIG = 4,
                GET_CONFIG = 5,
                APPLY_CONFIG = 6,
                USER_SET0 = 8,
                USER_SET7 = 8 + 7,
                USER_GET = 16 ,
                ERROR = 30,
                IDLE = 31
            }

            public enum FirmwareVersionId
            {
                TOP_DESIGN_FW = 0,
                LIBRARY_FW = 1,
                HW = 2,
                PID = 3
            };


            public UInt32 idle()
            {
                // No argument: the low bits stay zero.
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.IDLE) << m_wordBoardCmdShift;
                return l_word;
            }
            public UInt32 startReadout(UInt16 x_arg)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.DATA_READOUT) << m_wordBoardCmdShift;
                // Bit 0 is forced to 0 for start, so 0x0005 becomes 0x0004, while stopReadout sets
                // it to 1; the other bits of the argument pass through.
                x_arg = (UInt16)(~(UInt16)0x1 & x_arg); // convert easly to uint32
                l_word = l_word | x_arg;
                return l_word;
            }
            public UInt32 stopReadout()
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.DATA_READOUT) << m_wordBoardCmdShift;
                l_word = l_word | 1;
                return l_word;
            }
            public UInt32 firmwareVersion(UInt16 x_arg)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.FIRMWARE_VERSION) << m_wordBoardCmdShift;
                l_word = l_word | x_arg;
                return l_word;
            }
            public UInt32 setDirectParam(UInt16 x_arg)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.SET_DIRECT_PARAM) << m_wordBoardCmdShift;
                l_word = l_word | x_arg;
                return l_word;
            }

            public UInt32 userSet(Byte x_select, UInt16 x_arg)
            {
                // The selector is masked to three bits before it is added, so 9 gives USER_SET0 +
                // 1.
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | ((UInt32)CmdId.USER_SET0 + (x_select & 0x7u))) << m_wordBoardCmdShift;
                l_word = l_word | x_arg;
                return l_word;
            }
            public UInt32 userGet(UInt16 x_addr)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.USER_GET) << m_wordBoardCmdShift;
                l_word = l_word | x_addr;
                return l_word;
            }
            public UInt32 readStatus()
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.READ_STATUS) << m_wordBoardCmdShift;
                return l_word;
            }
            /// <summary>
            /// One 16-bit entry per device 0 to 7, indexed by x_device &amp; 0x7 in validConfig.
            /// </summary>
            readonly UInt16[] m_validConfigPwd = { 0x0FA5, 0x0ED8, 0x09CD, 0x076A,
                                                    0x1EC,  0x864,  0xf26, 0x45E};
            public UInt32 validConfig(Byte x_device)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.SET_CONFIG) << m_wordBoardCmdShift;
                // Sets bit 3 next to the device number in the sub-command field, a bit the
                // sendConfig header leaves clear; device 2 gives 0b1010.
                Int32 l_deviceAndPwd = ((x_device & 0x7) | 0b1000) << m_subCmdIdShift; //fix code to be valid config command
                // The per-device table value fills the low bits.
                l_deviceAndPwd |= m_validConfigPwd[x_device & 0x7];
                l_word |= (UInt32)l_deviceAndPwd;
                return l_word;
            }
            public UInt32 getConfig(Byte x_device)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.GET_CONFIG) << m_wordBoardCmdShift;
                // The device goes into the low bits here, not into the sub-command field.
                l_word |= (UInt32)(x_device & 0x7);
                return l_word;
            }
            public UInt32 applyConfig(byte x_devices)
            {
                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.APPLY_CONFIG) << m_wordBoardCmdShift;
                // x_devices is ORed in unmasked, so all eight of its bits reach the word.
                l_word |= x_devices;
                return l_word;
            }

            /// <summary>
            /// Returns (x_nbArgLength + 2) * 4 bytes: a header with the device in the sub-command
            /// field and the argument count in the low bits, one argument word per 16-bit value,
            /// then a trailer holding x_crc. Example: three arguments from two ints give 20 bytes,
            /// carrying low[0], high[0] and low[1].
            /// </summary>
            public Byte[] sendConfig(byte x_device, Int32[] x_configBuffer, Byte x_nbArgLength, UInt16 x_crc)
            {
                // Creation of buffer message
                Byte[] l_cmd = new Byte[(x_nbArgLength + 2) * sizeof(Int32)];
                // Two arguments per int, the last one alone when x_nbArgLength is odd.
                // x_configBuffer may be shorter than (x_nbArgLength + 1) / 2, but then the loop
                // below reads past its end and throws IndexOutOfRangeException.
                if (x_configBuffer.Length > (x_nbArgLength + 1) / 2)
                    throw new ProtocolException(string.Format("Data buffer filled from FEBconfig structure has a length '{0}' greater than FPGA firmware config. memory '{1}'",
                        x_configBuffer.Length,
                        (x_nbArgLength + 1) / 2));

                UInt32 l_word = (((UInt32)WordId.CMD_REQ_HEADER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.SET_CONFIG) << m_wordBoardCmdShift;
                l_word |= ((x_device & 0x7u) << m_subCmdIdShift) | x_nbArgLength;
                putWord(l_word, l_cmd, 0);
                for (byte nbCfgWrite = 0; nbCfgWrite < x_nbArgLength; nbCfgWrite++)
                {
                    // Argument words carry word ID 9 and their index as frame index, ORed in below
                    // the word ID before the shift, but no board or command code.
                    l_word = (((UInt32)WordId.CMD_REQ_ARGUMENT << m_wordIdShift) | nbCfgWrite) << m_wordBoardCmdShift;

                    // Odd indexes take the high half; casting to UInt32 before the >> 16 makes the
                    // shift fill with zeros even when the int is negative.
                    if ((nbCfgWrite & 0x1) == 0x0)
                        l_word |= (UInt32)(x_configBuffer[nbCfgWrite >> 1] & 0xFFFF);
                    else
                        l_word |= (UInt32)x_configBuffer[nbCfgWrite >> 1] >> 16;

                    putWord(l_word, l_cmd, (nbCfgWrite + 1) * sizeof(Int32));
                }
                l_word = (((UInt32)WordId.CMD_REQ_TRAILER << m_wordIdShift) | ((UInt32)Board << m_boardIdShift) | (UInt32)CmdId.SET_CONFIG) << m_wordBoardCmdShift;
                // x_crc comes from the caller; this method does not compute it.
                l_word |= (UInt32)x_crc;
                putWord(l_word, l_cmd, (x_nbArgLength + 1) * sizeof(Int32));
                return l_cmd;
            }

            /// <summary>
            /// Splits the bits of x_configBuffer into x_nbDataWord 16-bit words: the low 16 -
            /// x_nbAddrBits bits hold data, bit 0 first, and the high x_nbAddrBits bits hold the
            /// word's index. Example with 4 address bits: each word carries 12 data bits, and word
            /// 3 starts as 0x3000.
            /// </summary>
            public UInt16[] userSetConfig(System.Collections.BitArray x_configBuffer, Byte x_nbAddrBits, UInt16 x_nbDataWord)
            {
               
                // x_nbAddrBits is limited to 1 to 14, which leaves at least two data bits per
                // word.
                if(x_nbAddrBits == 0 || x_nbAddrBits + 1 >= 16)
                    throw new ProtocolException(string.Format("Number of address bits for User Set is too big '{0}'", x_nbAddrBits));

                if (x_nbDataWord == 0)
                    throw new ProtocolException(string.Format("Number of words for User Set can't be zero"));

                int l_dataWordSize = 16 - x_nbAddrBits;
                // With 4 address bits and 5 words, at most 60 bits fit.
                if (x_configBuffer.Length > l_dataWordSize * x_nbDataWord)
                    throw new ProtocolException(string.Format("Data buffer filled from FEBconfig structure has a size of '{0}' bits", x_configBuffer.Length) +
                        string.Format(" greater than User Set config. maximum overall buffer size '{0}'", l_dataWordSize * x_nbDataWord));

                ushort[] l_cfgNU = new ushort[x_nbDataWord];
                // Data size plus address bits is always 16, so this is 0xFFFF.
                int l_maxValue = (1 << (l_dataWordSize + x_nbAddrBits)) - 1;
                int l_globalCfgBitCounter = 0;
                for (ushort w = 0; w < x_nbDataWord; w++)
                {
                    int l_word = w << l_dataWordSize;
                    for (int a = 0; a < l_dataWordSize; a++)
                    {
                        // Once the bits run out, the remaining words still get their index, with
                        // zero data bits.
                        if (l_globalCfgBitCounter >= x_configBuffer.Length)
                            break;
                        l_word |= ((x_configBuffer[l_globalCfgBitCounter]) ? 1 : 0) << a;
                        l_globalCfgBitCounter++;
                    }
                    // Only the index can overflow: with 4 address bits, word 16 gives 0x10000,
                    // which is above 0xFFFF and throws.
                    if (l_word > l_maxValue)
                        throw new ProtocolException(string.Format("Invalid operation, User Set config word is too big"));

                    l_cfgNU[w] = (ushort)l_word;
                }


                return l_cfgNU;
            }
        }
    }
}
