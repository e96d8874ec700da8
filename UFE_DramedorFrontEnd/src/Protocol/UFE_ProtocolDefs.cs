using System;
using System.Collections.Generic;
using System.Linq;

namespace UFE_DramedorFrontEnd.Protocol
{
    /* Version of ID and their descriptions */
    public static class VersionIds
    {
        /// <summary>
        /// Must stay above v0, v1 and v2: static initializers run in textual order, and each
        /// version is built with Ids, which would still be null if declared later.
        /// </summary>
        public static readonly UFE_VersionIdentifierList Ids = new UFE_VersionIdentifierList();

        /* Version 0 of protocol */
        private static UFE_VersionIdentifierList.VersionIdentifier v0 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 0, "V0", "Protocol and readout on GPIF");

        /* Version 1 of protocol */
        private static UFE_VersionIdentifierList.VersionIdentifier v1 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 1, "V1", "Protocol on UART");

        /* Version 2 of protocol */
        private static UFE_VersionIdentifierList.VersionIdentifier v2 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 2, "V2", "Protocol on UART + CRC");
    }

    /* Protocol Exception Class */

    /* This class is used for throwing exceptions */
    /* based on protocol conventions. */
    public class ProtocolException : Exception
    {
        public ProtocolException(string x_message) : base(x_message)
        {
        }
    }

    public class Mask
    {
        #region SHIFTS

        /* The following section contains word bit mask for setting and extracting information from a 32-bitword communication standard. */

        protected const byte m_wordIdShift = 12;
        /// <summary>
        /// Board and command shifts are relative to the upper 16 bits: 16 + 5 = 21 is the lowest
        /// bit of m_boardIdMask, and 16 + 0 = 16 that of m_cmdIdMask. The word id shift, 12 + 16 =
        /// 28, matches getWordId.
        /// </summary>
        protected const byte m_boardIdShift = 5;
        protected const byte m_cmdIdShift = 0;
        protected const byte m_wordBoardCmdShift = 16;
        protected const byte m_subCmdIdShift = 12;

        #endregion SHIFTS

        #region MASKS

        /* Header Mask */
        /* The highest 4 bits of the communication Word packet. */
        protected const uint m_wordIdMask = 0xF0000000;

        /* Board Mask */
        /* The next 7 bits after the Header of a command or response packet. */
        protected const uint m_boardIdMask = 0x0FE00000;

        /* Command Mask */
        /* The 5 bits below the board bits of the command header. */
        protected const uint m_cmdIdMask = 0x001F0000;

        /* FrameIndex */
        /* The 9 bits starting at bit 17 of the command header. */
        protected const uint m_frameIndexMask = 0x03fe0000;

        /* SubCommand Mask */
        /* The first 4 bits of the lower 16bits of the header. */
        protected const uint m_subCmdIdMask = 0x0000F000;

        /* Subcommand argument mask */
        /* The last 10 bits of the lower 16 bits of the command (the last 10 bits of the command). */
        protected const uint m_subCmdIdArgMask = 0x000003FF;

        #endregion MASKS

        #region METHODS

        public static byte getWordId(uint x_word)
        {
            // The top nibble; 0xA1234567 gives 0x0A.
            return (byte)((x_word & m_wordIdMask) >> 28);
        }

        #endregion METHODS
    }

    /// <summary>
    /// Process-wide registry that keeps two DeviceIndex objects from sharing an index; an index
    /// must be below the capacity given at construction.
    /// </summary>
    public class DeviceIndexList
    {
        public static readonly DeviceIndexList GlobalList = new DeviceIndexList(8);

        private DeviceIndexList(byte x_max = 8)
        {
            m_list = new List<byte>(x_max);
        }

        internal void Add(byte x_index)
        {
            if (x_index >= m_list.Capacity) throw new IndexOutOfRangeException(
                String.Format("Device index is above maximum of {0}", m_list.Capacity - 1));

            // A duplicate throws when the second DeviceIndex is constructed, and an index stays
            // taken even after its first owner is gone.
            if (m_list.Contains(x_index)) throw new IndexOutOfRangeException(
                String.Format("The Device index '{0}' is already taken", x_index));

            m_list.Add(x_index);
        }

        private List<byte> m_list;
        /// <summary>
        /// Returns a copy; changing it does not touch the registry.
        /// </summary>
        public byte[] Indexes => m_list.ToArray();

        public class DeviceIndex
        {
            public DeviceIndex(byte x_index, byte x_argLength)
            {
                Index = x_index;
                ArgLen = x_argLength;

                /* Add it to a global list as a way to check that we do not use the same index twice */
                GlobalList.Add(x_index);
            }

            public byte Index
            {
                get;
                private set;
            }
            public byte ArgLen
            {
                get;
                private set;
            }

            /// <summary>
            /// Arguments are counted in 16-bit words; ArgLen 3 gives 48 bits.
            /// </summary>
            public UInt16 BitSize => (UInt16)(16 * ArgLen);
            /// <summary>
            /// One bit per index; Index 5 gives 0x20.
            /// </summary>
            public int Flag => 1 << Index;
        }
    }

    public class UserSetList
    {
        public static readonly UserSetList GlobalList = new UserSetList(8);

        private UserSetList(byte x_max = 8)
        {
            m_list = new List<UserSetCommand>(x_max);
        }

        internal void Add(UserSetCommand x_userSet)
        {
            if (x_userSet.Index >= m_list.Capacity) throw new IndexOutOfRangeException(
                String.Format("User Set command index is above maximum of {0}", m_list.Capacity - 1));

            if (Indexes.Contains(x_userSet.Index)) throw new IndexOutOfRangeException(
                String.Format("The User Set command index '{0}' is already taken", x_userSet.Index));

            m_list.Add(x_userSet);
        }

        private List<UserSetCommand> m_list;
        internal IReadOnlyList<UserSetCommand> Commands => m_list;
        public byte[] Indexes => m_list.Select(l_u => l_u.Index).ToArray();

        public class UserSetCommand
        {
            public UserSetCommand(byte x_index, string x_name)
            {
                // Index must be set before GlobalList.Add(this), which reads it for the range and
                // duplicate checks.
                Index = x_index;
                Name = x_name;

                /* Add it to a global list as a way to check that we do not use the same index twice */
                GlobalList.Add(this);
            }

            public byte Index
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            public int Flag => 1 << Index;
        }
    }

    public class UFE_UserSetConfigParams
    {
        public const int UserSetWordSize = 16;
        public UserSetList.UserSetCommand UserSetCmd 
        {
            get;
            private set;
        }
        public byte NbAddrBits
        {
            get;
            private set;
        }
        public UInt16 NbDataWord
        {
            get;
            private set;
        }

        public UFE_UserSetConfigParams(UserSetList.UserSetCommand x_userSetCmd, byte x_nbAddrBits, UInt16 x_nbBitsBuffer)
        {
            if (x_userSetCmd.Index > 7) throw new ProtocolException("Selection for 'User Set Config params' must be within range (0-7)");
            // At least one address bit, and at most 15, so each 16-bit word keeps a data bit.
            if (x_nbAddrBits == 0 || x_nbAddrBits >= UserSetWordSize) throw new ProtocolException(String.Format("Number of address bits for 'User Set Config params' must be within range (1-{0})", UserSetWordSize - 1));
            // A word holds 16 - NbAddrBits data bits and 2^NbAddrBits words are addressable; 4
            // address bits allow at most 16 × 12 = 192 bits.
            if (x_nbBitsBuffer == 0 || x_nbBitsBuffer > Math.Pow(2, x_nbAddrBits) * (UserSetWordSize - x_nbAddrBits)) throw new ProtocolException("Number of bits for the buffer for 'User Set Config params' must be within range defined by number of address bits (" + x_nbAddrBits + ")");

            UserSetCmd = x_userSetCmd;
            NbAddrBits = x_nbAddrBits;
            // Words needed, rounded up; 100 bits with 4 address bits gives ceil(100 / 12) = 9.
            NbDataWord = (UInt16)(Math.Ceiling((double)x_nbBitsBuffer / (UserSetWordSize - x_nbAddrBits)));
        }
    }
}
