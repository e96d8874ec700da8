using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UFE_DramedorFrontEnd.Protocol;
using static UFE_DramedorFrontEnd.Protocol.DeviceIndexList;
using static UFE_DramedorFrontEnd.Protocol.UserSetList;

namespace UFE_DramedorFrontEnd.Config
{
    /// <summary> Class to help generate the Configuration JSON file </summary>
    public static class UFE_ConfigToJson
    {

        /// <summary> Root element type (used in the $type metadata tag, the namespace + class name) </summary>
        private const string m_dataRootTypeName = "DramedorFrontEnd.Config.DataRoot";
        /// <summary> Leaf element type for data read/write configuration parameters (used in the $type metadata tag, the namespace + class name) </summary>
        private const string m_dataVarListTypeName = "DramedorFrontEnd.Config.DataVarList";
        /// <summary> Array element type for data read/write configuration parameters (used in the $type metadata tag, the namespace + class name) </summary>
        private const string m_dataArrayTypeName = "DramedorFrontEnd.Config.DataArray";
        /// <summary> Root element type for description (static config) (used in the $type metadata tag, the namespace + class name) </summary>
        private const string m_descRootTypeName = "DramedorFrontEnd.Config.DescRoot";
        /// <summary> Array element type for description (static config) (used in the $type metadata tag, the namespace + class name) </summary>
        private const string m_descArrayTypeName = "DramedorFrontEnd.Config.DescArray";
        /// <summary> Leaf element type for description (static config) (used in the $type metadata tag, the namespace + class name) </summary>
        private const string m_descVariableTypeName = "DramedorFrontEnd.Config.DescVariable";

        /// <summary> Method to generate the JSON from a given config to save it in a file </summary>
        /// 
        /// <param name="x_config"> Config to save </param>
        /// 
        /// <returns> JSON structure representing the config </returns>
        internal static JObject CreateConfigDataJson(IDataConfig x_config)
        {
            JArray l_deviceArray = new JArray();

            foreach (Device l_dev in x_config.Devices)
            {
                // Each device appends its own JSON to this array, so the output keeps the order of
                // x_config.Devices.
                l_dev.writeJson(l_deviceArray);
            }

            JObject l_configObj = new JObject(
                new JProperty("$type", m_dataRootTypeName),
                new JProperty("Name", x_config.RootName),
                new JProperty("Version", x_config.Version.ToString()),
                new JProperty("Children", l_deviceArray));
            return l_configObj;
        }

        /// <summary> Method to generate a generic JSON array with the config values </summary>
        /// 
        /// <param name="x_name"> Name of JSON array </param>
        /// <param name="x_varList"> List of configured variables (containing the latest config values) </param>
        /// 
        /// <returns> JSON block </returns>
        internal static JObject CreateJsonObject(
            string x_name,
            IEnumerable<Variable> x_varList)
        {
            JObject l_list = new JObject();

            foreach (Variable l_v in x_varList)
            {
                l_v.writeJson(l_list);
            }


            return new JObject(
                new JProperty("$type", m_dataVarListTypeName),
                new JProperty("Name", x_name),
                new JProperty("Children", l_list)
                );
        }

        /// <summary> Method to generate a generic JSON config structure that supports multiple instances </summary>
        /// 
        /// <typeparam name="T"> Config base type (e.g. Group, Channel, etc...) </typeparam>
        /// <param name="x_name"> Name of JSON array </param>
        /// <param name="x_elemList"> List of configs to write (containing the latest values) </param>
        /// 
        /// <returns> JSON block </returns>
        internal static JObject CreateJsonObject<T>(string x_name, IEnumerable<T> x_elemList)
            where T : Base
        {
            JArray l_array = new JArray();

            foreach (T l_elem in x_elemList)
            {
                l_elem.writeJson(l_array);
            }

            return new JObject(
                new JProperty("$type", m_dataArrayTypeName),
                new JProperty("Name", x_name),
                new JProperty("Children", l_array)
                );
        }

        /// <summary> Utility function to search in the loaded JSON to find a specific array </summary>
        /// 
        /// <param name="x_name"> Name of the JSON element to search </param>
        /// <param name="x_jsonArray"> Top-level JSON array containing the serialized config objects </param>
        /// <returns> Children JSON element </returns>
        internal static JToken SearchAndReturnChildren(string x_name, JArray x_jsonArray)
        {
            // Entries that are not JObjects are skipped, so a stray value in the array cannot
            // break the cast.
            foreach (JObject l_obj in x_jsonArray.OfType<JObject>())
            {
                JToken l_nameToken, l_childrenToken;
                // The first object whose Name matches and which has a Children key wins.
                // Non-object entries are ignored, and null is returned when nothing matches.
                if (l_obj.TryGetValue("Name", out l_nameToken) &&
                    l_nameToken.Value<string>() == x_name &&
                    l_obj.TryGetValue("Children", out l_childrenToken))
                {
                    return l_childrenToken;
                }
            }
            return null;
        }

        /// <summary> Method to generate the description JSON (read-only structure) of the config </summary>
        /// <param name="x_config"> Config data to describe </param>
        ///
        /// <returns> The resulting JSON document </returns>
        public static string CreateConfigDescJson(IDataConfig x_config)
        {
            x_config = x_config ?? throw new ArgumentNullException(nameof(x_config));

            // Exactly one parentless device whose runtime class is named "Board" must exist; First
            // throws InvalidOperationException when none does. The board is written under its own
            // "Board" key, so it is left out of Children.
            Device l_boardCfg = x_config.Devices.First(l_child => (l_child.Parent == null && l_child.GetType().Name == "Board"));
            // This Select is lazy: BaseToJson runs only when the JObject below enumerates it, so
            // any exception it throws surfaces inside that constructor.
            var l_childConfigs = x_config.Devices.Where(l_child => (l_child != l_boardCfg)).Select(l_child => BaseToJson(l_child));

            JObject obj = new JObject(
                new JProperty("$type", m_descRootTypeName),
                new JProperty("Name", x_config.RootName),
                new JProperty("Version", x_config.Version.ToString()),
                new JProperty("DeviceMemorySize", x_config.DeviceMemorySize),
                new JProperty("MinFpgaVersion", x_config.MinFpgaVersion.ToString()),
                new JProperty("HardwareVIds", x_config.HardwareVIds.Identifiers.Select(
                    l_f => VersionIdentifierToJson(l_f))),
                new JProperty("FirmwareVIds", x_config.FirmwareVIds.Identifiers.Select(
                    l_f => VersionIdentifierToJson(l_f, true))),
                new JProperty("UserSetCommands", UserSetList.GlobalList.Commands.Select(
                    l_u => new JObject(
                        new JProperty("Index", (int)l_u.Index),
                        new JProperty("Name", l_u.Name)))),
                new JProperty("Board", CreateJsonForBoard(l_boardCfg)),
                new JProperty("Children", l_childConfigs));

            // The root is serialized to an indented string here, whereas CreateConfigDataJson
            // returns the JObject to its caller.
            return JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary> Utility function to convert a VersionIdentifier object to the JSON structure </summary>
        /// <param name="x_versionIdentifier"> Version data with which to create the JSON </param>
        /// <param name="x_hasMajorMinorId"> Whether to save it as a MajorMinor version or as just a regular Id </param>
        ///
        /// <returns> The resulting JSON entry </returns>
        private static JObject VersionIdentifierToJson(UFE_VersionIdentifierList.VersionIdentifier x_versionIdentifier, bool x_hasMajorMinorId = false)
        {
            if (x_hasMajorMinorId)
            {
                return new JObject(
                        new JProperty("MajorId", x_versionIdentifier.MajorId),
                        new JProperty("MinorId", x_versionIdentifier.MinorId),
                        new JProperty("ShortName", x_versionIdentifier.ShortName),
                        new JProperty("FriendlyName", x_versionIdentifier.FriendlyName));
            }
            
            return new JObject(
                        new JProperty("Id", x_versionIdentifier.Id),
                        new JProperty("ShortName", x_versionIdentifier.ShortName),
                        new JProperty("FriendlyName", x_versionIdentifier.FriendlyName));
        }

        /// <summary> Utility function to parse the Board config </summary>
        /// <param name="x_boardCfg"> Board config data to serialize </param>
        ///
        /// <returns> The resulting JSON structure </returns>
        private static JObject CreateJsonForBoard(Device x_boardCfg)
        {
            return new JObject(
                new JProperty("DirectParameters", CreateJsonForBoardParams(x_boardCfg, "DirectParam")),
                new JProperty("DataReadoutParameters", CreateJsonForBoardParams(x_boardCfg, "DataReadoutParam")),
                new JProperty("StatusParameters", CreateJsonForBoardParams(x_boardCfg, "StatusParam")));
        }

        /// <summary> Utility function to parse the Board config </summary>
        /// <param name="x_boardCfg"> Board config data to configure </param>
        /// <param name="x_paramType"> Param to serialize </param>
        ///
        /// <returns> The JSON object </returns>
        private static JObject CreateJsonForBoardParams(Device x_boardCfg, string x_paramType)
        {
            // Takes the first public field of the board whose declared type is named x_paramType
            // and casts its value to Param. If no field matches, First throws; a null field value
            // leads to a NullReferenceException on m_varStruct.
            Param l_param = (Param)x_boardCfg.GetType().GetFields().First(f => f.FieldType.Name == x_paramType).GetValue(x_boardCfg);
            return new JObject(
                new JProperty("Parameters",
                    l_param.m_varStruct.m_var.Select(l_var => CreateJsonConfigVariable(l_var)))
                );
        }

        /// <summary> Take a config object (list, table, struct, variable) and converts it to a JSON structure that can be parsed by the UI </summary>
        /// 
        /// <param name="x_baseCfg"> Base config object to convert </param>
        /// <param name="x_numInstances"> If it's an instance of a list, indicate how many </param>
        /// <param name="x_secondInstance"> (Lists of instances) Second instance object to compare </param>
        /// 
        /// <returns> The resulting JSON structure </returns>
        private static JObject BaseToJson(Base x_baseCfg, int x_numInstances = 0, VariableStructure x_secondInstance = null)
        {
            IEnumerable<JObject> l_children = null;
            if (x_baseCfg is VariableStructure)
            {
                VariableStructure l_varStruct = x_baseCfg as VariableStructure;
                l_children = l_varStruct.m_var.Select((v, i) =>
                {
                    int l_bitIncrement = 0; // Check if there's bit increment between two instances of the same structure
                    if (x_secondInstance != null)
                    {
                        // The increment is the difference in bit position between the same
                        // variable in instance 1 and instance 0. For example, indexes 8 and 24
                        // give 16. This assumes both instances list their variables in the same
                        // order and count.
                        l_bitIncrement = x_secondInstance.m_var[i].BitArrayIndex - v.BitArrayIndex;
                    }

                    return CreateJsonConfigVariable(v, l_bitIncrement);
                });
            }
            else if (x_baseCfg is VariableStructureArray)
            {
                VariableStructureArray l_varStructArray = x_baseCfg as VariableStructureArray;
                l_children = BaseListToJson(l_varStructArray.m_array);
            }
            else if (x_baseCfg is Device)
            {
                Device l_device = x_baseCfg as Device;
                l_children = BaseListToJson(l_device.m_list);
            }
            else if (x_baseCfg is Param)
            {
                Param l_param = x_baseCfg as Param;
                l_children = l_param.m_varStruct.m_var.Select(l_v => CreateJsonConfigVariable(l_v));
            }
            else
            {
                throw new NotSupportedException("Unexpected config object type");
            }

            return CreateJsonConfigArray(x_baseCfg, l_children, x_numInstances);
        }

        /// <summary> Method to convert a list of configuration parameters to JSON structures </summary>
        /// 
        /// <param name="x_list"> List of configuration parameters </param>
        /// 
        /// <returns> The JSON structure </returns>
        private static List<JObject> BaseListToJson(IReadOnlyList<Base> x_list)
        {
            List<JObject> l_jsonList = new List<JObject>();

            // UsbParam elements are never written to the description, neither alone nor as part of
            // a group.
            foreach (Base l_elem in x_list.Where(b => !(b is UsbParam)))
            {
                // Instances are grouped by exact runtime type, so subclasses are never grouped
                // with their base type. Only the first instance of each group is written, with the
                // group size as NumInstances. For example, five Channel objects give one entry
                // with NumInstances = 5.
                var l_instances = x_list.Where(e => e.GetType() == l_elem.GetType()).ToArray();
                int l_totalInstances = l_instances.Length; // Check the nb of instances of the same type

                // Later instances of a group are skipped here; the first one stands for the whole
                // group.
                if (l_totalInstances == 1 || Array.IndexOf(l_instances, l_elem) == 0)
                {
                    VariableStructure l_secondInstance = null;
                    if (l_totalInstances > 1)
                    {
                        // The second instance is passed only so that per-variable bit increments
                        // can be derived. If it is not a VariableStructure, this is null and no
                        // increment is written.
                        l_secondInstance = l_instances[1] as VariableStructure;
                    }

                    JObject l_json = BaseToJson(l_elem, l_totalInstances, l_secondInstance);

                    l_jsonList.Add(l_json);
                }
            }

            return l_jsonList;
        }

        /// <summary> Create a JSON structure with all the properties of a configuration array / list </summary>
        /// 
        /// <param name="x_baseCfg"> Config object </param>
        /// <param name="x_elements"> Elements of the array to add in the JSON structure </param>
        /// <param name="x_numInstances"> Number of instances of the same array in the configuration </param>
        /// 
        /// <returns> The JSON structure </returns>
        private static JObject CreateJsonConfigArray(Base x_baseCfg, IEnumerable<JObject> x_elements, int x_numInstances = 1)
        {
            // The mode defaults to ReadWrite. SetParam gives Write and GetParam gives Read; the
            // subclass checks come first, so a type deriving from both would be written as Write.
            DataMode l_mode = DataMode.ReadWrite;
            if (x_baseCfg is SetParam)
            {
                l_mode = DataMode.Write;
            }
            else if (x_baseCfg is GetParam)
            {
                l_mode = DataMode.Read;
            }

            Device l_device = x_baseCfg as Device;
            DeviceIndex[] l_devIndexes = null;
            bool l_bitArrayMsbFirst = false;
            if (l_device != null)
            {
                l_bitArrayMsbFirst = l_device.BitArrayMsbFirst;
                if (l_device.DeviceIndex != null)
                {
                    if (x_numInstances <= 1)
                    {
                        l_devIndexes = new[] { l_device.DeviceIndex };
                    }
                    else
                    {
                        // With several instances, every sibling of the same type contributes its
                        // DeviceIndex, in list order. The parent must be a Device, otherwise the
                        // cast gives null and m_list throws.
                        l_devIndexes = (l_device.Parent as Device).m_list.OfType<Device>()
                            .Where(d => d.GetType() == l_device.GetType())
                            .Select(d => d.DeviceIndex)
                            .ToArray();
                    }
                }
            }

            string l_name = x_baseCfg.Name;
            if (string.IsNullOrWhiteSpace(l_name))
            {
                throw new InvalidOperationException("Base config object has no name");
            }

            // Names of grouped instances must end in '0', such as "Channel0". That digit is
            // removed so the description names the group "Channel". Note that "Channel10" would
            // also pass this check.
            if (x_numInstances > 1)
            {
                if (l_name.Last() != '0')
                {
                    throw new InvalidOperationException("The first config object of list of instances of the same Base class doesn't have its name ending with the number 0");
                }
                l_name = l_name.Substring(0, l_name.Length - 1);
            }

            JObject l_descArray = new JObject(
                new JProperty("$type", m_descArrayTypeName),
                new JProperty("Name", l_name),
                new JProperty("Mode", l_mode.ToString()));

            JObject l_json = new JObject();
            if (l_devIndexes != null && l_devIndexes.Length > 0)
            {
                var l_indexObjects = l_devIndexes.Select(l_devIndex =>
                {
                    return new JObject(
                        new JProperty("Index", l_devIndex.Index),
                        new JProperty("ArgLength", l_devIndex.ArgLen));
                });

                l_json.Add(new JProperty("DeviceIndexes", l_indexObjects));
            }
            if (l_bitArrayMsbFirst)
            {
                l_json.Add(new JProperty("MsbFirst", l_bitArrayMsbFirst));
            }

            if (x_numInstances > 1)
            {
                l_descArray.Add(new JProperty("NumInstances", x_numInstances));
                // More than 10 instances sets GroupedByChild in the memory layout. More than 15
                // switches the Gui hint to a 32-column self layout, and that check takes priority
                // over the children column hint.
                if (x_numInstances > 10)
                {
                    l_json.Add(new JProperty("GroupedByChild", true));
                }
            }

            // MemoryLayout is added only when it holds at least one key, which keeps plain arrays
            // free of an empty object.
            if (l_json.Count > 0)
            {
                l_descArray.Add("MemoryLayout", l_json);
            }

            // User Set Data
            if (l_device != null && l_device.UserSetParams != null)
            {
                JObject l_usrSet = new JObject();
                l_usrSet.Add(new JProperty("UserSetCmd", l_device.UserSetParams.UserSetCmd.ToString()));
                l_usrSet.Add(new JProperty("NbAddrBits", l_device.UserSetParams.NbAddrBits.ToString()));
                l_usrSet.Add(new JProperty("NbDataWord", l_device.UserSetParams.NbDataWord.ToString()));
                l_descArray.Add(new JProperty("UserSetParams", l_usrSet));
            }

            JObject l_guiAdditional = null;

            if (x_numInstances > 15)
            {
                l_guiAdditional = new JObject(new JProperty("SelfNumColumns", 32));
            }
            else if (x_baseCfg is VariableStructure || x_baseCfg is Param)
            {
                l_guiAdditional = new JObject(new JProperty("ChildrenNumColumns", 4));
            }

            // Any element that carries device indexes is flagged as a Gui root, even when no
            // column hint was set.
            if (l_devIndexes != null && l_devIndexes.Length > 0)
            {
                if (l_guiAdditional == null)
                {
                    l_guiAdditional = new JObject();
                }
                l_guiAdditional.Add("IsRoot", true);
            }

            if (l_guiAdditional != null)
            {
                l_descArray.Add("Gui", l_guiAdditional);
            }

            AddVersionUpdateToJson(l_descArray, x_baseCfg.VersionUpdater);

            l_descArray.Add(new JProperty("Children", x_elements));

            return l_descArray;
        }

        /// <summary> Create the JSON structure for variable entries </summary>
        /// 
        /// <param name="x_var"> Variable config to write </param>
        /// <param name="x_bitIncrement"> If it's in an array by instance, indicate how much do the bits increase with each instance </param>
        /// 
        /// <returns> The resulting JSON structure </returns>
        private static JObject CreateJsonConfigVariable(Variable x_var, int x_bitIncrement = 0)
        {
            JObject l_descVar = new JObject(
                    new JProperty("$type", m_descVariableTypeName),
                    new JProperty("Name", x_var.Name),
                    new JProperty("Type", x_var.Type.ToString()),
                    new JProperty("Default", x_var.ValueObj),
                    new JProperty("Min", x_var.Min),
                    new JProperty("Max", x_var.Max),
                    new JProperty("BitSize", x_var.BitSize)
                );

            JObject l_json = new JObject();
            // A variable either has one starting index, optionally absolute, or an explicit list
            // of absolute indexes, never both. With the list, Increment does not apply.
            if (x_var.BitArrayAbsoluteIndexes == null)
            {
                l_json.Add(new JProperty("Index", x_var.BitArrayIndex));
                if (x_var.BitArrayAbsoluteIndex)
                {
                    l_json.Add("Absolute", true);
                }

                // Zero means no increment. An increment equal to BitSize is the implied default
                // for packed instances and is left out. For example, an 8-bit variable with an
                // increment of 8 writes nothing, while an increment of 16 writes 16.
                if (x_bitIncrement != 0)
                {
                    // By default there is no increment, no value would be specified
                    // And also if the increment equals the bit size, so no need to additionally specify it.
                    if (!(x_bitIncrement == x_var.BitSize))
                    {
                        l_json.Add("Increment", x_bitIncrement);
                    }
                }
            }
            else
            {
                l_json.Add(new JProperty("AbsoluteIndexes", x_var.BitArrayAbsoluteIndexes));
            }
            if (x_var.BitMsbFirst)
            {
                l_json.Add("MsbFirst", true);
            }

            l_descVar.Add("MemoryLayout", l_json);

            if (x_var.BitActiveLow)
            {
                l_descVar.Add("BitActiveLow", true);
            }

            if (!string.IsNullOrWhiteSpace(x_var.UnitName))
            {
                l_descVar.Add("UnitName", x_var.UnitName);
            }

            if (x_var.Behavior != Variable.BehaviorFlags.Saved)
            {
                l_descVar.Add("Behavior", x_var.Behavior.ToString());
            }

            if (x_var.GraphicalAspect != Variable.Graphical.Enabled)
            {
                JObject l_obj = new JObject(new JProperty("Graphical", x_var.GraphicalAspect.ToString()));
                l_descVar.Add("Gui", l_obj);
            }

            if (x_var.Type == Variable.VarType.Enum)
            {
                JObject l_enumList = new JObject();
                // Names and values are paired by position. GetEnumNames and Enum.GetValues both
                // sort by underlying value, so the pairs line up. Enum variables need a non-null
                // EnumType.
                string[] l_enumNames = x_var.EnumType.GetEnumNames();
                Array l_enumValues = Enum.GetValues(x_var.EnumType);
                for (int i = 0; i < l_enumNames.Length; ++i)
                {
                    l_enumList.Add(new JProperty(l_enumNames[i], l_enumValues.GetValue(i)));
                }

                l_descVar.Add(new JProperty("EnumValues", l_enumList));
            }

            AddVersionUpdateToJson(l_descVar, x_var.VersionUpdater);

            return l_descVar;
        }

        /// <summary> Add Version Updater data to the JSON </summary>
        /// <param name="x_jObj"> Object where to add the data to </param>
        /// <param name="x_versionUpdater"> Version data object containing the data to save </param>
        private static void AddVersionUpdateToJson(JObject x_jObj, UFE_VersionUpdater x_versionUpdater)
        {
            // Versioning is written only when at least one change exists. Each entry carries only
            // the fields that change actually has.
            if (x_versionUpdater != null && x_versionUpdater.VersionChanges.Count > 0)
            {
                JArray l_jArray = new JArray();
                foreach (UFE_VersionChange l_change in x_versionUpdater.VersionChanges)
                {
                    JObject l_versionChange = new JObject(new JProperty("Version", l_change.ConfigVersion.ToString()));
                    if (l_change.HasPreviousName)
                    {
                        l_versionChange.Add(new JProperty("PreviousName", l_change.PreviousName));
                    }
                    if (l_change.HasPreviousParent)
                    {
                        l_versionChange.Add(new JProperty("PreviousParent", l_change.PreviousParent));
                    }
                    if (l_change.HasConversionFormula)
                    {
                        l_versionChange.Add(new JProperty("ConversionFormula", l_change.ConversionFormula));
                    }
                    l_jArray.Add(l_versionChange);
                }
                x_jObj.Add(new JProperty("Versioning", l_jArray));
            }
        }

        /// <summary> Enumeration of how a given register can be accessed </summary>
        private enum DataMode
        {
            /// <summary> Both Read/Write access </summary>
            ReadWrite = 0,

            /// <summary> Read-only </summary>
            Read = 1,

            /// <summary> Write-only </summary>
            Write = 2
        }
    }
}
