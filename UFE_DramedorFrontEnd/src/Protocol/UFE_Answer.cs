/*
 * Checks the 32-bit answer words that the FPGA front-end returns against the command that was
 * sent, and throws ProtocolException on any mismatch or reported error. Every check method passes
 * the received word, a command code and the expected echo value to checkError. checkError tests
 * the header word ID and the board number in Board, then either decodes the error flags of an
 * ERROR answer or compares the echoed low 16 bits. getConfig also walks a whole multi-word answer
 * buffer, rebuilds the packed configuration values and checks the trailer CRC. Board has to hold
 * the addressed board before any check runs.
 */
using System;

namespace UFE_DramedorFrontEnd.Protocol
{
    public partial class UFE_Protocol
    {
        public class UFE_Answer : Mask
        {
            /// <summary>
            /// Board number expected in every answer; shifted left by 21 it is compared with the
            /// board field, so board 3 must appear there as 0x600000.
            /// </summary>
            public Byte Board { get; set; }

            public UFE_Answer()
            {
                Board = 0;
            }
            /// <summary>
            /// Word-type codes; the literal checks in this class use the same values in the top
            /// four bits: 0x8 &lt;&lt; 28 for a header, 0x9 &lt;&lt; 28 for an argument and 0xA
            /// &lt;&lt; 28 for a trailer.
            /// </summary>
            protected enum WordId
            {
                SPILL_HEADER = 0,
                EVENT_HEADER = 1,
                HIT_TIME = 2,
                HIT_AMPLITUDE = 3,
                EVENT_TRAILER1 = 4,
                EVENT_TRAILER2 = 5,
                SPILL_TRAILER1 = 6,
                SPILL_TRAILER2 = 7,
                CMD_ANS_HEADER = 8,
                CMD_ANS_ARGUMENT = 9,
                CMD_ANS_TRAILER = 10
            }
            /// <summary>
            /// Command codes as they sit in the field at bit 16; USER_SET0 to USER_SET7 span 8 to
            /// 15, one code per user set selector 0 to 7, and ERROR (30) marks an answer whose low
            /// bits carry error flags.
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
                USER_GET = 16,
                ERROR = 30,
                IDLE = 31
            }
            /// <summary>
            /// Flag bits in the low part of an ERROR answer; the first four are tested for every
            /// command, while 8192 (bit 13) and 16384 (bit 14) take a meaning that depends on the
            /// command being checked.
            /// </summary>
            private enum Error
            {
                WRONG_WORD_ID_BIT = 1,
                WRONG_CMD_ID_BIT = 2,
                WRONG_SUB_CMD_ID_BIT = 4,
                WRONG_FRAME_INDEX_BIT = 8,
                WRONG_VALID_WORD_BIT = 8192,
                WRONG_CRC_DEV_BIT = 16384
            }

            /// <summary>
            /// Checks run in a fixed order and the first failure throws: header word ID, then board
            /// number, then either the error branch or the echo branch, chosen by whether the
            /// command field holds ERROR. x_param is compared only for commands that echo their
            /// argument, and x_name only labels the exception text.
            /// </summary>
            protected void checkError(UInt32 x_word, CmdId x_id, UInt16 x_param, string x_name)
            {
                // 0x80000000 is word ID 8, the answer header code, in the top four bits; error
                // answers have to pass this check too.
                UInt32 resultGoodMask = 0x80000000; // wordId
                if ((x_word & m_wordIdMask) != resultGoodMask)
                    throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong header word ID received from FPGA : '0x{1:X}' received / '0x{2:X}' expected", x_name, (x_word & m_wordIdMask), resultGoodMask));

                // Board 1 gives 0x200000 here.
                resultGoodMask = (UInt32)Board << 21;
                if ((x_word & m_boardIdMask) != resultGoodMask)
                    throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong board ID received from FPGA : '0x{1:X}' received / '0x{2:X}' expected", x_name, (x_word & m_boardIdMask), resultGoodMask));

                // ERROR is 30, so an error answer carries 0x1E0000 in the command field.
                resultGoodMask = (UInt32)CmdId.ERROR << 16;
                if ((x_word & m_cmdIdMask) == resultGoodMask)
                {
                    // Host-side faults common to all commands are tested in this order, so when
                    // several flags are set only the first one found is reported.
                    if ((x_word & (UInt32)Error.WRONG_WORD_ID_BIT) == (UInt32)Error.WRONG_WORD_ID_BIT)
                        throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong word ID sent by host", x_name));
                    if ((x_word & (UInt32)Error.WRONG_CMD_ID_BIT) == (UInt32)Error.WRONG_CMD_ID_BIT)
                        throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong cmd ID sent by host", x_name));
                    if ((x_word & (UInt32)Error.WRONG_SUB_CMD_ID_BIT) == (UInt32)Error.WRONG_SUB_CMD_ID_BIT)
                        throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong sub-cmd ID sent by host", x_name));
                    if ((x_word & (UInt32)Error.WRONG_FRAME_INDEX_BIT) == (UInt32)Error.WRONG_FRAME_INDEX_BIT)
                    throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong frame index sent by host", x_name));

                    // Remaining flags are read per command: SET_CONFIG and GET_CONFIG give bit 14
                    // different meanings, and a command with no case here throws for every error
                    // answer.
                    switch (x_id)
                    {
                        case CmdId.SET_CONFIG:
                            if ((x_word & (UInt32)Error.WRONG_VALID_WORD_BIT) == (UInt32)Error.WRONG_VALID_WORD_BIT)
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong valid word sent by host", x_name));
                            if ((x_word & (UInt32)Error.WRONG_CRC_DEV_BIT) == (UInt32)Error.WRONG_CRC_DEV_BIT)
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong crc sent by host", x_name));
                            break;
                        case CmdId.APPLY_CONFIG:
                            if ((x_word & (UInt32)Error.WRONG_VALID_WORD_BIT) == (UInt32)Error.WRONG_VALID_WORD_BIT)
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Valid word not validated by host", x_name));
                            // 0xff0 covers bits 4 to 11, a state-machine error field that is
                            // reported as a whole.
                            if ((x_word & 0x000ff0) != 0) //SM_Error_BM
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Apply config error on state machine answer = 0x{1}", x_name, (x_word & 0x000ff0)));
                            break;
                        case CmdId.GET_CONFIG:
                            if ((x_word & (UInt32)Error.WRONG_CRC_DEV_BIT) == (UInt32)Error.WRONG_CRC_DEV_BIT)
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Wrong device requested by host", x_name));
                            break;
                        case CmdId.USER_SET0:
                        case CmdId.USER_SET0 + 1:
                        case CmdId.USER_SET0 + 2:
                        case CmdId.USER_SET0 + 3:
                        case CmdId.USER_SET0 + 4:
                        case CmdId.USER_SET0 + 5:
                        case CmdId.USER_SET0 + 6:
                        case CmdId.USER_SET7:
                            // Same bits 4 to 11 as for apply config, shared by all eight user set
                            // codes.
                            if ((x_word & 0x000ff0) != 0) //SM_Error_BM
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : User Set error on state machine answer = 0x{1}", x_name, (x_word & 0x000ff0)));
                            break;
                        case CmdId.USER_GET:
                            // User get looks only at bit 4 of that field.
                            if ((x_word & 0x000010) != 0) //SM_Error_BM
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : User Get error on state machine answer", x_name));
                            break;
                        default:
                            throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Unknown error on state machine answer", x_name));
                    }

                }
                else
                {
                    // Normal answer: commands that write a value must echo it unchanged in the low
                    // 16 bits, so setDirectParam sent with 0x0123 needs an answer ending in
                    // 0x0123; read commands carry their result there, so nothing is compared.
                    switch (x_id)
                        {
                            case (CmdId.DATA_READOUT):
                            case (CmdId.SET_DIRECT_PARAM):
                            case (CmdId.SET_CONFIG):
                            case (CmdId.APPLY_CONFIG):
                            case CmdId.USER_SET0:
                            case CmdId.USER_SET0+1:
                            case CmdId.USER_SET0+2:
                            case CmdId.USER_SET0+3:
                            case CmdId.USER_SET0+4:
                            case CmdId.USER_SET0+5:
                            case CmdId.USER_SET0+6:
                            case CmdId.USER_SET7:
                                UInt16 currentArg = (UInt16)(x_word & 0x0000FFFF);
                                if (currentArg != x_param)
                                    throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : User parameter answer '{1}' differs from expected answer '{2}'", x_name, currentArg, x_param));
                                break;
                            case (CmdId.FIRMWARE_VERSION): break;
                            case (CmdId.READ_STATUS): break;
                            case (CmdId.GET_CONFIG): break;
                            case CmdId.USER_GET: break;
                            default:
                                throw new ProtocolException(string.Format("Error from FPGA '{0}' answer : Unknown error on state machine answer", x_name));
                        }
                    }
            }
            /// <summary>
            /// Start and stop both check against DATA_READOUT and differ only in the label; the
            /// echo compared is the full low 16 bits, and UFE_Command builds start with bit 0 clear
            /// and stop with bit 0 set.
            /// </summary>
            public void stopReadout(UInt32 x_word, UInt16 x_param)
            {
                checkError(x_word, CmdId.DATA_READOUT, x_param, "stop readout");
            }

            public void startReadout(UInt32 x_word, UInt16 x_param)
            {
                checkError(x_word, CmdId.DATA_READOUT, x_param, "start readout");
            }

            /// <summary>
            /// FIRMWARE_VERSION echoes nothing, so the 0 parameter is never compared and the
            /// version in the low bits is not returned.
            /// </summary>
            internal void firmwareVersion(UInt32 x_word)
            {
                checkError(x_word, CmdId.FIRMWARE_VERSION, 0 ,"firmware version");
            }

            public void setDirectParam(UInt32 x_word, UInt16 x_param)
            {
                checkError(x_word, CmdId.SET_DIRECT_PARAM, x_param ,"set Direct Param");
            }

            /// <summary>
            /// Only the three low bits of x_select count, so a selector of 10 checks against
            /// USER_SET0 + 2, code 10.
            /// </summary>
            public void userSet(Byte x_select, UInt32 x_word, UInt16 x_param)
            {
                checkError(x_word, CmdId.USER_SET0 + (x_select & 0x7), x_param, "set User");
            }

            /// <summary>
            /// The value is taken from the low 16 bits only after checkError passes; when it
            /// throws, the caller never receives x_arg.
            /// </summary>
            public void userGet(UInt32 x_word, out UInt16 x_arg)
            {
                checkError(x_word, CmdId.USER_GET, 0, "get User");
                x_arg = (UInt16)(x_word & 0x0000FFFF);
            }
            /// <summary>
            /// Same extraction as userGet, for READ_STATUS answers.
            /// </summary>
            public void readStatus(UInt32 x_word, out UInt16 x_arg)
            {
                checkError(x_word, CmdId.READ_STATUS, 0, "read status");
                x_arg = (UInt16)(x_word & 0x0000FFFF);
            }

            public void setConfig(UInt32 x_word, UInt16 x_param)
            {
                checkError(x_word, CmdId.SET_CONFIG, x_param, "set config");
            }

            public void applyConfig(UInt32 x_word, UInt16 x_param)
            {
                checkError(x_word, CmdId.APPLY_CONFIG, x_param, "apply config");
            }

            /// <summary>
            /// x_buffer holds x_len bytes of 32-bit words: a header, x_nbArgLength argument words
            /// each carrying one 16-bit value, then a trailer holding the CRC. Values are packed
            /// two per int with the even index in the low half, the same layout
            /// UFE_Command.sendConfig reads. Example: three arguments need a 20-byte buffer and
            /// fill two ints.
            /// </summary>
            public int[] getConfig(Byte[] x_buffer, UInt16 x_len, Byte x_nbArgLength, Byte x_device)
            {
                // Two 16-bit arguments are packed into each int, so an odd x_nbArgLength leaves
                // the high half of the last int at zero.
                int[] retConfig = new int[(x_nbArgLength + 1) / 2];

                // A length of 1 only runs checkError on x_buffer[0] widened from a byte, and
                // returns the all-zero array if that does not throw.
                if (x_len == 1)
                    checkError(x_buffer[0], CmdId.GET_CONFIG, 0, "get config");
                else
                {
                    // Header plus trailer give the + 2, at four bytes per word.
                    if (x_len != (x_nbArgLength + 2) * 4)
                        throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : buffer received from USB has a length '{0}' different than FEBconfig structure '{1}'", x_len, (x_nbArgLength + 2) * 4));

                    UInt32 resultGoodMask = 0x80000000; // wordId
                    UInt32 currentWord = BitConverter.ToUInt32(x_buffer, 0 * 4);
                    checkError(currentWord, CmdId.GET_CONFIG, 0, "get config");

                    // The sub-command field of the header has to equal the requested device.
                    if (((currentWord & m_subCmdIdMask) >> m_subCmdIdShift) != x_device)
                        throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : Wrong sub-cmd ID received from FPGA : '0x{0:X}' received", currentWord));

                    for (byte nbRead = 0; nbRead < x_nbArgLength; nbRead++)
                    {
                        // Argument words carry word ID 9 in the top four bits.
                        resultGoodMask = 0x9u << 28; // wordId
                        currentWord = BitConverter.ToUInt32(x_buffer, (nbRead + 1) * 4);
                        if ((currentWord & m_wordIdMask) != resultGoodMask)
                            throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : Wrong argument word ID received from FPGA : '0x{0:X}' received / '0x{1:X}' expected", (currentWord & m_wordIdMask), resultGoodMask));

                        // Arguments must arrive in order: the field read at bit 17 has to equal
                        // the loop index 0, 1, 2 and so on.
                        if (((currentWord & m_frameIndexMask) >> 17) != nbRead)
                            throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : Wrong frame index received from FPGA : '0x{0:X}' received / '0x{1:X}' expected", (currentWord & m_frameIndexMask), nbRead));

                        // Shifting the whole word left by 16 keeps only its low 16 data bits, now
                        // in the high half; arguments 0x1234 then 0xABCD give 0xABCD1234, which is
                        // negative as an int.
                        if ((nbRead & 0x1) == 0x0)
                            retConfig[nbRead >> 1] = (int)(currentWord & 0xFFFF);
                        else
                            retConfig[nbRead >> 1] |= (int)(currentWord << 16);
                    }

                    // Trailer word ID 10 in the top four bits, followed by the same board and
                    // command checks that a header gets.
                    resultGoodMask = 0xAu << 28; // wordId
                    currentWord = BitConverter.ToUInt32(x_buffer, (x_nbArgLength + 1) * 4);
                    if ((currentWord & m_wordIdMask) != resultGoodMask)
                        throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : Wrong trailer word ID received from FPGA : '0x{0:X}' received / '0x{1:X}' expected", (currentWord & m_wordIdMask), resultGoodMask));

                    resultGoodMask = (UInt32)Board << 21;
                    if ((currentWord & m_boardIdMask) != resultGoodMask)
                        throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : Wrong board ID received from FPGA : '0x{0:X}' received / '0x{1:X}' expected", (currentWord & m_boardIdMask), resultGoodMask));

                    resultGoodMask = (uint)CmdId.GET_CONFIG << 16;
                    if ((currentWord & m_cmdIdMask) != resultGoodMask)
                        throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : Wrong command ID received from FPGA : '0x{0:X}' received / '0x{1:X}' expected", currentWord, resultGoodMask));

                    // CRC calculation on data add in message
                    Byte[] b_tempConfigArray = new Byte[x_nbArgLength * 2];
                    // Copies x_nbArgLength * 2 bytes of retConfig's memory, so the CRC covers each
                    // argument's two bytes in packing order and skips the unused high half of the
                    // last int when the count is odd; the bytes come out in the machine's byte
                    // order.
                    Buffer.BlockCopy(retConfig, 0 * sizeof(Byte), b_tempConfigArray, 0 * sizeof(Byte), x_nbArgLength * 2);
                    UInt16 computedCrc = (UInt16)m_crc.crc(b_tempConfigArray);
                    // Only the low 16 bits of the trailer hold the CRC.
                    if ((UInt16)currentWord != computedCrc)
                        throw new ProtocolException(string.Format("Error from FPGA 'get config' answer : CRC received differs from CRC computed : '0x{0:X}' received / '0x{1:X}' computed", (UInt16)currentWord, computedCrc));
                }
                return (int[])retConfig.Clone();
            }
        }
    }
}
