/*
 * Checks the board protocol's 32-bit words: the command words UFE_Command builds, the answers
 * UFE_Answer accepts or rejects with ProtocolException, the configuration frame getConfig unpacks,
 * and version-number parsing and ordering. Answer and ConfigFrame build answer words and frames
 * field by field, so each test can spoil one field at a time and check that the message names it.
 */
using System;
using UFE_DramedorFrontEnd;
using UFE_DramedorFrontEnd.Protocol;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Board protocol words and the checks UFE_Answer runs on the board's answers. </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// Word id in bits 28 to 31, board from bit 21, command from bit 16, argument in the low 16
        /// bits; the fields are ORed unmasked, so each value must fit its width. Answer(8, 3, 2,
        /// 0x1234) gives 0x80621234.
        /// </summary>
        static uint Answer(uint x_wordId, byte x_board, uint x_cmd, uint x_arg)
        {
            return (x_wordId << 28) | ((uint)x_board << 21) | (x_cmd << 16) | x_arg;
        }

        [Fact]
        public void CommandWordsCarryBoardCommandAndArgument()
        {
            var l_cmd = new UFE_Protocol.UFE_Command { Board = 1 };
            Assert.Equal(0x803F0000u, l_cmd.idle());
            // Start always clears the stop bit; stop sets it.
            Assert.Equal(0x80200002u, l_cmd.startReadout(3));
            Assert.Equal(0x80200001u, l_cmd.stopReadout());
            l_cmd.Board = 0;
            // Validate: device 2 with bit 3 of the sub-command set, and its fixed code.
            Assert.Equal(0x8004A9CDu, l_cmd.validConfig(2));
            Assert.Equal(0x80060005u, l_cmd.applyConfig(5));
            // User Set: 12 data bits a word under a 4-bit index; a short stream pads with zeros.
            Assert.Equal(new ushort[] { 0x0FFF, 0x1001, 0x2000 }, l_cmd.userSetConfig(new System.Collections.BitArray(13, true), 4, 3));
        }

        [Fact]
        public void AnswerCheckAcceptsEchoAndRejectsWrongWords()
        {
            var l_answer = new UFE_Protocol.UFE_Answer { Board = 3 };
            // Accepted: word id 8, board 3 as set above, and an argument equal to the expected
            // echo.
            l_answer.setDirectParam(Answer(8, 3, 2, 0x1234), 0x1234);

            Assert.Throws<ProtocolException>(() => l_answer.setDirectParam(Answer(9, 3, 2, 0x1234), 0x1234));   // word id
            Assert.Throws<ProtocolException>(() => l_answer.setDirectParam(Answer(8, 4, 2, 0x1234), 0x1234));   // board
            Assert.Throws<ProtocolException>(() => l_answer.setDirectParam(Answer(8, 3, 2, 0x1235), 0x1234));   // echo
            var l_ex = Assert.Throws<ProtocolException>(() => l_answer.setConfig(Answer(8, 3, 30, 0x4000), 0x1234));
            Assert.Contains("Wrong crc", l_ex.Message);
            l_ex = Assert.Throws<ProtocolException>(() => l_answer.applyConfig(Answer(8, 3, 30, 0x2000), 1));
            Assert.Contains("Valid word not validated", l_ex.Message);
            // Status carries data, so no echo is compared.
            ushort l_status;
            // The status comes back as the answer's low 16 bits.
            l_answer.readStatus(Answer(8, 3, 3, 0x0481), out l_status);
            Assert.Equal(0x0481, l_status);
        }

        /// <summary>
        /// Header word (id 8, command 5, device from bit 12 above the argument count), one word per
        /// argument (id 9, its index from bit 17, the value below), then a trailer (id 10) with the
        /// CRC; the frame is (n + 2) × 4 bytes, 24 for four arguments.
        /// </summary>
        static byte[] ConfigFrame(byte x_board, byte x_device, ushort[] x_args, int x_crcDelta = 0, int x_badIndex = -1)
        {
            var l_frame = new byte[(x_args.Length + 2) * 4];
            var l_data = new byte[x_args.Length * 2];
            // The CRC covers the arguments as bytes in the machine's byte order, two per argument.
            Buffer.BlockCopy(x_args, 0, l_data, 0, l_data.Length);
            uint l_crc = new UFE_CRC(CRC_16_1A2EB.CRC).crc(l_data);
            Buffer.BlockCopy(BitConverter.GetBytes(Answer(8, x_board, 5, (uint)(x_device << 12 | x_args.Length))), 0, l_frame, 0, 4);
            for (int i = 0; i < x_args.Length; i++)
            {
                // x_badIndex gives one word the next index, to trip the frame-index check.
                uint l_index = (uint)(i == x_badIndex ? i + 1 : i);
                Buffer.BlockCopy(BitConverter.GetBytes((9u << 28) | (l_index << 17) | x_args[i]), 0, l_frame, (i + 1) * 4, 4);
            }
            // x_crcDelta shifts the CRC, and the sum is cut to 16 bits.
            Buffer.BlockCopy(BitConverter.GetBytes(Answer(10, x_board, 5, (ushort)(l_crc + x_crcDelta))), 0, l_frame, (x_args.Length + 1) * 4, 4);
            return l_frame;
        }

        [Fact]
        public void GetConfigUnpacksTheFrameAndChecksItsCrc()
        {
            var l_answer = new UFE_Protocol.UFE_Answer { Board = 2 };
            ushort[] l_args = { 0x1111, 0x2222, 0xBEEF, 0x0001 };
            // 24 is the frame length in bytes, 4 the argument count and 1 the device the frame
            // must name; arguments pair up low half first, 0x1111 and 0x2222 giving 0x22221111.
            int[] l_config = l_answer.getConfig(ConfigFrame(2, 1, l_args), 24, 4, 1);
            Assert.Equal(new[] { 0x22221111, 0x0001BEEF }, l_config);
            // An odd number of arguments leaves the last one alone in the last int.
            Assert.Equal(new[] { 0x22221111, 0xBEEF }, l_answer.getConfig(ConfigFrame(2, 1, new ushort[] { 0x1111, 0x2222, 0xBEEF }), 20, 3, 1));

            // Each call breaks one thing: the CRC off by one, word 1's index shifted, device 3
            // against 1, then a length of 20 against a 24-byte frame.
            Assert.Contains("CRC", Assert.Throws<ProtocolException>(() => l_answer.getConfig(ConfigFrame(2, 1, l_args, 1), 24, 4, 1)).Message);
            Assert.Contains("frame index", Assert.Throws<ProtocolException>(() => l_answer.getConfig(ConfigFrame(2, 1, l_args, 0, 1), 24, 4, 1)).Message);
            Assert.Contains("sub-cmd", Assert.Throws<ProtocolException>(() => l_answer.getConfig(ConfigFrame(2, 3, l_args), 24, 4, 1)).Message);
            Assert.Contains("length", Assert.Throws<ProtocolException>(() => l_answer.getConfig(ConfigFrame(2, 1, l_args), 20, 4, 1)).Message);
        }

        [Fact]
        public void VersionNumbersParseAndOrder()
        {
            Assert.Equal("3.0", new UFE_VersionNumber("3").ToString());
            Assert.Equal("4.0", new UFE_VersionNumber("4.").ToString());
            // Parts compare as numbers, so minor 10 beats minor 9.
            Assert.True(new UFE_VersionNumber("2.10") > new UFE_VersionNumber("2.9"));
            Assert.True(new UFE_VersionNumber("2.0") > new UFE_VersionNumber(1, 9));
            Assert.True(new UFE_VersionNumber("1.2") == new UFE_VersionNumber(1, 2));
            // A missing major part, non-digits and a minus sign are each refused.
            Assert.Throws<Exception>(() => new UFE_VersionNumber(".5"));
            Assert.Throws<Exception>(() => new UFE_VersionNumber("a.b"));
            Assert.Throws<Exception>(() => new UFE_VersionNumber("-1.0"));
        }
    }
}
