/*
 * Holds one typed configuration value (a Byte, UInt16, UInt32, Bool or enum name) in m_obj and
 * exposes it as a string through Value, whose setter parses and range-checks every assignment and
 * throws ConfigException on bad input. Each constructor fills the fields and sets m_type (and the
 * enum type), and only then assigns the default through Value, so an invalid default stops
 * construction. That same string is what writeXML and writeJson save and what readXML and readJson
 * load back; on a failed read they fall back to Default and log the entry in shared static lists.
 * setToBitArray and setFromBitArray pack the value into, and out of, BitSize bits of a BitArray
 * starting at BitArrayIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UFE_DramedorFrontEnd.Config
{
    public class Variable
    {
        /// <summary>
        /// Empty is only the interim type during construction; every constructor replaces it or
        /// throws, so a built Variable never has it.
        /// </summary>
        public enum VarType { Empty, Bool, Byte, UInt16, UInt32, Enum, }

        public enum Graphical { Enabled, Disabled, Invisible };
        /// <summary>
        /// Only Saved is written and read back; NotSaved and AutoResetNotSaved are treated alike in
        /// this class: they are never written and are reset to Default whenever a read is
        /// requested.
        /// </summary>
        public enum BehaviorFlags { Saved, NotSaved, AutoResetNotSaved };

        /// <summary>
        /// Shared by all instances: readXML and readJson add the TreeName of each variable whose
        /// entry is missing. Nothing in this class clears these three lists, so entries build up
        /// across reads.
        /// </summary>
        public static List<string> m_xmlEntryNotFound = new List<string>();
        /// <summary>
        /// Pairs of (TreeName, name of the attribute actually found) for entries that readXML found
        /// under another name or whose value the version updater rewrote.
        /// </summary>
        public static List<System.Tuple<string, string>> m_xmlEntryMigrated = new List<System.Tuple<string, string>>();
        /// <summary>
        /// TreeName of each variable whose stored value the Value setter rejected on read and
        /// replaced with Default.
        /// </summary>
        public static List<string> m_xmlEntryError = new List<string>();

        VarType m_type;
        object m_obj;
        Base m_parent;
        string m_name;
        string m_unitName;
        uint m_min;
        uint m_max;
        UInt16 m_bitArrayIndex;
        bool m_bitMsbFirst;
        bool m_bitActiveLow;
        Graphical m_graphical;
        byte m_bitSize;
        bool m_bitArrayAbsoluteIndex;
        /// <summary>
        /// The constructors copy the caller's array into a new read-only list, so later changes to
        /// that array do not reach it; a null array stays null.
        /// </summary>
        IReadOnlyList<ushort> m_bitArrayAbsoluteIndexes;
        /// <summary>
        /// Kept as the original string. It passed the Value setter in the constructor and the
        /// limits never change afterwards, so restoring it later does not fail.
        /// </summary>
        string m_default;
        /// <summary>
        /// Set only by the enum constructor; the name lookups in EnumToUInt and EnumToStr depend on
        /// it.
        /// </summary>
        Type m_enumType;
        bool m_changeNotify;
        BehaviorFlags m_behavior;

        // Constructor for byte/uint16/uint32
        public Variable(
            Base x_parent,
            VarType x_type,
            string x_name,
            UInt32 x_min,
            UInt32 x_max,
            byte x_bitSize,
            string x_default,
            UInt16 x_bitArrayIndex,
            bool x_bitMsbFirst = false,
            bool x_bitActiveLow = false,
            bool x_bitArrayAbsoluteIndex = false,
            UInt16[] x_bitArrayAbsoluteIndexes = null,
            Graphical x_graphical = Graphical.Enabled,
            bool x_changeNotify = true,
            BehaviorFlags x_behavior = BehaviorFlags.Saved,
            UFE_VersionUpdater x_versionUpdater = null)
        {
            // m_parent is assigned first because TreeName, used in every construction error
            // message, reads it.
            m_parent = x_parent;
            m_name = x_name;
            m_unitName = "";
            m_min = x_min;
            m_max = x_max;
            m_bitArrayIndex = x_bitArrayIndex;
            m_bitSize = x_bitSize;
            m_bitMsbFirst = x_bitMsbFirst;
            m_bitActiveLow = x_bitActiveLow;
            m_bitArrayAbsoluteIndex = x_bitArrayAbsoluteIndex;
            m_bitArrayAbsoluteIndexes = x_bitArrayAbsoluteIndexes?.ToList().AsReadOnly();
            m_type = VarType.Empty;
            m_enumType = null;
            m_graphical = x_graphical;
            m_changeNotify = x_changeNotify;
            m_behavior = x_behavior;
            VersionUpdater = x_versionUpdater;

            // The switch validates the bit layout before storing the type. m_type must be set
            // before Value is assigned below, since the setter dispatches on it and throws for
            // Empty.
            switch (x_type)
            {
                case VarType.UInt32:
                    // bitSize 32 is let through but skips the max test below: a uint shift by 32
                    // uses only the low five bits of the count and gives 1, not 2^32, so every
                    // UInt32 max fits 32 bits.
                    if (m_bitSize > 32)
                        throw new ConfigException($"Wrong variable bit size (bitSize>32 for UInt32) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    // max must fit in the field: for bitSize 4, max may go up to 15.
                    if (m_bitSize < 32 && x_max >= ((uint)1 << m_bitSize))
                        throw new ConfigException($"Wrong variable bit size (max > 2^bitSize) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    // Value = x_default below overwrites m_obj with the parsed default of the
                    // requested type.
                    m_obj = Activator.CreateInstance(TypeCode.UInt32.GetType());
                    m_type = x_type;
                    break;
                case VarType.UInt16:
                    if (m_bitSize > 16)
                        throw new ConfigException($"Wrong variable bit size (bitSize>16 for UInt16) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    // bitSize is at most 16 here, so the shift is exact: bitSize 8 allows max up
                    // to 255, and bitSize 0 allows only max 0.
                    if (x_max >= ((uint)1 << m_bitSize))
                        throw new ConfigException($"Wrong variable bit size (max > 2^bitSize) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    m_obj = Activator.CreateInstance(TypeCode.UInt16.GetType());
                    m_type = x_type;
                    break;
                case VarType.Byte:
                    if (m_bitSize > 8)
                        throw new ConfigException($"Wrong variable bit size (bitSize>8 for Byte) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    if (x_max >= ((uint)1 << m_bitSize))
                        throw new ConfigException($"Wrong variable bit size (max > 2^bitSize) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    m_obj = Activator.CreateInstance(TypeCode.Byte.GetType());
                    m_type = x_type;
                    break;
                default:
                    throw new ConfigException($"Wrong variable type construction error for '{TreeName}' (req={x_type})");
            }
            // Assigning through the setter parses and range-checks the default; a bad default
            // throws ConfigException and no Variable is built. m_default is stored only after that
            // succeeds.
            Value = x_default;
            m_default = x_default;
        }

        // Constructor for bool
        public Variable(
            Base x_parent,
            VarType x_type,
            string x_name,
            string x_default,
            UInt16 x_bitArrayIndex,
            bool x_bitActiveLow = false,
            bool x_bitArrayAbsoluteIndex = false,
            UInt16[] x_bitArrayAbsoluteIndexes = null,
            Graphical x_graphical = Graphical.Enabled,
            bool x_changeNotify = true,
            BehaviorFlags x_behavior = BehaviorFlags.Saved,
            UFE_VersionUpdater x_versionUpdater = null)
        {
            m_parent = x_parent;
            m_name = x_name;
            m_unitName = "";
            // The range is fixed at 0..1 over a single bit. The bool setter does no range check,
            // and setToBitArray writes 1 for True and 0 for False.
            m_min = 0;
            m_max = 1;
            m_bitSize = 1;
            m_bitArrayIndex = x_bitArrayIndex;
            m_bitMsbFirst = false;
            m_bitActiveLow = x_bitActiveLow;
            m_bitArrayAbsoluteIndex = x_bitArrayAbsoluteIndex;
            m_bitArrayAbsoluteIndexes = x_bitArrayAbsoluteIndexes?.ToList().AsReadOnly();
            m_type = VarType.Empty;
            m_enumType = null;
            m_graphical = x_graphical;
            m_changeNotify = x_changeNotify;
            m_behavior = x_behavior;
            VersionUpdater = x_versionUpdater;

            switch (x_type)
            {
                case VarType.Bool:
                    m_obj = Activator.CreateInstance(TypeCode.Boolean.GetType());
                    m_type = x_type;
                    break;
                default:
                    throw new ConfigException($"Wrong variable type construction error for '{TreeName}' (req={x_type})");
            }
            Value = x_default;
            m_default = x_default;
        }

        // Constructor for enum
        public Variable(
            Base x_parent,
            VarType x_type,
            string x_name,
            string x_default,
            Type x_enumType,
            byte x_bitSize,
            UInt16 x_bitArrayIndex,
            bool x_bitMsbFirst = false,
            bool x_bitActiveLow = false,
            bool x_bitArrayAbsoluteIndex = false,
            ushort[] x_bitArrayAbsoluteIndexes = null,
            Graphical x_graphical = Graphical.Enabled,
            bool x_changeNotify = true,
            BehaviorFlags x_behavior = BehaviorFlags.Saved,
            UFE_VersionUpdater x_versionUpdater = null)
        {
            m_parent = x_parent;
            m_name = x_name;
            m_unitName = "";
            // Min and Max stay 0 for enums; the setter limits enum values by bitSize instead.
            m_min = 0;
            m_max = 0;
            m_bitSize = x_bitSize;
            m_bitMsbFirst = x_bitMsbFirst;
            m_bitActiveLow = x_bitActiveLow;
            m_bitArrayAbsoluteIndex = x_bitArrayAbsoluteIndex;
            m_bitArrayAbsoluteIndexes = x_bitArrayAbsoluteIndexes?.ToList().AsReadOnly();
            m_bitArrayIndex = x_bitArrayIndex;
            m_type = VarType.Empty;
            m_enumType = null;
            m_graphical = x_graphical;
            m_changeNotify = x_changeNotify;
            m_behavior = x_behavior;
            VersionUpdater = x_versionUpdater;

            switch (x_type)
            {
                case VarType.Enum:
                    // Only bitSize is checked here. Which members are usable is decided on each
                    // assignment: with bitSize 2, only members whose value is 0 to 3 can be set.
                    if (m_bitSize > 16)
                        throw new ConfigException($"Wrong variable bit size (bitSize>16 for Enum) construction error for '{TreeName}' (req=2^{x_bitSize})");
                    m_obj = Activator.CreateInstance(TypeCode.String.GetType());
                    m_type = x_type;
                    // m_enumType must be stored before Value = x_default, since the enum branch of
                    // the setter looks names up in it.
                    m_enumType = x_enumType;
                    break;
                default:
                    throw new ConfigException($"Bad variable type construction error for '{TreeName}' (req={x_type})");
            }
            Value = x_default;
            m_default = x_default;
        }


        // Getter and Setter
        public String Name { get => m_name; }
        /// <summary>
        /// Joins the parent's TreeName and this name with no separator. The same string appears in
        /// error messages and is the key recorded in the static lists.
        /// </summary>
        public String TreeName { get => "" + m_parent.TreeName + m_name; }
        public VarType Type { get => m_type; }
        public Type EnumType { get => m_enumType; }

        public String UnitName
        {
            get => m_unitName;
            set => m_unitName = value;
        }

        public object ValueObj { get { return m_obj; } }
        public String Default { get { return m_default; } }
        public UInt32 Min { get { return m_min; } }
        public UInt32 Max { get { return m_max; } }
        public byte BitSize { get { return m_bitSize; } }
        public UInt16 BitArrayIndex { get { return m_bitArrayIndex; } }
        public bool BitArrayAbsoluteIndex { get { return m_bitArrayAbsoluteIndex; } }
        public IReadOnlyList<ushort> BitArrayAbsoluteIndexes { get { return m_bitArrayAbsoluteIndexes; } }
        public bool BitMsbFirst { get { return m_bitMsbFirst; } }
        public bool BitActiveLow { get { return m_bitActiveLow; } }
        public bool ChangeNotify { get { return m_changeNotify; } }
        public BehaviorFlags Behavior { get { return m_behavior; } }
        public Graphical GraphicalAspect { get { return m_graphical; } }
        public UFE_VersionUpdater VersionUpdater { get; private set; }

        // The Value to be set is given converted to string ( and not numerics) for any types.
        public String Value
        {
            // Bool values read back as "True" or "False", which writeJson and setToBitArray
            // compare against; numbers come back as decimal digits and enums as the stored member
            // name.
            get { return Convert.ToString(m_obj); }
            set
            {
                switch (m_type)
                {
                    case VarType.UInt16:
                        try
                        {
                            // Convert.ToUInt16 throws OverflowException for text outside 0..65535,
                            // such as "70000" or "-1", and FormatException for non-numeric text
                            // like "abc". The catch below turns each into a ConfigException with a
                            // matching message.
                            UInt16 newVal = Convert.ToUInt16(value);
                            // A value that parses but lies outside m_min..m_max (for example 20
                            // when max is 15) fails here, and the catch re-throws the
                            // ConfigException unchanged.
                            if (newVal < m_min || newVal > m_max)
                                throw new ConfigException($"Out of range variable set error for '{m_parent.TreeName + m_name}', (min={m_min}, max={m_max}, req={value})");
                            m_obj = newVal;
                        }
                        catch (Exception e)
                        {
                            if (e is ConfigException)
                                throw;                          // Re-throw our ConfigException
                            if (e is System.OverflowException)
                                throw new ConfigException($"Overflow variable set error for '{m_parent.TreeName + m_name}', (min={m_min}, max={m_max}, req={value})");
                            if (e is System.FormatException)
                                throw new ConfigException($"Bad variable type set error for '{m_parent.TreeName + m_name}', (type={m_type.ToString()}, req={value})");
                            // Any other failure is wrapped into a ConfigException carrying its
                            // message and stack trace.
                            throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Variable set");
                        }
                        break;

                    case VarType.UInt32:
                        try
                        {
                            // Same checks as the UInt16 branch, over 0..4294967295.
                            UInt32 newVal = Convert.ToUInt32(value);
                            if (newVal < m_min || newVal > m_max)
                                throw new ConfigException($"Out of range variable set error for '{m_parent.TreeName + m_name}', (min={m_min}, max={m_max}, req={value})");
                            m_obj = newVal;
                        }
                        catch (Exception e)
                        {
                            if (e is ConfigException)
                                throw;                          // Re-throw our ConfigException
                            if (e is System.OverflowException)
                                throw new ConfigException($"Overflow variable set error for '{m_parent.TreeName + m_name}', (min={m_min}, max={m_max}, req={value})");
                            if (e is System.FormatException)
                                throw new ConfigException($"Bad variable type set error for '{m_parent.TreeName + m_name}', (type={m_type.ToString()}, req={value})");
                            throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Variable set");
                        }
                        break;

                    case VarType.Byte:
                        try
                        {
                            // Same checks over 0..255: "256" raises OverflowException and is
                            // reported as an overflow.
                            byte newVal = Convert.ToByte(value);
                            if (newVal < m_min || newVal > m_max)
                                throw new ConfigException($"Out of range variable set error for '{m_parent.TreeName + m_name}', (min={m_min}, max={m_max}, req={value})");
                            m_obj = newVal;
                        }
                        catch (Exception e)
                        {
                            if (e is ConfigException)
                                throw;                          // Re-throw our ConfigException
                            if (e is System.OverflowException)
                                throw new ConfigException($"Overflow variable set error for '{m_parent.TreeName + m_name}', (min={m_min}, max={m_max}, req={value})");
                            if (e is System.FormatException)
                                throw new ConfigException($"Bad variable type set error for '{m_parent.TreeName + m_name}', (type={m_type.ToString()}, req={value})");
                            throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Variable set");
                        }
                        break;
                    case VarType.Bool:
                        try
                        {
                            // Convert.ToBoolean accepts "True" or "False" in any letter case, with
                            // surrounding white space; other text raises FormatException. No range
                            // applies.
                            m_obj = Convert.ToBoolean(value);
                        }
                        catch (Exception e)
                        {
                            if (e is ConfigException)
                                throw;                          // Re-throw our ConfigException
                            if (e is System.FormatException)
                                throw new ConfigException($"Bad variable type set error for '{m_parent.TreeName + m_name}', (type={m_type.ToString()}, req={value})");
                            throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Variable set");
                        }
                        break;
                    case VarType.Enum:
                        try
                        {
                            // An unknown name makes EnumToUInt return 65535, the not-found
                            // marker, which is rejected for any bitSize.
                            UInt16 newVal = EnumToUInt(value);
                            // newVal is unsigned, so the < 0 test never holds. As in the
                            // constructors, the limit is 2^bitSize.
                            if (newVal < 0 || newVal == 65535 || newVal >= ((uint)1 << m_bitSize))
                                throw new ConfigException($"Out of enum range variable set error for '{m_parent.TreeName + m_name}', req={value}");
                            // The member name, not its number, is stored, so the getter returns
                            // the name.
                            m_obj = value;
                        }
                        catch (Exception e)
                        {
                            if (e is ConfigException)
                                throw;                          // Re-throw our ConfigException
                            if (e is System.FormatException)
                                throw new ConfigException($"Bad variable type set error for '{m_parent.TreeName + m_name}', (type={m_type.ToString()}, req={value})");
                            throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Variable set");
                        }
                        break;
                    default:
                        // Reached only if m_type is Empty, which construction rules out.
                        throw new ConfigException($"Unknown variable type set error for '{m_parent.TreeName + m_name}', (type={m_type.ToString()}, req={value})");

                }
            }   //set
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively against the enum's names, then returns the
        /// value at the same index; GetEnumNames and GetEnumValues list members in the same order.
        /// An unknown name yields 65535 instead of an exception, while any other failure, such as
        /// an enum whose underlying type is not int, is re-thrown.
        /// </summary>
        public UInt16 EnumToUInt(String x_var)
        {
            UInt16 val;
            try
            {
                String[] namesArray = m_enumType.GetEnumNames();
                int indexOf = Array.IndexOf(namesArray, x_var);
                if (indexOf < 0)
                {
                    String names = String.Join(", ", namesArray);
                    throw new ConfigException($"Out of range error for '{m_name}' ({names})");
                }
                // The boxed member must be unboxed as int, its underlying type, before it is
                // narrowed to UInt16.
                val = (UInt16)(int)m_enumType.GetEnumValues().GetValue(indexOf);
            }
            catch (Exception e)
            {
                if (e is ConfigException)
                    val = 65535;
                else
                    throw e;
            }
            return val;
        }

        /// <summary>
        /// Reverse of EnumToUInt: finds the member whose int value equals x_var and returns its
        /// name. It throws ConfigException when no member matches or when the enum's values cannot
        /// be viewed as int[]. With duplicate values, the first listed member wins.
        /// </summary>
        public string EnumToStr(ushort x_var)
        {
            String[] namesArray = m_enumType.GetEnumNames();
            int[] valuesArray;
            try
            {
                valuesArray = (int[])m_enumType.GetEnumValues();
            }
            catch
            {
                throw new ConfigException($"Enum's underlying type for '{m_enumType}' is not 'int')");
            }
            // The value is widened to int: a boxed ushort is never equal to an int.
            int indexOf = Array.IndexOf(valuesArray, (int)x_var);
            if (indexOf < 0)
            {
                String names = String.Join(", ", namesArray);
                throw new ConfigException($"Out of range error for '{m_name}' ({names})");
            }
            return namesArray[indexOf];
        }

        /// <summary>
        /// Writes the variable as one attribute, mapping its name to the Value string, on the
        /// element the caller has opened; non-Saved variables write nothing.
        /// </summary>
        public void writeXML(XmlWriter x_writer)
        {
            if (m_behavior == BehaviorFlags.Saved)
                x_writer.WriteAttributeString(Name, Value);
        }

        /// <summary>
        /// Parses Value back into its native type, so numbers and booleans land in JSON as numbers
        /// and true/false rather than strings; enums stay as member names. Adds one property per
        /// Saved variable, and JObject.Add throws if that name is already present.
        /// </summary>
        public void writeJson(JObject x_jsonObj)
        {
            if (m_behavior == BehaviorFlags.Saved)
            {
                Object jsonValue;
                switch (m_type)
                {
                    case VarType.UInt16:
                        jsonValue = Convert.ToUInt16(Value);
                        break;
                    case VarType.UInt32:
                        jsonValue = Convert.ToUInt32(Value);
                        break;
                    case VarType.Byte:
                        jsonValue = Convert.ToByte(Value);
                        break;
                    case VarType.Bool:
                        jsonValue = (Value == "True" ? true : false);
                        break;
                    case VarType.Enum:
                        jsonValue = Value;
                        break;
                    default:
                        throw new ConfigException($"Unknown variable type writeJson error for '{TreeName}' (type={m_type})");
                }
                x_jsonObj.Add(new JProperty(Name, jsonValue));
            }
        }

        // readXml with eventual migration of names and data on newer version of configuration
        public void readXML(XmlNode x_node, UFE_VersionNumber x_xmlVersion)
        {
            if (m_behavior == BehaviorFlags.Saved)
            {
                try
                {
                    bool valueMigrated = false;
                    // The attribute is looked for first under the current name.
                    XmlAttribute attr = x_node.Attributes[Name];
                    // if attribute not found try to find equivalent attribute names for previous deprecated variable name (in case of migration)
                    if (attr == null && VersionUpdater != null)
                    {
                        // valueMigrated starts true only when the attribute was found through the
                        // updater rather than under Name.
                        attr = VersionUpdater.FindXMLAttribute(x_node, x_xmlVersion);
                        valueMigrated = (attr != null);
                    }
                    string xmlValue;
                    if (attr != null)
                    {
                        xmlValue = attr.Value;
                        // Version updater can migrate variables if found
                        if (VersionUpdater != null)
                        {
                            // UpdateValue may rewrite xmlValue for the file's version. Its result
                            // is OR-ed in, so a name migration already seen is kept even when the
                            // value is unchanged.
                            valueMigrated |= VersionUpdater.UpdateValue(ref xmlValue, x_xmlVersion);
                        }
                    }
                    else
                    {
                        // A missing entry is recorded under its tree name and replaced by Default,
                        // which then passes through the setter like any read value.
                        m_xmlEntryNotFound.Add(m_parent.TreeName + m_name);
                        xmlValue = Default;     // restore default
                    }
                    if (valueMigrated)
                    {
                        // attr is non-null here, since valueMigrated only becomes true when an
                        // attribute was found. The entry is logged before the value is validated,
                        // so a migrated entry with a bad value also appears in m_xmlEntryError.
                        m_xmlEntryMigrated.Add(new Tuple<String, String>(m_parent.TreeName + m_name, attr.Name));
                    }
                    // Validation happens here: a value the setter rejects lands in the catch.
                    Value = xmlValue;
                }
                catch (Exception e)
                {
                    if (e is ConfigException)
                    {
                        // A rejected value is recorded and Default restored, and readXML returns
                        // normally, so callers can go on reading the remaining entries. Other
                        // exceptions are wrapped in ConfigException.
                        m_xmlEntryError.Add(m_parent.TreeName + m_name);
                        Value = Default;       // restore default
                    }
                    else
                        throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Xml config. file read");
                }
            }
            else
                Value = Default;       // restore default
        }

        public void readJson(JObject x_jsonObject, UFE_VersionNumber x_xmlVersion)
        {
            if (m_behavior == BehaviorFlags.Saved)
            {
                try
                {
                    // A missing property is recorded and falls back to the default, as on an XML
                    // read; JSON reads get no name or value migration.
                    var token = x_jsonObject.GetValue(Name);
                    if (token == null)
                    {
                        m_xmlEntryNotFound.Add(m_parent.TreeName + m_name);
                        Value = Default;     // restore default
                    }
                    else
                        Value = token.Value<string>();
                }
                catch (Exception e)
                {
                    if (e is ConfigException)
                    {
                        m_xmlEntryError.Add(m_parent.TreeName + m_name);
                        Value = Default;       // restore default
                    }
                    else
                        throw new ConfigException(e.StackTrace + "\r\n\r\nException '" + e.Message + "' thrown by " + e.Source + " on Xml config. file read");
                }
            }
            else
                Value = Default;
        }

        /// <summary>
        /// Packs Value into BitSize bits starting at BitArrayIndex. The constructors keep Max below
        /// 2^BitSize and the setter keeps the value within Max (or, for enums, below 2^BitSize), so
        /// no set bit lies beyond BitSize. setFromBitArray reads the same layout back.
        /// </summary>
        public void setToBitArray(ref BitArray x_bitArray)
        {
            uint valToSend;
            switch (m_type)
            {
                case VarType.UInt16:
                    valToSend = Convert.ToUInt16(Value);
                    break;
                case VarType.UInt32:
                    valToSend = Convert.ToUInt32(Value);
                    break;
                case VarType.Byte:
                    valToSend = Convert.ToByte(Value);
                    break;
                case VarType.Bool:
                    valToSend = (Value == "True" ? (ushort)1 : (ushort)0);
                    break;
                case VarType.Enum:
                    // The stored name was validated on set, so this gives its number rather than
                    // 65535.
                    valToSend = EnumToUInt(Value);
                    break;
                default:
                    throw new ConfigException($"Unknown variable type setToBitArray error for '{TreeName}' (type={m_type})");
            }
            try
            {
                // Active-low inverts only the field's bits: bitSize 3 and value 5 (101) give ~5 &
                // 7 = 2 (010). 1UL is used so that bitSize 32 gives the mask 0xFFFFFFFF instead of
                // wrapping the shift.
                if (m_bitActiveLow)
                    valToSend = ~valToSend & (uint)((1UL << m_bitSize) - 1);
                // MSB-first writes the least significant bit at the highest index and moves down:
                // value 6 (110) at index 10 with bitSize 3 sets bits 10 and 11 and clears bit 12.
                // The LSB-first loop below writes bit 10 = 0, bit 11 = 1 and bit 12 = 1.
                if (m_bitMsbFirst)
                    for (int i = m_bitSize; i > 0; i--)
                    {
                        bool b = (valToSend & 1) == 1 ? true : false;
                        x_bitArray.Set(m_bitArrayIndex + i - 1, b);
                        valToSend >>= 1;
                    }
                else
                    for (int i = 0; i < m_bitSize; i++)
                    {
                        bool b = (valToSend & 1) == 1 ? true : false;
                        x_bitArray.Set(m_bitArrayIndex + i, b);
                        valToSend >>= 1;
                    }
            }
            catch (Exception e)
            {
                // An IndexOutOfRangeException is re-thrown as a ConfigException naming the
                // variable; any other exception propagates as is.
                if (e is IndexOutOfRangeException)
                    throw new ConfigException($"Out of range bit index for variable in setToBitArray for '{TreeName}', (type={m_type})");
                else
                    throw e;
            }
        }

        /// <summary>
        /// Inverse of setToBitArray with the same flags: reads BitSize bits from BitArrayIndex,
        /// undoes active-low and assigns the result through Value. The read number is therefore
        /// range-checked (or, for enums, must be a member), and a failure throws ConfigException.
        /// </summary>
        public void setFromBitArray(BitArray x_bitArray)
        {
            try
            {
                uint buf = 0;
                // MSB-first reads upward and shifts left, so the first bit read ends up most
                // significant: bits 10, 11 and 12 equal to 1, 1, 0 give 6. LSB-first reads from
                // the top index down, so the lowest index becomes the least significant bit.
                if (m_bitMsbFirst)
                    for (int i = 0; i < m_bitSize; i++)
                    {
                        buf <<= 1;
                        bool b = x_bitArray.Get(m_bitArrayIndex + i);
                        buf |= (ushort)(b ? 1 : 0);
                    }
                else
                    for (int i = m_bitSize; i > 0; i--)
                    {
                        buf <<= 1;
                        bool b = x_bitArray.Get(m_bitArrayIndex + i - 1);
                        buf |= (ushort)(b ? 1 : 0);
                    }
                if (m_bitActiveLow == true)
                    buf = ~buf & (uint)((1UL << m_bitSize) - 1);
                switch (m_type)
                {
                    case VarType.UInt16:
                        Value = buf.ToString();
                        break;
                    case VarType.UInt32:
                        Value = buf.ToString();
                        break;
                    case VarType.Byte:
                        Value = buf.ToString();
                        break;
                    case VarType.Bool:
                        // Only bit 0 counts for bool, which has a single bit.
                        Value = ((buf & 1) == 1 ? "True" : "False");
                        break;
                    case VarType.Enum:
                        Value = EnumToStr((ushort)buf);
                        break;
                    default:
                        throw new ConfigException($"Unknown variable type setToBitArray error for '{TreeName}' (type={m_type})");
                }
            }
            catch (Exception e)
            {
                if (e is IndexOutOfRangeException)
                    throw new ConfigException($"Out of range bit index for variable in setFromBitArray for '{TreeName}' (type={m_type})");
                else
                    throw e;
            }
        }

        /// <summary>
        /// Requires each of the variable's BitSize bits from BitArrayIndex to be set, and clears
        /// it; a bit found clear throws ConfigException. If the array starts all set and this runs
        /// for every variable, a bit shared by two variables is caught on the second call, and the
        /// bits left set are those no variable covers.
        /// </summary>
        public void checkAndClearBitArray(ref BitArray x_bitArray)
        {
            try
            {
                // Bits before a failing one have already been cleared when the exception is
                // thrown.
                for (int i = 0; i < m_bitSize; i++)
                {
                    if (!x_bitArray.Get(m_bitArrayIndex + i))
                        throw new ConfigException($"CheckBitArry error (bit already cleared) for '{TreeName}' (type={m_type})");
                    x_bitArray.Set(m_bitArrayIndex + i, false);
                }
            }
            catch (Exception e)
            {
                if (e is IndexOutOfRangeException)
                    throw new ConfigException($"Out of range bit index for variable in setToBitArray for '{TreeName}' (type={m_type})");
                else
                    throw e;
            }
        }
    }
}
