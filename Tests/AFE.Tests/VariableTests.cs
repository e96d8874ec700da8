/*
 * Checks the rules of single config variables and of a device that lays them out in a bit array.
 * Values are set as strings and checked against range and type. They are then written to and read
 * back from a BitArray, so that field offset, bit order, active-low polarity and enum values
 * survive the round trip. TestDevice builds a minimal device to trip its overlap and size checks.
 */
using System.Collections;
using UFE_DramedorFrontEnd.Config;
using Xunit;

namespace AFE.Tests
{
    /// <summary> Range and bit-array rules of config variables. </summary>
    public class VariableTests
    {
        /// <summary>
        /// Hit is 2, the value the bit test expects in its enum field.
        /// </summary>
        enum Mode { Static, Dynamic, Hit }

        /// <summary>
        /// One parent with no device serves every variable built outside TestDevice.
        /// </summary>
        static readonly VariableStructure s_parent = new VariableStructure("S", null);

        [Fact]
        public void ValuesOutsideTheirRangeOrTypeAreRefused()
        {
            // Range 1 to 4095 in a 12-bit field at bit 0, default 10.
            var l_num = new Variable(s_parent, Variable.VarType.UInt16, "N", 1, 4095, 12, "10", 0);
            l_num.Value = "4095";
            Assert.Contains("Out of range", Assert.Throws<ConfigException>(() => l_num.Value = "4096").Message);
            Assert.Contains("Out of range", Assert.Throws<ConfigException>(() => l_num.Value = "0").Message);
            // 70000 is past UInt16's 65535, refused as an overflow rather than as out of range.
            Assert.Contains("Overflow", Assert.Throws<ConfigException>(() => l_num.Value = "70000").Message);
            Assert.Contains("Bad variable type", Assert.Throws<ConfigException>(() => l_num.Value = "x").Message);
            // Refused values leave the last good one in place.
            Assert.Equal("4095", l_num.Value);

            var l_enum = new Variable(s_parent, Variable.VarType.Enum, "E", "Static", typeof(Mode), 2, 0);
            Assert.Throws<ConfigException>(() => l_enum.Value = "Other");
            // A default out of range fails at construction.
            Assert.Throws<ConfigException>(() => new Variable(s_parent, Variable.VarType.Byte, "B", 0, 7, 3, "9", 0));
        }

        [Fact]
        public void BitArrayRoundTripKeepsOrderPolarityAndEnums()
        {
            // M is 4 bits at bit 0, most significant first; L is one bit at 4, active low; E is 2
            // bits at 5, where Hit puts its 1 in bit 6.
            var l_msb = new Variable(s_parent, Variable.VarType.Byte, "M", 0, 15, 4, "1", 0, true);
            var l_low = new Variable(s_parent, Variable.VarType.Bool, "L", "True", 4, true);
            var l_enum = new Variable(s_parent, Variable.VarType.Enum, "E", "Hit", typeof(Mode), 2, 5);
            var l_bits = new BitArray(8);
            l_msb.setToBitArray(ref l_bits);
            l_low.setToBitArray(ref l_bits);
            l_enum.setToBitArray(ref l_bits);
            // MSB first puts value 1 in the field's last bit; active low clears bit 4; Hit = 2.
            Assert.Equal(new[] { false, false, false, true, false, false, true, false }, ToBools(l_bits));

            // Values are cleared so the reads below can only get them from the bits.
            l_msb.Value = "0"; l_low.Value = "False"; l_enum.Value = "Static";
            l_msb.setFromBitArray(l_bits);
            l_low.setFromBitArray(l_bits);
            l_enum.setFromBitArray(l_bits);
            Assert.Equal(new[] { "1", "True", "Hit" }, new[] { l_msb.Value, l_low.Value, l_enum.Value });

            // An active-low field keeps all its bits, up to 32.
            var l_wide = new Variable(s_parent, Variable.VarType.UInt32, "W", 0, uint.MaxValue, 32, "74565", 0, false, true);
            var l_wideBits = new BitArray(32);
            l_wide.setToBitArray(ref l_wideBits);
            // 74565 is 0x12345, whose bit 1 is 0; active low stores it inverted, so bit 1 is set.
            Assert.True(l_wideBits[1]);
            l_wide.Value = "0";
            l_wide.setFromBitArray(l_wideBits);
            // Reading inverts again and restores all 32 bits.
            Assert.Equal("74565", l_wide.Value);
        }

        [Fact]
        public void DeviceRefusesOverlappingBitsAndAWrongSize()
        {
            Assert.Throws<ConfigException>(() => new TestDevice(0, 1, 4));   // bit 1 shared
            Assert.Throws<ConfigException>(() => new TestDevice(0, 2, 5));   // size differs from the fields
            // Fields at 0 and 2 fill exactly 4 bits and are accepted.
            new TestDevice(0, 2, 4);
        }

        /// <summary>
        /// A device of one structure holding two 2-bit fields at the given offsets; createBitArray
        /// runs after both are added, so its checks see them.
        /// </summary>
        class TestDevice : Device
        {
            public TestDevice(ushort x_first, ushort x_second, ushort x_size) : base("D")
            {
                var l_struct = new VariableStructure("V", this);
                l_struct.m_var.Add(new Variable(l_struct, Variable.VarType.Byte, "A", 0, 3, 2, "0", x_first));
                l_struct.m_var.Add(new Variable(l_struct, Variable.VarType.Byte, "B", 0, 3, 2, "0", x_second));
                m_list.Add(l_struct);
                createBitArray(x_size);
            }
        }

        static bool[] ToBools(BitArray x_bits)
        {
            var l_out = new bool[x_bits.Length];
            x_bits.CopyTo(l_out, 0);
            return l_out;
        }
    }
}
