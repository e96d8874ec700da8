/*
 * Checks and stores the settings for a user set command: a selector from 0 to 7, the number of
 * address bits in each 16-bit word, and the buffer length in bits, which is turned into the number
 * of data words needed.
 */
using System;

namespace UFE_DramedorFrontEnd.Protocol
{
    /// <summary>
    /// User Set Parameters
    /// </summary>
    public class UserSetParams
    {
        /// <summary>
        /// Each word is split between address bits and data bits, so 1 to 15 address bits leave 15
        /// to 1 data bits.
        /// </summary>
        public const int UserSetWordSize = 16;

        #region Properties

        public byte UserSetCmd { get; private set; }

        public byte NbAddrBits { get; private set; }

        /// <summary>
        /// Computed from the buffer bit count, not passed in directly.
        /// </summary>
        public ushort NbDataWord { get; private set; }

        #endregion
        //-----------------------------------------------------------------------------------------------

        #region Constructor

        public UserSetParams(byte x_userSetCmd, byte x_nbAddrBits, ushort x_nbBitsBuffer)
        {
            if (x_userSetCmd > 7) throw new ProtocolException("Selection for 'User Set params' must be within range (0-7)");
            if (x_nbAddrBits == 0 || x_nbAddrBits >= UserSetWordSize) throw new ProtocolException(string.Format("Number of address bits for 'User Set params' must be within range (1-{0})", UserSetWordSize - 1));
            // Largest buffer is 2^addrBits words times (16 - addrBits) data bits; for example, 4
            // address bits give 16 * 12 = 192 bits.
            if (x_nbBitsBuffer == 0 || x_nbBitsBuffer > Math.Pow(2, x_nbAddrBits) * (UserSetWordSize - x_nbAddrBits)) throw new ProtocolException("Number of bits for the buffer for 'User Set params' must be within range defined by number of address bits (" + x_nbAddrBits + ")");
            UserSetCmd = x_userSetCmd;
            NbAddrBits = x_nbAddrBits;
            // Rounds up, so 100 bits with 4 address bits gives ceil(100 / 12) = 9 words.
            NbDataWord = (ushort)Math.Ceiling(x_nbBitsBuffer / (double)(UserSetWordSize - x_nbAddrBits));
        }

        #endregion
        //-----------------------------------------------------------------------------------------------
    }
}
