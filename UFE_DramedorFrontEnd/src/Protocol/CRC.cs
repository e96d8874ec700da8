/*
 * Computes table-driven CRCs of 8 to 32 bits from a CRCstruct that sets the polynomial, width,
 * initial value, final XOR and input and output reflection. The small classes above UFE_CRC each
 * hold one ready-made parameter set as a static field. Constructing UFE_CRC checks the width,
 * derives a width mask and builds a 256-entry table once. After that, each crc call only reads
 * those fields while it walks the message one byte at a time through the table, so one instance
 * serves any number of messages.
 */
using System;
using System.Text;

namespace UFE_DramedorFrontEnd.Protocol
{
    /* Polynomial for CRC : 0x1021 : x16 + x12 + x5 + 1 */
    public class CRC_CCITT_11021
    {
        /// <summary>
        /// Each parameter class below holds one CRCstruct as a static field; those that declare
        /// checkedValue also pair it with the ASCII bytes of "123456789" in message.
        /// </summary>
        public const UInt16 checkedValue = 0x29B1;
        public static byte[] message = Encoding.ASCII.GetBytes("123456789");
        public static UFE_CRC.CRCstruct CRC = new UFE_CRC.CRCstruct(0x1021, 16, 0xFFFF, 0, false, false);
    }

    public class CRC_16_18005
    {
        public const UInt16 checkedValue = 0xBB3D;
        public static byte[] message = Encoding.ASCII.GetBytes("123456789");
        public static UFE_CRC.CRCstruct CRC = new UFE_CRC.CRCstruct(0x8005, 16, 0X0000, 0, true, true);
    }

    public class CRC_21_21BF1F
    {
        /// <summary>
        /// Width 21 is accepted, since the constructor allows 8 to 32; the derived mask 0x1FFFFF
        /// limits results to 21 bits.
        /// </summary>
        public static UFE_CRC.CRCstruct CRC = new UFE_CRC.CRCstruct(0x21BF1F, 21, 0xFFFFFF, 0, true, false);
    }

    public class CRC_16_1A2EB
    {
        /// <summary>
        /// UFE_Protocol builds its shared calculator from this set and uses it for the CRC sent
        /// with configuration data.
        /// </summary>
        public static UFE_CRC.CRCstruct CRC = new UFE_CRC.CRCstruct(0xA2EB, 16, 0xFFFF, 0, true, false);
    }

    /* CRC-32 - implementation and CRC model */
    /* http://reveng.sourceforge.net/crc-catalogue/all.htm#crc.cat.crc-32 */

    /* CRC-32 - CRC calculator */
    /* https://crccalc.com/ */

    /* CRC-32 - 0xCBF43926 */
    public class CRC_32_104C11DB7
    {
        public const UInt32 checkedValue = 0xCBF43926;
        public static byte[] message = Encoding.ASCII.GetBytes("123456789");
        public static UFE_CRC.CRCstruct CRC = new UFE_CRC.CRCstruct(0x04C11DB7, 32, 0xFFFFFFFF, 0xFFFFFFFF, true, true);
    }

    public class UFE_CRC
    {
        /// <summary>
        /// Plain value type: UFE_CRC keeps its own copy from construction, so later changes to a
        /// caller's copy do not reach an existing calculator.
        /// </summary>
        public struct CRCstruct
        {
            public UInt32 m_polynomial;        /* CRC-polynomial (without leading "1") MSB first */
            public byte m_size;                /* size of CRC checksum in bits */
            public UInt32 m_initRemainder;     /* init-value for CRC-remainder */
            public UInt32 m_finalXor;          /* final xor value */
            public bool m_reflectDin;          /* reflect message bytes (LSB becomes MSB) */
            public bool m_reflectCRC;          /* reflect crc before final xor */

            public CRCstruct(UInt32 x_polynomial, byte x_size, UInt32 x_initRemainder, UInt32 x_finalXor, bool x_reflectDin, bool x_reflectCRC)
            {
                m_polynomial = x_polynomial;
                m_size = x_size;
                m_initRemainder = x_initRemainder;
                m_finalXor = x_finalXor;
                m_reflectDin = x_reflectDin;
                m_reflectCRC = x_reflectCRC;
            }
        };

        #region PRIVATE_MEMBERS

        private CRCstruct m_crcStruct;
        private UInt32[] m_table;
        /// <summary>
        /// Has the low m_size bits set, e.g. 0xFFFF for width 16. It is applied to table entries
        /// and to the final remainder, because the working register can carry bits above the CRC
        /// width.
        /// </summary>
        private UInt32 m_mask;

        #endregion PRIVATE_MEMBERS

        #region PRIVATE_METHODS

        /// <summary>
        /// Reverses the order of the low x_nbBits bits and drops any higher ones, e.g.
        /// reflect(0x01, 8) = 0x80 and reflect(0b011, 3) = 0b110.
        /// </summary>
        private UInt32 reflect(UInt32 x_val, byte x_nbBits)
        {
            UInt32 tmp = 0;

            for (byte k = 0; k < x_nbBits; k++)
            {
                if ((x_val & 0x1) == 1) tmp |= (UInt32)1 << (x_nbBits - 1 - k);
                x_val >>= 1;
            }

            return tmp;
        }

        #endregion PRIVATE_METHODS

        #region METHODS

        public UFE_CRC(CRCstruct x_crcStruct)
        {
            // The byte-wise lookup shifts by m_size - 8, so widths under 8 would give a negative
            // shift; 32 is the register width.
            if (x_crcStruct.m_size > 32) throw new OverflowException("CRC size must be lower or equal to 32");
            if (x_crcStruct.m_size < 8) throw new OverflowException("CRC size must be greater or equal to 8");

            m_crcStruct = x_crcStruct;
            m_table = new UInt32[256];
            // C# masks int shift counts to 5 bits, so 1 << 32 would equal 1; width 32 is
            // special-cased to all ones. For width 16 the mask is (1 << 16) - 1 = 0xFFFF.
            m_mask = (UInt32)((x_crcStruct.m_size == 32) ? -1 : ((1 << x_crcStruct.m_size) - 1));

            buildTable();
        }

        /// <summary>
        /// For each byte value d, the byte goes into the top 8 bits of the register, followed by
        /// eight division steps that shift left and XOR the polynomial whenever the top bit was
        /// set. Example for width 16 and d = 0x80: the register starts at 0x8000, its top bit is
        /// set, so the first step gives 0x10000 ^ polynomial, and the mask later drops bit 16.
        /// </summary>
        private void buildTable()
        {
            UInt32 remainder;
            UInt32 MSB = (UInt32)1 << (m_crcStruct.m_size - 1);

            for (int d = 0; d < 256; d++)
            {
                remainder = ((UInt32)d << (m_crcStruct.m_size - 8));

                for (byte i = 8; i > 0; --i)
                {
                    if ((remainder & MSB) != 0) remainder = ((remainder << 1) ^ m_crcStruct.m_polynomial);
                    else remainder <<= 1;
                }

                m_table[d] = (remainder & m_mask);
            }
        }

        /// <summary>
        /// Returns the masked remainder XORed with m_finalXor, reflected over m_size bits if
        /// m_reflectCRC is set. An empty message yields the initial value processed the same way,
        /// e.g. 0xFFFF for CRC_16_1A2EB.
        /// </summary>
        public UInt32 crc(byte[] x_message)
        {
            byte data;
            UInt32 remainder = m_crcStruct.m_initRemainder;
            UInt32 output;

            for (int k = 0; k < x_message.Length; k++)
            {
                /* Special case: unreflected data */
                byte byteMessage = m_crcStruct.m_reflectDin == true ?
                    (byte)reflect(x_message[k], 8) :
                    x_message[k];

                // Takes the register's top 8 bits within the width; the byte cast discards any
                // bits above the width left by earlier shifts, so they never reach the table
                // index.
                data = (byte)(byteMessage ^ (remainder >> (m_crcStruct.m_size - 8)));
                // Shifting left by 8 moves the consumed byte out of the width; leftover high bits
                // stay in the UInt32 until the final mask.
                remainder = (m_table[data] ^ (remainder << 8));
            }

            // The final XOR is applied first and the optional output reflection after it.
            output = (remainder & m_mask) ^ m_crcStruct.m_finalXor;
            if (m_crcStruct.m_reflectCRC) output = reflect(output, m_crcStruct.m_size);

            return output;
        }

        #endregion METHODS
    }
}
