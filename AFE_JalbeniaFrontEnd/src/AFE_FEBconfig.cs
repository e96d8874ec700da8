/*
 * Builds the register layout of a front-end board configuration as trees of named variables, each
 * tied to a bit position. There are three ASICs with per-channel, power-mode and global settings,
 * an FPGA section with per-ASIC and board-wide fields, and board-level direct, readout and status
 * groups. The constructor builds the FPGA, ASIC and board trees. Unless buffers are turned off, it
 * then sizes integer buffers from the ASIC bit array. setVarToConfigBuffer packs the variables
 * into those buffers and getVarFromConfigBuffer unpacks them again. File reads and writes pick
 * JSON or XML from the file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UFE_DramedorFrontEnd;
using UFE_DramedorFrontEnd.Config;
using UFE_DramedorFrontEnd.Protocol;

namespace AFE_JalbeniaFrontEnd.src
{
    /// <summary>
    /// This class provides all the structure of the FEB module. It should be compliant with numerous hardware versions. The firmware version is not included here.
    /// </summary>
    public class AFE_FEBconfig : UFE_DramedorFrontEnd.Config.IDataConfig, IDisposable
    {
        /// <summary>
        /// Hardware ID data
        /// </summary>
        public static class HardwareVIds
        {
            /// <summary>
            /// Version Identifier containing the list of known Harware Ids.
            /// </summary>
            public static readonly UFE_VersionIdentifierList Ids = new UFE_VersionIdentifierList();

            /// <summary>
            /// Baseline Hardware solution.
            /// </summary>
            public static UFE_VersionIdentifierList.VersionIdentifier v0 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 0x00, "V0",
                                                                                                                           "Baseline hardware version");
        }

        /// <summary>
        /// Firmware ID data
        /// </summary>
        public static class FirmwareVIds
        {
            /// <summary>
            /// Version Identifier containing the list of known Firmware Ids.
            /// </summary>
            public static readonly UFE_VersionIdentifierList Ids = new UFE_VersionIdentifierList();

            /// <summary>
            /// Version 2.3: TDC+ADC FIFO-L0 error fixed.
            /// </summary>
            public static UFE_VersionIdentifierList.VersionIdentifier v2_3 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 2, 3, "Top Design 2.3",
                                                                                                                             "TDC+ADC FIFO-L0 error fixed");
            /// <summary>
            /// Version 2.4: TDC+ADC dble TDC event fixed.
            /// </summary>
            public static UFE_VersionIdentifierList.VersionIdentifier v2_4 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 2, 4, "Top Design 2.4",
                                                                                                                             "TDC+ADC dble TDC event fixed");
            /// <summary>
            /// Version 2.5: TDC+ADC HG/LG separated.
            /// </summary>
            public static UFE_VersionIdentifierList.VersionIdentifier v2_5 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 2, 5, "Top Design 2.5",
                                                                                                                             "TDC+ADC HG/LG separated");
            /// <summary>
            /// Version 3.0: TDC+ADC+Uart protocol.
            /// </summary>
            public static UFE_VersionIdentifierList.VersionIdentifier v3_0 = new UFE_VersionIdentifierList.VersionIdentifier(Ids, 3, 0, "Top Design 3.0",
                                                                                                                             "TDC+ADC+Uart protocol");
        }

        /// <summary>
        /// General data
        /// </summary>
        public class GlobalConst
        {
            /// <summary>
            /// Size for a DAQ file (in kB)
            /// </summary>
            public const ushort DAQ_FILESIZE = 1000;
            /// <summary>
            /// Bit count passed to createBitArray for the FPGA tree. The FPGA variables below fill
            /// bits 0 to 601 with no gap; the last is ASIC 2's low-gain threshold at 590..601. Any
            /// new FPGA field past bit 601 needs this value raised. Rounded up to whole 32-bit
            /// words it needs ceil(602 / 32) = 19 words.
            /// </summary>
            public const ushort FEBCONFIG_NB_BITS_FPGA = 602;
            /// <summary>
            /// Bit count passed to createBitArray for each ASIC. The highest ASIC address used is
            /// 0x477 = 1143 (En32Trigger), the last bit of this span. The constructor derives the
            /// integer buffer length from it: ceil(1144 / 32) = 36 words per ASIC, and the FPGA
            /// buffer reuses that length.
            /// </summary>
            public const ushort FEBCONFIG_NB_BITS_PER_ASIC = 1144;
            /// <summary>
            /// The FORM_NAME
            /// </summary>
            public const string FORM_NAME = "BelteVia Front End Interface";
            /// <summary>
            /// The FORM_TITLE
            /// </summary>
            public const string FORM_TITLE = "BelteVia Front End Interface";
            /// <summary>
            /// ASIC and Channel names get their index appended by string concatenation, so ASIC 2
            /// becomes "ASIC2" and channel 17 becomes "Channel17". Renaming a key changes the name
            /// of every node built from it.
            /// </summary>
            public const string KEYNAME_ASIC = "ASIC";
            public const string KEYNAME_ASICS = "ASICS";
            public const string KEYNAME_CHANNEL = "Channel";
            public const string KEYNAME_CHANNELS = "Channels";
            public const string KEYNAME_FPGA = "FPGA";
            /// <summary>
            /// One name is shared by three structures: the per-ASIC GlobalControl, the per-ASIC
            /// Global inside the FPGA, and the FPGA-wide Global. They are told apart by their
            /// parent node.
            /// </summary>
            public const string KEYNAME_GLOBAL_CONTROL = "GlobalControl";
            public const string KEYNAME_POWER_MODES = "PowerModes";
            /// <summary>
            /// Besides the construction loops and bounds checks, this count must agree with the
            /// three-entry arrays ConfigDevices.Asics, m_offsetThdHG and m_offsetThdLG. It must
            /// also agree with FPGA.getGlobal, which reads list slot 3 because the per-ASIC blocks
            /// take slots 0 to 2.
            /// </summary>
            public const byte NB_ASIC = 3;
            public const byte NB_BOARD = 100;
            /// <summary>
            /// Sizes each Channels array and sets strides in the FPGA map. Each ASIC's enable block
            /// is 3 * 32 + 1 = 97 bits, and the OR96tAdcEn flags step by 32 per ASIC.
            /// </summary>
            public const byte NB_CHANNEL_PER_ASIC = 32;
            /// <summary>
            /// Channels below this count are built Enabled with "True" defaults, and the rest are
            /// greyed with "False" defaults. Because it equals NB_CHANNEL_PER_ASIC, all 32 channels
            /// take the enabled branch.
            /// </summary>
            public const byte NB_USED_CHANNEL_PER_ASIC = 32;
            /// <summary>
            /// The XML_FILE_VERSION
            /// </summary>
            public const string XML_FILE_VERSION = "1.2";
        }

        /// <summary>
        /// Device ID description
        /// </summary>
        public static class ConfigDevices
        {
            /// <summary>
            /// The asic0
            /// </summary>
            public static DeviceIndexList.DeviceIndex Asic0 = new DeviceIndexList.DeviceIndex(0x00, 72);
            /// <summary>
            /// The asic1
            /// </summary>
            public static DeviceIndexList.DeviceIndex Asic1 = new DeviceIndexList.DeviceIndex(0x01, 72);
            /// <summary>
            /// The asic2
            /// </summary>
            public static DeviceIndexList.DeviceIndex Asic2 = new DeviceIndexList.DeviceIndex(0x02, 72);

            /// <summary>
            /// Device Ids of the ASICs
            /// </summary>
            public static DeviceIndexList.DeviceIndex[] Asics = {Asic0, Asic1, Asic2};

            /// <summary>
            /// The FPGA
            /// </summary>
            public static DeviceIndexList.DeviceIndex FPGA = new DeviceIndexList.DeviceIndex(0x03, 72);
        }

        /// <summary>
        /// User Set Commands
        /// </summary>
        public static class UserSetCommands
        {
            /// <summary>
            /// The probe
            /// </summary>
            public static UserSetList.UserSetCommand Probe = new UserSetList.UserSetCommand(0x00, "Probe");
        }

        /// <summary>
        /// The Association structure handles the values of the hold delay generated by the associate module as a function 
        /// of the maximum time constant being used by all the Asics
        /// </summary>
        public class Association
        {
            /// <summary>
            /// The hold delay table
            /// </summary>
            private byte[] m_holdDelay;

            /// <summary>
            /// Initializes a new instance of the <see cref="Association" /> class.
            /// </summary>
            public Association()
            {
                // Seven entries, one for each time-constant index 0 to 6. getHoldDelay and
                // setHoldDelay both test against the literal 7, so changing the table length means
                // changing both checks too.
                m_holdDelay = new byte[7];

                // Default delays rise by about ten per step: index 0 gives 11, index 3 gives 40
                // and index 6 gives 70. setHoldDelay can overwrite any entry later.
                m_holdDelay[0] = 11;
                m_holdDelay[1] = 21;
                m_holdDelay[2] = 30;
                m_holdDelay[3] = 40;
                m_holdDelay[4] = 50;
                m_holdDelay[5] = 60;
                m_holdDelay[6] = 70;
            }

            /// <summary>
            /// Gets the hold delay.
            /// </summary>
            /// <param name="x_timeConstant">The time constant.</param>
            /// <returns>System.Byte.</returns>
            /// <exception cref="System.OverflowException">ASIC time constant max settings not coherent with Association FPGA hold delay</exception>
            public byte getHoldDelay(byte x_timeConstant)
            {
                // Because the argument is a byte it cannot be negative, so one upper check covers
                // the whole valid range 0..6. With the default table, getHoldDelay(3) returns 40
                // and getHoldDelay(9) throws OverflowException before the array is read.
                if (x_timeConstant >= 7) // No arrayIndexOutOfRange exception due to TimeConstant != 7
                    throw new OverflowException(
                        "ASIC time constant max settings not coherent with Association FPGA hold delay");

                return m_holdDelay[x_timeConstant];
            }

            /// <summary>
            /// Sets the hold delay.
            /// </summary>
            /// <param name="x_timeConstant">The time constant.</param>
            /// <param name="x_value">The value.</param>
            /// <exception cref="System.OverflowException">ASIC time constant max settings not coherent with Association FPGA hold delay</exception>
            public void setHoldDelay(byte x_timeConstant, byte x_value)
            {
                // Uses the same 0..6 range as getHoldDelay. The check throws before the table is
                // touched, so a rejected call leaves every stored delay as it was.
                if (x_timeConstant >= 7) // No arrayOutOfBounds exception due to TimeConstant != 7
                    throw new OverflowException(
                        "ASIC time constant max settings not coherent with Association FPGA hold delay");

                m_holdDelay[x_timeConstant] = x_value;
            }
        }
        
        /// <summary>
        /// The Asics class containing the 3 ASICs
        /// </summary>
        /// <seealso cref="UFE_DramedorFrontEnd.Config.Device" />
        public class Asics : Device
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Asics" /> class.
            /// </summary>
            /// <param name="x_noBitArrays">if set to <c>true</c> [x_no bit arrays].</param>
            public Asics(bool x_noBitArrays = false)
                : base(GlobalConst.KEYNAME_ASICS, null, false)
            {
                // Builds ASIC0, ASIC1 and ASIC2 in index order, so a list slot equals the ASIC
                // number, which getAsic relies on. Every child gets the same no-bit-array flag, so
                // either all ASICs have bit arrays or none do.
                for (byte l_asicID = 0; l_asicID < GlobalConst.NB_ASIC; l_asicID++)
                    m_list.Add(new Asic(l_asicID, this, x_noBitArrays));
            }

            /// <summary>
            /// Gets a specific asic.
            /// </summary>
            /// <param name="x_num">The asic number.</param>
            /// <returns>Asic.</returns>
            /// <exception cref="System.OverflowException">Asic number incorrect</exception>
            public Asic getAsic(byte x_num)
            {
                // Checked against NB_ASIC before the list is indexed, so a bad number raises
                // OverflowException instead of a list index error; 0, 1 and 2 are valid.
                if (x_num >= GlobalConst.NB_ASIC)
                    throw new OverflowException("Asic number incorrect");

                // The cast relies on the constructor having placed an Asic in each of these slots.
                return (Asic) this.m_list[x_num];
            }
            
            /// <summary>
            /// Class defining each asic
            /// </summary>
            /// <seealso cref="UFE_DramedorFrontEnd.Config.Device" />
            public class Asic : Device
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="Asic" /> class.
                /// </summary>
                /// <param name="x_asic">The asic number.</param>
                /// <param name="x_parent">The parent.</param>
                /// <param name="x_noBitArrays">if set to <c>true</c> [x_no bit arrays].</param>
                public Asic(byte x_asic, Asics x_parent, bool x_noBitArrays = false)
                    : base(GlobalConst.KEYNAME_ASIC + x_asic, x_parent, true, ConfigDevices.Asics[x_asic])
                {
                    // Children are added in a fixed order: slot 0 is Channels, slot 1 PowerModes
                    // and slot 2 GlobalControl. getChannel, getPowerModes and getGlobalControl
                    // read these slots by position, so reordering or inserting children here
                    // breaks those getters.
                    m_list.Add(new Channels(this));
                    m_list.Add(new PowerModes(this));
                    m_list.Add(new GlobalControl(this));

                    // With x_noBitArrays set, the ASIC keeps only its variable tree. The top-level
                    // constructor then skips its buffers too, since their size is read from
                    // BitArray.Length.
                    if (!x_noBitArrays)
                    {
                        // 1144 bits, enough for the highest ASIC address used, 0x477 = 1143.
                        createBitArray(GlobalConst.FEBCONFIG_NB_BITS_PER_ASIC);
                    }
                }

                /// <summary>
                /// Gets the channel info.
                /// </summary>
                /// <param name="x_num">The channel number.</param>
                /// <returns>Channel.</returns>
                /// <exception cref="System.OverflowException">Asic channel number incorrect</exception>
                public Channels.Channel getChannel(byte x_num)
                {
                    // Channel numbers 0 to 31 are valid. The check comes before the array access,
                    // so a bad number raises OverflowException.
                    if (x_num >= GlobalConst.NB_CHANNEL_PER_ASIC)
                        throw new OverflowException("Asic channel number incorrect");

                    // Slot 0 holds the Channels array added first in the constructor. Its m_array
                    // has one Channel per index, so channel 5 is m_array[5].
                    return ((Channels.Channel) ((Channels) m_list[0]).m_array[x_num]);
                }

                /// <summary>
                /// Gets the power modes.
                /// </summary>
                /// <returns>PowerModes.</returns>
                public PowerModes getPowerModes()
                {
                    // Slot 1, the second child added in the constructor.
                    return (PowerModes) m_list[1];
                }

                /// <summary>
                /// Gets the global control.
                /// </summary>
                /// <returns>GlobalControl.</returns>
                public GlobalControl getGlobalControl()
                {
                    // Slot 2, the third child added in the constructor.
                    return (GlobalControl) m_list[2];
                }

                /// <summary>
                /// The Channel array.
                /// </summary>
                /// <seealso cref="UFE_DramedorFrontEnd.Config.VariableStructureArray" />
                public class Channels : VariableStructureArray
                {
                    /// <summary>
                    /// Initializes a new instance of the <see cref="Channels" /> class.
                    /// </summary>
                    /// <param name="x_parent">The parent.</param>
                    public Channels(Asic x_parent)
                        : base(GlobalConst.KEYNAME_CHANNELS, x_parent)
                    {
                        // The array length comes from NB_CHANNEL_PER_ASIC and the loop bound from
                        // m_array.Length, so both follow that one constant. Each Channel gets its
                        // own index, which sets all of its bit addresses.
                        m_array = new Channel[GlobalConst.NB_CHANNEL_PER_ASIC];
                        for (byte l_channel = 0; l_channel < m_array.Length; l_channel++)
                            m_array[l_channel] = new Channel(l_channel, this);
                    }

                    /// <summary>
                    /// Channel class specifying all the channel register addresses
                    /// </summary>
                    /// <seealso cref="UFE_DramedorFrontEnd.Config.VariableStructure" />
                    public class Channel : VariableStructure
                    {
                        /// <summary>
                        /// Constructor, defining parameters to the DataConfig class for each register
                        /// </summary>
                        /// <param name="x_channel">Channel number.</param>
                        /// <param name="x_parent">Parent variable structure containing this class</param>
                        public Channel(byte x_channel, Channels x_parent)
                            : base(GlobalConst.KEYNAME_CHANNEL + x_channel, x_parent)
                        {
                            // Bools, by default not grey
                            string l_default = (x_channel < GlobalConst.NB_USED_CHANNEL_PER_ASIC) ? "True" : "False";
                            // l_default and l_grey are picked together from the channel index: a
                            // channel below NB_USED_CHANNEL_PER_ASIC gets "True" and Enabled, any
                            // other gets "False" and Disabled. l_default is reassigned further
                            // down for PA_DIS, so the Bools after that point use the reversed
                            // default.
                            Variable.Graphical l_grey = (x_channel < GlobalConst.NB_USED_CHANNEL_PER_ASIC)
                                                            ? Variable.Graphical.Enabled
                                                            : Variable.Graphical.Disabled;

                            // DACs4b_trigger
                            byte l_bits = 4;
                            // Each field's bit index is its width times the channel number plus a
                            // base, so fields of one kind sit side by side. DAC4bTrigger_t is 4
                            // bits from base 0: channel 0 at 0..3, channel 5 at 20..23 and channel
                            // 31 at 124..127, just below the 0x80 base used next.
                            ushort l_address = 0x00;
                            ushort l_index = (ushort) (l_bits*x_channel + l_address);
                            // The range 0..15 is the full span of the 4 bits given, and the
                            // default "15" is its top.
                            m_var.Add(new Variable(this, Variable.VarType.Byte, "DAC4bTrigger_t",
                                                   0,
                                                   15,
                                                   l_bits,
                                                   "15",
                                                   l_index, false, false,
                                                   false, null, l_grey));
                            // DAC4bTrigger
                            l_bits = 4;
                            // Base 0x80 = 128. Channel 31 lands at 4 * 31 + 128 = 252, so the 32
                            // fields fill 128..255.
                            l_address = 0x80;
                            l_index = (ushort) (l_bits * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Byte, "DAC4bTrigger", 0,
                                                   15, l_bits, "15", l_index, false, false, false,
                                                   null, l_grey));

                            // inputDAC
                            l_bits = 8;
                            // inputDAC uses a stride of 9 although the value is 8 bits wide,
                            // because each channel owns 8 value bits followed by one enable bit.
                            // Channel 0 sits at 0x14B = 331..338 with its enable at 339, and
                            // channel 1 starts at 340.
                            l_address = 0x14B;
                            l_index = (ushort)(9 * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Byte, "inputDAC", 0,
                                                   255, l_bits, "0", l_index, true, false, false,
                                                   null, l_grey));
                            // 0x153 is 0x14B + 8, so the enable bit follows the eight inputDAC
                            // bits of the same channel. For channel 31 it lands at 9 * 31 + 339 =
                            // 618.
                            l_address = 0x153;
                            l_index = (ushort)(9 * x_channel + l_address);
                            // Takes l_default, so used channels start with their input DAC
                            // enabled.
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "inputDAC_En",
                                                   l_default, l_index, false, false, null, l_grey));

                            // CSA adjust
                            // HG_Gain
                            l_bits = 6;
                            // The CSA fields share a 15-bit stride per channel: HG_Gain 6 bits,
                            // LG_Gain 6 bits, then HG_CTest, LG_CTest and PA_DIS at one bit each,
                            // 6 + 6 + 1 + 1 + 1 = 15. Channel 0 starts at 0x26B = 619, right after
                            // the last inputDAC enable at 618. Channel 31 starts at 15 * 31 + 619
                            // = 1084.
                            l_address = 0x26B;
                            l_index = (ushort) (15*x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Byte, "HG_Gain", 0,
                                                   63, l_bits, "0", l_index, true, false, false,
                                                   null, l_grey));

                            // HG_CTest
                            l_address = 0x277;
                            // 0x277 = 631 = 619 + 12, the first bit after both 6-bit gain fields
                            // of channel 0. The variables are added in a different order from
                            // their bits: HG_CTest is listed before LG_Gain but sits after it.
                            l_index = (ushort)(15 * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_CTest", "False",
                                                   l_index, false, false, null, l_grey));

                            // LG_Gain
                            l_bits = 6;
                            // 0x271 = 625, directly after HG_Gain's 619..624, so for channel 0
                            // LG_Gain takes 625..630.
                            l_address = 0x271;
                            l_index = (ushort)(15 * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Byte, "LG_Gain", 0,
                                                   63, l_bits, "0", l_index, true, false, false,
                                                   null, l_grey));

                            // LG_CTest
                            l_address = 0x278;
                            // 0x278 = 632, the bit after HG_CTest at 631.
                            l_index = (ushort)(15 * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_CTest", "False",
                                    l_index, false, false, null, l_grey));

                            // PreAmp Bypass for channels 32
                            l_default = (x_channel < GlobalConst.NB_USED_CHANNEL_PER_ASIC) ? "False" : "True";
                            // PA_DIS is the fifteenth bit of the group: 0x279 = 633 for channel 0
                            // and 15 * 31 + 633 = 1098 for channel 31, the last CSA bit. The line
                            // above flipped l_default, so used channels get "False" here while
                            // l_grey stays as it was.
                            l_address = 0x279;
                            l_index = (ushort)(15 * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "PA_DIS", l_default, l_index,
                                                   false, false, null, l_grey));

                            //Discri
                            l_bits = 1;
                            // One-bit stride from 0x109 = 265, so channels 0..31 fill 265..296.
                            // DiscriMask still takes the flipped l_default, so used channels start
                            // with "False", not the "True" that inputDAC_En received.
                            l_address = 0x109;
                            l_index = (ushort)(l_bits * x_channel + l_address);
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "DiscriMask", l_default, l_index, true,
                                                   false, null, l_grey));
                        }
                    }
                }

                /// <summary>
                /// CSA, Shapers and comparators power modes
                /// </summary>
                /// <seealso cref="UFE_DramedorFrontEnd.Config.VariableStructure" />
                public class PowerModes : VariableStructure
                {
                    /// <summary>
                    /// Initializes a new instance of the <see cref="PowerModes" /> class.
                    /// </summary>
                    /// <param name="x_parent">The parent.</param>
                    public PowerModes(Asic x_parent)
                        : base(GlobalConst.KEYNAME_POWER_MODES, x_parent, new UFE_VersionUpdater(new[] {
                                               new UFE_VersionChange("1.1", "Power_Modes")}))
                    {
                        // All 45 power-mode flags are single Bools at fixed addresses, default
                        // "True" and Graphical.Invisible. None depends on the channel, so each
                        // ASIC carries the same addresses.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "FastShaperEn", "True", 0x137, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "FastShaperDisPP", "True", 0x138,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "FastShaperFollowerDisPP", "True",
                                               0x136, false, false, null, Variable.Graphical.Invisible));

                        // 0x100 = 256. The discriminator and 4-bit DAC flags use 0x100, 0x101 and
                        // 0x103..0x108. That leaves 0x102 for RSorDiscri in GlobalControl and ends
                        // just before DiscriMask's 0x109.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DiscriEn", "True", 0x100, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DiscriDisPP", "True", 0x101, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "Discri_tEn", "True", 0x103, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "Discri_tDisPP", "True", 0x104,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC4bEn", "True", 0x105, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC4bDisPP", "True", 0x106, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC4b_tEn", "True", 0x107, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC4b_tDisPP", "True", 0x108,
                                               false, false, null, Variable.Graphical.Invisible));

                        // The enable and DisPP bits of a pair are adjacent, but their order
                        // varies. TempEn is 0x44C and TempDisPP 0x44B, the reverse of the
                        // discriminator pair at 0x100/0x101, so each address has to be checked on
                        // its own.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "TempEn", "True", 0x44C, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "TempDisPP", "True", 0x44B, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "BandGapEn", "True", 0x44E, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "BandGapDisPP", "True", 0x44D, false,
                                               false, null, Variable.Graphical.Invisible));

                        // The DAC10b flags at 0x44F..0x452 end just before the 10-bit DAC10b field
                        // in GlobalControl, which starts at 0x453.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC10bEn", "True", 0x44F, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC10bDisPP", "True", 0x450, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC10b_tEn", "True", 0x451, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "DAC10b_tDisPP", "True", 0x452, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "ProbeOTAqEn", "True", 0x46B, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "ProbeOTAqDisPP", "True", 0x46C,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "ValEvtRxEn", "True", 0x46E, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "ValEvtRxDisPP", "True", 0x46F,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "RazChnRxEn", "True", 0x470, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "RazChnRxDisPP", "True", 0x471,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_T_H_En", "True", 0x12A, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_T_H_DisPP", "True", 0x129, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_PdetEn", "True", 0x12F, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_PdetDisPP", "True", 0x12E, false,
                                               false, null, Variable.Graphical.Invisible));

                        // 0x13f is the same value as 0x13F = 319. It is one above
                        // HG_SlowShaperDisPP at 0x13E and just below HG_SH_TimeConstant, which
                        // starts at 0x140.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_SlowShaperEn", "True", 0x13f,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_SlowShaperDisPP", "True", 0x13E,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_PA_En", "True", 0x147, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_PA_DisPP", "True", 0x146, false,
                                               false, null, Variable.Graphical.Invisible));

                        // The OTAq and receiver flags at 0x467..0x471 start right after DAC10b_t
                        // ends at 0x466 and stop just before the GlobalControl flags at 0x472.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_OTAqEn", "True", 0x467, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_OTAqDisPP", "True", 0x468, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_TH_En", "True", 0x12C, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_TH_DisPP", "True", 0x12b, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_PdetEn", "True", 0x131, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_PdetDisPP", "True", 0x130, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_SlowShaperEn", "True", 0x13a,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_SlowShaperDisPP", "True", 0x139,
                                               false, false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_PA_En", "True", 0x145, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_PA_DisPP", "True", 0x144, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_OTAqEn", "True", 0x469, false,
                                               false, null, Variable.Graphical.Invisible));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_OTAqDisPP", "True", 0x46A, false,
                                               false, null, Variable.Graphical.Invisible));
                    }
                }

                /// <summary>
                /// Global parameters of each ASIC.
                /// </summary>
                /// <seealso cref="UFE_DramedorFrontEnd.Config.VariableStructure" />
                public class GlobalControl : VariableStructure
                {
                    /// <summary>
                    /// Initializes a new instance of the <see cref="GlobalControl" /> class.
                    /// </summary>
                    /// <param name="x_parent">The parent asic.</param>
                    public GlobalControl(Asic x_parent)
                        : base(GlobalConst.KEYNAME_GLOBAL_CONTROL, x_parent,
                               new UFE_VersionUpdater(new[]
                                   {new UFE_VersionChange("1.1", "Global_Control")}))
                    {
                        // These per-ASIC settings are mostly shown to the user, and their
                        // addresses interleave with the power-mode flags. HG_SCAorPeakD at 0x132
                        // and LG_SCAorPeakD at 0x133 sit between LG_PdetEn at 0x131 and
                        // FastShaperFollowerDisPP at 0x136.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_SCAorPeakD", "True", 0x132,
                                               false, false, null, Variable.Graphical.Enabled));

                        // 3-bit field at 0x140 = 320..322, range 1..7, default "7". Its low end is
                        // 1, not 0.
                        m_var.Add(new Variable(this, Variable.VarType.Byte, "HG_SH_TimeConstant", 1, 0x7, 3, "7",
                                               0x140, false, true, false, null, Variable.Graphical.Enabled));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_SCAorPeakD", "True", 0x133,
                                               false, false, null, Variable.Graphical.Enabled));

                        // Takes 0x13b..0x13d = 315..317, with the same 3-bit width and 1..7 range
                        // as the high-gain one. The low-gain slow-shaper flags sit at 0x139 and
                        // 0x13a just below it.
                        m_var.Add(new Variable(this, Variable.VarType.Byte, "LG_SH_TimeConstant", 1, 0x7, 3, "7",
                                               0x13b, false, true, false, null, Variable.Graphical.Enabled));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_PA_WeakBias", "False", 0x143, false,
                                               false, null, Variable.Graphical.Disabled));

                        // 10 bits from 0x453 = 1107, filling 1107..1116, and DAC10b_t follows at
                        // 0x45D = 1117..1126. The range 0..0x3ff is the full 10-bit span, and both
                        // default to "1023".
                        m_var.Add(new Variable(this, Variable.VarType.UInt16, "DAC10b", 0x00, 0x3ff, 10, "1023", 0x453,
                                               true));

                        m_var.Add(new Variable(this, Variable.VarType.UInt16, "DAC10b_t", 0x00, 0x3ff, 10, "1023", 0x45D,
                                               true));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "TriggerPolarity", "False", 0x475, false,
                                               false, null, Variable.Graphical.Disabled));

                        // En32Trigger at 0x477 = 1143 is the highest ASIC address and the final
                        // bit of the 1144-bit image. The flags from 0x472 to 0x477 are added out
                        // of address order, with TriggerPolarity at 0x475 listed earlier.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "En32Trigger", "True", 0x477, false, false));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "EnHitMuxOut", "False", 0x472, false,
                                               false));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "EnOR32", "True", 0x473, false, false));
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "EnNOR32", "False", 0x474, false, false));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "EnNOR32_t", "False", 0x476, false,
                                               false));

                        // 0x14A and 0x149 sit just below the per-channel inputDAC groups that
                        // begin at 0x14B. 0x148, FastShaperOnLG, comes next below them.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "InputDAC_4V5ref", "True", 0x14A, false,
                                               false));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "InputDAC_En", "True", 0x149, false,
                                               false));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "FastShaperOnLG", "False", 0x148, false,
                                               false));

                        // RSorDiscri at 0x102 fills the gap between the discriminator power bits
                        // 0x101 and 0x103.
                        m_var.Add(new Variable(this, Variable.VarType.Bool, "RSorDiscri", "False", 0x102, false,
                                               false));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "SCAweakBias", "False", 0x12d, false,
                                               false, null, Variable.Graphical.Disabled));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "PeakSensingBypass", "False", 0x134,
                                               false, false, null, Variable.Graphical.Disabled));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "SelTrigExtPSC", "False", 0x135, false,
                                               false, null, Variable.Graphical.Disabled));

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "TestbOTAq", "False", 0x46D, false,
                                               false, null, Variable.Graphical.Disabled));
                    }
                }
            }
        }

        /// <summary>
        /// Class FPGA. The FPGA part of the FEB configuration.
        /// </summary>
        public class FPGA : Device
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="FPGA" /> class.
            /// </summary>
            /// <param name="x_noBitArrays">if set to <c>true</c> [x_no bit arrays].</param>
            public FPGA(bool x_noBitArrays = false) : base(GlobalConst.KEYNAME_FPGA, null, false, ConfigDevices.FPGA)
            {
                // Slots 0..2 take FPGA.Asic blocks, the FPGA's own per-ASIC classes rather than
                // the chip classes in Asics. Slot 3 then takes the FPGA-wide Global. getAsic and
                // getGlobal read these positions.
                for (byte l_asicID = 0; l_asicID < GlobalConst.NB_ASIC; l_asicID++)
                    m_list.Add(new Asic(l_asicID, this));

                m_list.Add(new Global(this));

                if (!x_noBitArrays)
                {
                    // One 602-bit array covers the whole FPGA, because the per-ASIC children
                    // create none of their own. Their addresses are absolute positions in this one
                    // array; for example, ASIC 2's LG threshold is at 590..601.
                    createBitArray(GlobalConst.FEBCONFIG_NB_BITS_FPGA);
                }
            }

            /// <summary>
            /// Gets the FPGA part of a specific asic.
            /// </summary>
            /// <param name="x_num">The asic number.</param>
            /// <returns>Asic.</returns>
            /// <exception cref="System.OverflowException">Asic number incorrect</exception>
            public Asic getAsic(byte x_num)
            {
                // Same 0..2 check as Asics.getAsic, raising OverflowException before the list is
                // indexed.
                if (x_num >= GlobalConst.NB_ASIC)
                    throw new OverflowException("Asic number incorrect");

                return (Asic) m_list[x_num];
            }

            /// <summary>
            /// Gets the global FPGA parameters.
            /// </summary>
            /// <returns>Global.</returns>
            public Global getGlobal()
            {
                // Slot 3 is the Global added after the three per-ASIC blocks. The index equals
                // NB_ASIC only because the ASIC loop runs first.
                return (Global) m_list[3];
            }

            /// <summary>
            /// Class Asic inherits from Device
            /// </summary>
            public class Asic : Device
            {
                /// <summary>
                /// The asic number
                /// </summary>
                private byte m_asic;

                /// <summary>
                /// Initializes a new instance of the <see cref="Asic" /> class.
                /// </summary>
                /// <param name="x_asic">The asic number.</param>
                /// <param name="x_parent">Parent Device.</param>
                public Asic(byte x_asic, FPGA x_parent)
                    : base(GlobalConst.KEYNAME_ASIC + x_asic, x_parent)
                {
                    // Stored only for AsicNum; the address arithmetic in the children receives
                    // x_asic directly.
                    m_asic = x_asic;
                    // Slot 0 is Channels and slot 1 is Global; getChannel and getGlobal read them
                    // back by these positions.
                    m_list.Add(new Channels(x_asic, this));
                    m_list.Add(new Global(x_asic, this));
                }                

                /// <summary>
                /// Gets the asic number in string format.
                /// </summary>
                /// <value>The asic number.</value>
                public string AsicNum
                {
                    // Convert.ToString on a byte gives its decimal digits, for example "2" for
                    // ASIC 2.
                    get { return Convert.ToString(m_asic); }
                }

                /// <summary>
                /// Gets the FPGA class corresponding to the ASIC channel defined by x_num.
                /// </summary>
                /// <param name="x_num">The x_num.</param>
                /// <returns>Channel.</returns>
                /// <exception cref="System.OverflowException">Asic channel number incorrect</exception>
                public Channels.Channel getChannel(byte x_num)
                {
                    // Same 0..31 check as the ASIC-side getChannel.
                    if (x_num >= GlobalConst.NB_CHANNEL_PER_ASIC)
                        throw new OverflowException("Asic channel number incorrect");

                    // Slot 0 is the Channels array; its m_array holds one Channel per channel
                    // index.
                    return ((Channels.Channel) ((Channels) m_list[0]).m_array[x_num]);
                }

                /// <summary>
                /// Gets the global.
                /// </summary>
                /// <returns>Global.</returns>
                public Global getGlobal()
                {
                    // Slot 1, the Global added second in the constructor.
                    return (Global) m_list[1];
                }

                /// <summary>
                /// The Channels array class of an ASIC
                /// </summary>
                /// <seealso cref="UFE_DramedorFrontEnd.Config.VariableStructureArray" />
                public class Channels : VariableStructureArray
                {
                    /// <summary>
                    /// Initializes a new instance of the <see cref="Channels" /> class.
                    /// </summary>
                    /// <param name="x_asic">The ASIC number.</param>
                    /// <param name="x_parent">Parent class.</param>
                    public Channels(byte x_asic, Asic x_parent)
                        : base(GlobalConst.KEYNAME_CHANNELS, x_parent)
                    {
                        m_array = new Channel[GlobalConst.NB_CHANNEL_PER_ASIC];
                        // Each Channel receives both its own index and the ASIC number, because
                        // FPGA addresses are absolute across all ASICs rather than relative to one
                        // ASIC.
                        for (byte l_channel = 0; l_channel < m_array.Length; l_channel++)
                            m_array[l_channel] = new Channel(l_channel, x_asic
                                                             , this);
                    }

                    /// <summary>
                    /// Class Channel. It represents a channel of an ASIC
                    /// </summary>
                    /// <seealso cref="UFE_DramedorFrontEnd.Config.VariableStructure" />
                    public class Channel : VariableStructure
                    {
                        /// <summary>
                        /// Initializes a new instance of the <see cref="Channel" /> class.
                        /// </summary>
                        /// <param name="x_channel">The channel number.</param>
                        /// <param name="x_asic">The asic number</param>
                        /// <param name="x_parent">The parent class.</param>
                        public Channel(byte x_channel, byte x_asic,
                                       Channels x_parent)
                            : base(GlobalConst.KEYNAME_CHANNEL + x_channel, x_parent)
                        {
                            // Bools, by default not grey
                            string l_default = (x_channel < GlobalConst.NB_USED_CHANNEL_PER_ASIC) ? "True" : "False";
                            // Same Enabled-or-greyed choice as the ASIC channels. Here l_default
                            // is never changed afterwards, so all four flags share it.
                            Variable.Graphical l_grey = (x_channel < GlobalConst.NB_USED_CHANNEL_PER_ASIC)
                                                            ? Variable.Graphical.Enabled
                                                            : Variable.Graphical.Disabled;

                            // FPGA
                            // Each ASIC owns a 97-bit block (3 × 32 flags + TempEn): ASIC 0 starts
                            // at 0, ASIC 1 at 97, ASIC 2 at 194.
                            ushort l_psel_start_add = (ushort)((GlobalConst.NB_CHANNEL_PER_ASIC * 3 + 1) * x_asic);

                            // HitEn, HG_En and LG_En fill three 32-bit runs inside the ASIC's
                            // 97-bit block: offsets 0..31, 32..63 and 64..95, with offset 96 left
                            // for TempEn in Global. For ASIC 1, channel 3, this gives HitEn 97 + 3
                            // = 100, HG_En 132 and LG_En 164.
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "HitEn", l_default,
                                                   (ushort)(x_channel + l_psel_start_add), false, false, null,
                                                   l_grey));
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "HG_En", l_default,
                                                   (ushort)(GlobalConst.NB_CHANNEL_PER_ASIC + x_channel + l_psel_start_add), false, false, null,
                                                   l_grey));
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "LG_En", l_default,
                                                   (ushort)(GlobalConst.NB_CHANNEL_PER_ASIC*2 + x_channel + l_psel_start_add), false, false, null,
                                                   l_grey));
                            // OR96tAdcEn lies outside the 97-bit blocks. 458 + 32 * asic + channel
                            // gives 458..489 for ASIC 0 and up to 458 + 64 + 31 = 553 for ASIC 2.
                            // That ends just before ASIC 1's HG threshold at 554.
                            m_var.Add(new Variable(this, Variable.VarType.Bool, "OR96tAdcEn", l_default, 
                                                   (ushort)(458 + GlobalConst.NB_CHANNEL_PER_ASIC*x_asic + x_channel), false, true, null, l_grey));
                        }
                    }
                }

                /// <summary>
                /// Class Global. It inherits VariableStructure
                /// </summary>
                public class Global : VariableStructure
                {
                    /// <summary>
                    /// The HG_Threshold address of each ASIC
                    /// </summary>
                    private ushort[] m_offsetThdHG = new ushort[] {325, 554, 578};

                    /// <summary>
                    /// The LG_Threshold address of each ASIC
                    /// </summary>
                    private ushort[] m_offsetThdLG = new ushort[] {420, 566, 590};

                    /// <summary>
                    /// Initializes a new instance of the <see cref="Global" /> class.
                    /// </summary>
                    /// <param name="x_asic">The asic number.</param>
                    /// <param name="x_parent">The parent.</param>
                    public Global(byte x_asic, Asic x_parent)
                        : base(GlobalConst.KEYNAME_GLOBAL_CONTROL, x_parent,
                               new UFE_VersionUpdater(
                               new[] {
                                         new UFE_VersionChange("1.1", "Global_Control"),
                                     }))
                    {

                        // FPGA
                        // Same 97-bit block start as the channels: 0, 97 or 194.
                        ushort l_psel_start_add = (ushort)((GlobalConst.NB_CHANNEL_PER_ASIC * 3 + 1) * x_asic);
                        // Offset 96 of the block, the bit after the LG_En run: 96 for ASIC 0, 97 +
                        // 96 = 193 for ASIC 1 and 194 + 96 = 290 for ASIC 2. The next free bit,
                        // 291, is where the FPGA-wide Global begins.
                        ushort l_start_add = (ushort)(GlobalConst.NB_CHANNEL_PER_ASIC * 3 + l_psel_start_add);

                        m_var.Add(new Variable(this, Variable.VarType.Bool, "TempEn", "True",
                                               l_start_add,
                                               false, false, null, Variable.Graphical.Enabled));

                        // Both are declared without values and assigned before their first use
                        // below.
                        byte l_bits;
                        ushort l_address;

                        // thresholds
                        l_bits = 12;
                        // Threshold addresses come from per-ASIC tables rather than a formula
                        // because they are not evenly spaced. ASIC 0's HG threshold, 325..336,
                        // sits between FPGA-wide fields, while ASICs 1 and 2 start at 554 and 578
                        // after the OR96tAdcEn run. An x_asic above 2 indexes past these
                        // three-entry tables and throws.
                        l_address = m_offsetThdHG[x_asic];
                        // Unlike the structure-level updaters, which list only "1.1", this one
                        // lists two versions, "1.1" and "1.2", each with a name and a relative
                        // path string. The LG updater below repeats the pattern with its own name.
                        UFE_VersionUpdater l_varUpdateHG = new UFE_VersionUpdater(
                            new[]
                      {
                          new UFE_VersionChange("1.1", "L1Threshold", "..\\..\\Global_Control")
                          , new UFE_VersionChange("1.2", "L1ThresholdHG", "..\\..\\GlobalControl")
                      });
                        // 12 bits with range 0..4095, the full 12-bit span, default "4095".
                        // Besides this ASIC's own address it is handed the whole m_offsetThdHG
                        // table, so the variable sees the addresses of all three ASICs. It is also
                        // passed BehaviorFlags.Saved.
                        m_var.Add(new Variable(this, Variable.VarType.UInt16, "L1ThresholdHG", 0, 4095, l_bits,
                                               "4095",
                                               l_address, false, false, false, m_offsetThdHG, Variable.Graphical.Enabled, true,
                                               Variable.BehaviorFlags.Saved, l_varUpdateHG));


                        // The LG updater is built before l_address switches to the LG table.
                        // l_bits stays at 12 from the HG threshold, so both thresholds have the
                        // same width.
                        UFE_VersionUpdater l_varUpdateLG = new UFE_VersionUpdater(
                            new[]
                      {
                          new UFE_VersionChange("1.1", "L1Threshold", "..\\..\\Global_Control")
                          , new UFE_VersionChange("1.2", "L1ThresholdLG", "..\\..\\GlobalControl")
                      });
                        // ASIC 0's LG threshold at 420..431 ends just before the FPGA-wide
                        // L1HoldHG_Delay at 432. ASICs 1 and 2 land at 566..577 and 590..601, the
                        // last bits of the 602-bit FPGA image.
                        l_address = m_offsetThdLG[x_asic];
                        m_var.Add(new Variable(this, Variable.VarType.UInt16, "L1ThresholdLG", 0, 4095, l_bits,
                                               "4095",
                                               l_address, false, false, false, m_offsetThdLG, Variable.Graphical.Enabled, true,
                                               Variable.BehaviorFlags.Saved, l_varUpdateLG));
                    }
                }
            }

            /// <summary>
            /// Class Global. It inherits VariableStructure
            /// </summary>
            public class Global : VariableStructure
            {
                /// <summary>
                /// m HOLD delay constant
                /// </summary>
                public const string m_holdHG_Delay = "L1HoldHG_Delay";
                /// <summary>
                /// m HOLD low gain delay constant
                /// </summary>
                public const string m_holdLG_Delay = "L1HoldLG_Delay";

                /// <summary>
                /// Threshold mode enum type
                /// </summary>
                public enum ThresholdMode
                {
                    /// <summary>
                    /// The static mode
                    /// </summary>
                    Static,
                    /// <summary>
                    /// The dynamic mode
                    /// </summary>
                    Dynamic,
                    /// <summary>
                    /// The hit mode
                    /// </summary>
                    Hit
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="Global" /> class.
                /// </summary>
                /// <param name="x_parent">The parent.</param>
                public Global(FPGA x_parent)
                    : base(GlobalConst.KEYNAME_GLOBAL_CONTROL, x_parent,
                           new UFE_VersionUpdater(
                              new[] { new UFE_VersionChange("1.1", "Global_Control") }
                           ))
                {
                    // Addresses here continue the packed map after the three per-ASIC blocks. Bits
                    // are assigned either by walking l_address, where each l_address++ passes the
                    // current value to the Variable and then advances, or by fixed literals. The
                    // literals fill the spans the walk jumps over.
                    byte l_bits;
                    // 3 * 32 + 1 = 97 bits per ASIC, and the next line multiplies by 3 ASICs to
                    // get 291, the first bit after ASIC 2's TempEn at 290.
                    ushort l_addBits = (ushort)(3 * GlobalConst.NB_CHANNEL_PER_ASIC + 1);
                    l_addBits = (ushort)(GlobalConst.NB_ASIC * l_addBits);
                    ushort l_address = l_addBits;

                    // These four flags take 291, 292, 293 and 294 in turn. Bit 295 onward is used
                    // by Reserved0 further down.
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L0HitLimit", "True", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L0TrigPerCounterEn", "True", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1HvEn", "True", l_address++));

                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1HaLimit", "True", l_address++, false,
                                           false));

                    // holds
                    l_bits = 13;
                    // Each hold delay is 13 bits with range 1..8191 and default "65". HG takes
                    // 432..444 and LG takes 445..457, ending just before the OR96tAdcEn run at
                    // 458.
                    l_address = 432;
                    Variable l_temp = new Variable(this, Variable.VarType.UInt16, m_holdHG_Delay, 1, 8191, l_bits,
                                                   "65", l_address, false, false, false, null, Variable.Graphical.Enabled);
                    l_temp.UnitName = "2.5ns";
                    m_var.Add(l_temp);
                    l_address = 445;
                    l_temp = new Variable(this, Variable.VarType.UInt16, m_holdLG_Delay, 1, 8191, l_bits, "65",
                                          l_address,
                                          false, false, false, null, Variable.Graphical.Enabled);
                    l_temp.UnitName = "2.5ns";
                    m_var.Add(l_temp);

                    // 10 bits at 315..324, right before ASIC 0's HG threshold at 325.
                    l_address = 315;
                    l_bits = 10;
                    l_temp = new Variable(this, Variable.VarType.UInt16, "L1AdcDelay", 0, 1023, l_bits, "0", l_address,
                                          false,
                                          false, false, null, Variable.Graphical.Enabled);
                    l_temp.UnitName = "10ns";
                    m_var.Add(l_temp);
                    // 2-bit Enum field at 337..338, directly after ASIC 0's HG threshold ends at
                    // 336. Its default is the name of ThresholdMode.Static, and the enum's three
                    // members Static, Dynamic and Hit fit in 2 bits.
                    l_address = 337;
                    l_bits = 2;
                    m_var.Add(new Variable(this, Variable.VarType.Enum, "L1ThresholdMode", ThresholdMode.Static.ToString(),
                        typeof(ThresholdMode), l_bits, l_address, false));
                    // Moving past the 2-bit mode field gives 339, so the eight Bools below take
                    // 339 to 346, one each.
                    l_address += l_bits;
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1IthmFast", "True", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1ExtSpill", "False", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1TrigSync", "False", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1OR96_Fast", "True", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1AdcCalSync", "False", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1AnalogLimit10", "True", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L1TriggerLimit10", "True", l_address++));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "ExtGlobalTrig", "True", l_address++));
                    // ExtTriggerDelay gets l_address without ++ because it is 6 bits wide. It
                    // takes 347..352, and l_address is then advanced by l_bits to 353.
                    l_bits = 6;
                    m_var.Add(new Variable(this, Variable.VarType.Byte, "ExtTriggerDelay", 0, 63, l_bits, "0",
                                           l_address,
                                           false, false, false, null, Variable.Graphical.Enabled));
                    l_address += l_bits;
                    // IntGenPeriod takes 16 bits at 353..368 with range 0..65535 and default
                    // "200".
                    l_bits = 16;
                    l_temp = new Variable(this, Variable.VarType.UInt16,
                        "IntGenPeriod", 0, 65535, l_bits, "200", l_address,
                        false, false, false, null, Variable.Graphical.Enabled);
                    m_var.Add(l_temp);
                    l_temp.UnitName = "5us";
                    l_address += l_bits;
                    // Reuses l_bits = 16 from IntGenPeriod, so L2DoutDelay takes 369..384, and
                    // after the advance l_address is 385.
                    m_var.Add(new Variable(this, Variable.VarType.UInt16, 
                        "L2DoutDelay", 0, 65535, l_bits, "0", l_address,
                                           false, false, false, null, Variable.Graphical.Disabled));
                    l_address += l_bits;
                    // From 385 the walk resumes one bit at a time: L2RequestMode at 385 through
                    // AdcComputeEn at 398, fourteen flags in all.
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L2RequestMode", "False", l_address++, false,
                                           false, null, Variable.Graphical.Disabled));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L2TDMEn", "False", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "L2ChainNextEn", "False", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "HoldDis", "False", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "ResetPaDis", "False", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "ResetPscDis", "False", l_address++, false,
                                           false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "RazChnDis", "False", l_address++, false,
                                            false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "HoldOnRazChn", "False", l_address++, false, false, null, Variable.Graphical.Disabled));

                    m_var.Add(new Variable(this, Variable.VarType.Bool, "ComputeOutEn", "False", l_address++, false, false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "BaselineReset", "False", l_address++, false, false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "BaselineOutEn", "False", l_address++, false, false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "CompareOutEn", "True", l_address++, false, false));

                    m_var.Add(new Variable(this, Variable.VarType.Bool, "HoldLow", "False", l_address++, false,
                                           false, null, Variable.Graphical.Disabled));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "AdcComputeEn", "True", l_address++, false,
                                           false));
                    // From here addresses are literals. Or32tADC is at 417, IndivTriggerDelay
                    // takes 6 bits at 399..404 and TimeoutDivider 12 bits at 405..416. With 418
                    // and 419 below, they fill 399 to 419 and leave 420 for ASIC 0's LG threshold.
                    m_var.Add(new Variable(this, Variable.VarType.Bool,"Or32tADC", "False", 417, false, false));
                    l_bits = 6;
                    l_temp=new Variable(this, Variable.VarType.Byte, 
                        "IndivTriggerDelay", 0, 63, l_bits, "0", 399, false, false, false, null, Variable.Graphical.Enabled);
                    l_temp.UnitName = "2.5ns";
                    m_var.Add(l_temp);
                    // Range 1..4095 with default "1", so zero lies outside the accepted range.
                    l_bits = 12;
                    l_temp=new Variable(this, Variable.VarType.UInt16,
                        "TimeoutDivider", 1, 4095, l_bits, "1", 405, false, false, false, null, Variable.Graphical.Enabled);
                    l_temp.UnitName = "2ms";
                    m_var.Add(l_temp);
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "ReadoutOnStartSignal", "False", 418, false, false));
                    m_var.Add(new Variable(this, Variable.VarType.Bool, "GtrigStartSignalorSpill", "False", 419, false, false));
                    // Reserved0 and Reserved1 are 8-bit invisible fields at 295..302 and 305..312,
                    // range 1..255, default "65". Debug0 at 303..304 and Debug1 at 313..314 fill
                    // the bits around them. Bits 295..314 are therefore fully covered just before
                    // L1AdcDelay at 315.
                    l_bits = 8;
                    m_var.Add(new Variable(this, Variable.VarType.Byte, "Reserved0", 1, 255, l_bits, "65",
                                           295, false,
                                           false, false, null, Variable.Graphical.Invisible));
                    m_var.Add(new Variable(this, Variable.VarType.Byte, "Reserved1", 1, 255, l_bits, "65",
                                           305, false,
                                           false, false, null, Variable.Graphical.Invisible));
                    l_bits = 2;
                    m_var.Add(new Variable(this, Variable.VarType.Byte, "Debug0", 0, 3, l_bits, "0", 303,
                                           false,
                                           false, false));
                    m_var.Add(new Variable(this, Variable.VarType.Byte, "Debug1", 0, 3, l_bits, "0", 313,
                                           false,
                                           false, false));
                }
            }
        }

        /// <summary>
        /// Class Board. It contains all the register specific to the board, outside the 
        /// classic acquistion and monitoring parameters of the boards
        /// </summary>
        public class Board : Device
        {
            /// <summary>
            /// The usb parameters (settingsDataCtrl, statusDataCtrl, settingsDataCmd and statusDataCmd)
            /// </summary>
            public UsbParam m_usbParam;
            /// <summary>
            /// The Direct parameters (ADC/TDC FIFO resets, 
            /// </summary>
            public DirectParam m_directParam;
            /// <summary>
            /// Board-level parameter groups. Each field is set in the constructor and refers to the
            /// same object the board also keeps in m_list.
            /// </summary>
            public DataReadoutParam m_dataReadoutParam;
            public StatusParam m_statusParam;

            /// <summary>
            /// Initializes a new instance of the <see cref="Board" /> class.
            /// </summary>
            public Board()
                : base("Board", null)
            {
                // Each child is assigned to its field and added to m_list in one expression, so
                // field and list entry are the same reference. List order is UsbParam,
                // DirectParam, DataReadoutParam, StatusParam.
                this.m_list.Add(m_usbParam = new UsbParam(this, false));
                m_list.Add(m_directParam = new DirectParam(this));
                m_list.Add(m_dataReadoutParam = new DataReadoutParam(this));
                m_list.Add(m_statusParam = new StatusParam(this));
            }

            /// <summary>
            /// Class DirectParam. ADC/TDC FIFO RESET
            /// </summary>
            /// <seealso cref="UFE_DramedorFrontEnd.Config.SetParam" />
            public class DirectParam : SetParam
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="DirectParam" /> class.
                /// </summary>
                /// <param name="x_parent">The parent.</param>
                public DirectParam(Board x_parent)
                    : base("DirectParam", x_parent)
                {
                    // Variables here go into m_varStruct.m_var and use indices 0..11 and 15. The
                    // first seven, bits 0 to 6, carry BehaviorFlags.AutoResetNotSaved; bits 7 to
                    // 11 and 15 pass no behaviour flag.
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ReadoutSigStartReset",
                                                       "False", 0x00000000, false, false, null, Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "SpillCntReset",
                                                       "False", 0x00000001, false, false, null, Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "TriggerCntReset",
                                                       "False", 0x00000002, false, false, null, Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L0FifoReset", "False",
                                                       0x00000003, false, false, null,
                                                       Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L1FifoReset", "False",
                                                       0x00000004, false,
                                                       false, null, Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L2FifoReset", "False",
                                                       0x00000005, false,
                                                       false, null, Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L1AdcReset", "False",
                                                       0x00000006, false,
                                                       false, null, Variable.Graphical.Enabled, true, Variable.BehaviorFlags.AutoResetNotSaved));
                    // Bits 7, 8, 10 and 11 reappear with the same names and indices in
                    // DataReadoutParam. The two groups are separate SetParam objects, each holding
                    // its own Variable.
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "GlobalTrigEn", "False",
                                                       7, false, false, null, Variable.Graphical.Enabled));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "AsicEventEn", "False",
                                                        8, false, false, null, Variable.Graphical.Enabled));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "HvOn", "False", 
                                                       9, false, false));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ReadoutEn", "False",
                                                       10, false, false));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "InternalGenEn", "False",
                                                       11, false, false));
                    // FifoDataClear sits at 15, which leaves 12..14 unused. It is the only
                    // DirectParam variable that defaults to "True".
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "FifoDataClear", "True",
                                                       15, false, false));
                    // The bit array is created as the last step, after every variable is in the
                    // list, so new variables belong above this call.
                    createBitArray();
                }
            }

            /// <summary>
            /// SetParam group with only the four run-control bits 7, 8, 10 and 11 that DirectParam
            /// also holds, at the same indices, with "False" defaults and Enabled.
            /// </summary>
            public class DataReadoutParam : SetParam
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="DataReadoutParam" /> class.
                /// </summary>
                /// <param name="x_parent">The parent.</param>
                public DataReadoutParam(Board x_parent)
                    : base("DataReadoutParam", x_parent)
                {
                    // Same index and default as DirectParam's GlobalTrigEn, but held in this
                    // group's own list and bit array.
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "GlobalTrigEn", "False",
                                                       7, false, false, null, Variable.Graphical.Enabled));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "AsicEventEn", "False",
                                                        8, false, false, null, Variable.Graphical.Enabled));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ReadoutEn", "False",
                                                       10, false, false, null, Variable.Graphical.Enabled));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "InternalGenEn", "False",
                                                       11, false, false, null, Variable.Graphical.Enabled));
                    // As in DirectParam, the bit array is created only after all four variables
                    // are added.
                    createBitArray();
                }
            }

            /// <summary>
            /// GetParam group of thirteen status bits, 0 to 12, each Disabled with
            /// BehaviorFlags.NotSaved and default "False". Its indices are independent of the
            /// SetParam groups: GlobalTrigEn is bit 0 here but bit 7 in DirectParam.
            /// </summary>
            public class StatusParam : GetParam
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="StatusParam" /> class.
                /// </summary>
                /// <param name="x_parent">The parent.</param>
                public StatusParam(Board x_parent)
                    : base("StatusParam", x_parent)
                {
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "GlobalTrigEn", "False",
                                                       0, false, false, null, Variable.Graphical.Disabled, true, 
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "AsicEventEn", "False",
                                                        1, false, false, null, Variable.Graphical.Disabled, true,
                                                        Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L0FifoErr", "False",
                                                       2, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L1FifoErr", "False",
                                                       3, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L2FifoErr", "False",
                                                       4, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "DoutMuxErr", "False",
                                                        5, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "L1AdcErr", "False",
                                                       6, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    // One valid-word flag per ASIC at 7, 8 and 9, then the FPGA's at 10. A
                    // different ASIC count would need these lines changed, since they are not
                    // built from NB_ASIC.
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ValidWordAsic0", "False",
                                                       7, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ValidWordAsic1", "False",
                                                       8, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ValidWordAsic2", "False",
                                                       9, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "ValidWordFPGA", "False",
                                                       10, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "HvOn", "False",
                                                       11, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    m_varStruct.m_var.Add(new Variable(this, Variable.VarType.Bool, "InternalGenEn", "False",
                                                       12, false, false, null, Variable.Graphical.Disabled, true,
                                                       Variable.BehaviorFlags.NotSaved));
                    // Created only after all thirteen variables are in the list, the same order
                    // the SetParam groups use.
                    createBitArray();
                }

            }
        }

        /// <summary>
        /// Name of the device
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Current version of the DataConfig
        /// </summary>
        public UFE_VersionNumber Version { get; private set; } = new UFE_VersionNumber("1.2");
        /// <summary>
        /// Minimum firmware version for this Data Configuration. If not compliant, the software should not work
        /// </summary>
        public UFE_VersionNumber MinFpgaVersion { get; private set; } = new UFE_VersionNumber("2.5");
        /// <summary>
        /// Memory size of the device
        /// </summary>
        public ushort DeviceMemorySize { get; private set; } = 2048;

        /// <summary>
        /// Gets the hardware Version Identifiers.
        /// </summary>
        /// <value>The hardware Version Identifiers.</value>
        UFE_VersionIdentifierList IDataConfig.HardwareVIds
        {
            // Explicit interface member, so it is reachable only through an IDataConfig reference.
            // Static initializers of HardwareVIds run in textual order, so Ids exists before v0 is
            // built with it.
            get { return HardwareVIds.Ids; }
        }

        /// <summary>
        /// Gets the firmware Version Identifiers.
        /// </summary>
        /// <value>The firmware Version Identifiers.</value>
        UFE_VersionIdentifierList IDataConfig.FirmwareVIds
        {
            // Also reachable only through IDataConfig. The four firmware identifiers are built
            // against Ids in declaration order, after Ids itself is initialised.
            get { return FirmwareVIds.Ids; }
        }

        /// <summary>
        /// Root name
        /// </summary>
        public string RootName { get; private set; } = "FEB_CONFIG";
        /// <summary>
        /// Device that are part of this DataConfig
        /// </summary>
        public Device[] Devices { get; private set; }

        /// <summary>
        /// The Board structure
        /// </summary>
        public Board m_board;
        /// <summary>
        /// The Asic values configurations
        /// </summary>
        public Asics m_asics;
        /// <summary>
        /// The Fpga values configuration
        /// </summary>
        public FPGA m_fpga;
        /// <summary>
        /// The Association
        /// </summary>
        public Association m_association;
        /// <summary>
        /// BitArray for each Asic
        /// </summary>
        public int[][] m_asicsConfigBuffer;
        /// <summary>
        /// BitArray for the FPGA
        /// </summary>
        public int[] m_fpgaConfigBuffer;

        /// <summary>
        /// FEBconfig class containing each parameter of the DAQ systems (FPGA, Board and ASICs)
        /// </summary>
        public AFE_FEBconfig(string x_name = null, bool x_noBuffers = false)
        {
            // RootName's initializer "FEB_CONFIG" has already run before this body, so a null
            // x_name names the configuration "FEB_CONFIG".
            Name = x_name ?? RootName;
            // The same flag turns off the bit arrays of the FPGA and ASIC trees as well as the
            // buffers below. setVarToConfigBuffer and getVarFromConfigBuffer need those buffers,
            // so call them only on an instance built with x_noBuffers false.
            m_fpga = new FPGA(x_noBuffers);
            m_asics = new Asics(x_noBuffers);
            m_board = new Board();
            
            // Devices lists board, ASICs and FPGA in that order. setDefault, copy and compare
            // below call the trees through their fields, each in its own order.
            Devices = new Device[] { m_board, m_asics, m_fpga };

            byte l_probeIndex = UserSetCommands.Probe.Index;
            if (!x_noBuffers)
            {
                // One buffer per ASIC, counted from m_asics.m_list so it follows NB_ASIC.
                m_asicsConfigBuffer = new int[m_asics.m_list.Count][];
                // The length in 32-bit words comes from ASIC 0's bit array. If it holds the 1144
                // bits requested, 1144 / 32.0 = 35.75 rounds up to 36. The 32.0 forces floating
                // division; integer 1144 / 32 would give 35 and drop the last 24 bits. All ASIC
                // buffers get this length.
                int l_size = (int)Math.Ceiling(m_asics.getAsic(0).BitArray.Length / 32.0);
                for (int l_asic = 0; l_asic < m_asics.m_list.Count; l_asic++)
                    m_asicsConfigBuffer[l_asic] = new int[l_size];

                // The FPGA buffer reuses the ASIC length, so this guard throws if the FPGA image
                // needs more words. With 602 bits it needs ceil(18.8) = 19 words, under 36, so
                // construction passes.
                if ((int)Math.Ceiling(m_fpga.BitArray.Length / 32.0) > l_size)
                    throw new OverflowException("Overflow exception on FPGA buffer size declaration");

                // Both kinds of buffer therefore hold 36 words = 1152 bits, and the FPGA image
                // uses only the first 19 words.
                m_fpgaConfigBuffer = new int[l_size];
            }
            // The association table is created whatever x_noBuffers says.
            m_association = new Association();
        }

        /// <summary>
        /// The finalizer calls Dispose. Dispose calls GC.SuppressFinalize, so after an explicit
        /// Dispose the finalizer no longer runs.
        /// </summary>
        ~AFE_FEBconfig()
        {
            Dispose();
        }

        /// <summary>
        /// Guards Dispose so its body takes effect once per instance; any later call returns
        /// without doing anything.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            if (!m_disposed)
            {
                // The flag and the finalization suppression sit in finally, so they run even if
                // the try block throws.
                try
                {
                }
                finally
                {
                    m_disposed = true;
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Set all parameters to default (DAQconfig.xml file version)
        /// </summary>
        public void setDefault()
        {
            // Resets the ASIC tree, then the FPGA tree, then the board. The integer buffers are
            // not touched, so setVarToConfigBuffer has to run afterwards to carry the defaults
            // into them.
            m_asics.setDefault();
            m_fpga.setDefault();
            m_board.setDefault();
        }

        /// <summary>
        /// Write entire DAQconfig to a file
        /// </summary>
        /// <param name="x_file"></param>
        public void writeToFile(string x_file)
        {
            // EndsWith(".json") is case-sensitive, so a name ending in ".JSON", or any other
            // ending, is written as XML.
            UFE_ConfigSerialization.FileFormat l_fileFormat = x_file.EndsWith(".json")
                ? UFE_ConfigSerialization.FileFormat.JSON
                : UFE_ConfigSerialization.FileFormat.XML;
            UFE_ConfigSerialization.WriteToFile(this, x_file, l_fileFormat);
        }

        /// <summary>
        /// Read the configuration from file x_fileImport.
        /// </summary>
        /// <param name="x_file">File to read</param>
        /// <param name="x_configMigrated"></param>
        /// <returns></returns>
        public string readFromFile(string x_file, out bool x_configMigrated)
        {
            UFE_ConfigSerialization.FileFormat l_fileFormat = x_file.EndsWith(".json")
                ? UFE_ConfigSerialization.FileFormat.JSON
                : UFE_ConfigSerialization.FileFormat.XML;
            // The format is picked with the same case-sensitive ".json" test as writeToFile, so a
            // file reads back in the format it was written in only if its name keeps that ending.
            // The returned string and x_configMigrated come straight from ReadFromFile.
            return UFE_ConfigSerialization.ReadFromFile(this, x_file, l_fileFormat, out x_configMigrated);
        }

        /// <summary> Copy the entire FEBConfig (all asics) </summary>                      
        public void copy(AFE_FEBconfig x_src)
        {
            // Copies the three trees in turn. x_src must be non-null, or reading x_src.m_asics
            // throws NullReferenceException. The integer buffers are not copied and keep their old
            // contents until setVarToConfigBuffer runs.
            m_asics.copy(x_src.m_asics);
            m_fpga.copy(x_src.m_fpga);
            m_board.copy(x_src.m_board);
        }

        /// <summary>
        /// Compare the variables of 2 FEB configurations
        /// </summary>
        /// <param name="x_src"></param>
        public void compare(ref AFE_FEBconfig x_src)
        {
            // Compares the ASIC and FPGA trees; the board is not compared. x_src is passed by ref
            // but never reassigned here.
            m_asics.compare(x_src.m_asics);
            m_fpga.compare(x_src.m_fpga);
        }

        /// <summary> Updates the FEBconfig buffers from the variables </summary>
        public void setVarToConfigBuffer()
        {
            // For each ASIC, setAllToBitArray first writes the variables into its bit array, and
            // CopyTo then packs that array into the int buffer, 32 bits per word, with bit 0 in
            // the lowest bit of word 0. Swapping the two steps would copy stale bits.
            for (byte l_asic = 0; l_asic < m_asics.m_list.Count; l_asic++)
            {
                m_asics.getAsic(l_asic).setAllToBitArray();
                // For a 1144-bit array CopyTo writes 36 words, exactly filling the 36-word buffer.
                m_asics.getAsic(l_asic).BitArray.CopyTo(m_asicsConfigBuffer[l_asic], 0);
            }

            // Same order for the FPGA: variables into the bit array first, then the copy.
            m_fpga.setAllToBitArray();
            // A 602-bit array fills 19 words. The other 17 words of the 36-word buffer keep what
            // they held, which is zero in a newly allocated array.
            m_fpga.BitArray.CopyTo(m_fpgaConfigBuffer, 0);
        }

        /// <summary> Updates the configuration variables representations from the buffers </summary>
        public void getVarFromConfigBuffer()
        {
            // Reverses setVarToConfigBuffer. Each int buffer is wrapped in a new BitArray that
            // reads 32 bits per word in the same bit order CopyTo wrote, and each tree then reads
            // its variables back from it.
            BitArray l_bitArray;
            for (byte l_asic = 0; l_asic < m_asics.m_list.Count; l_asic++)
            {
                // A 36-word buffer becomes a 1152-bit array, longer than the 1144 bits the ASIC
                // uses. The extra trailing bits are carried along.
                l_bitArray = new BitArray(m_asicsConfigBuffer[l_asic]);
                m_asics.getAsic(l_asic).setAllFromBitArray(l_bitArray);
            }

            // This FPGA array is also 1152 bits, although only bits 0..601 hold FPGA variables.
            l_bitArray = new BitArray(m_fpgaConfigBuffer);
            m_fpga.setAllFromBitArray(l_bitArray);
        }
    }
}
