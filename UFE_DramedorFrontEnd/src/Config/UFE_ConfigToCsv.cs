/*
 * Exports the bit layout of a configuration subtree to a CSV file. ListAllVariables flattens the
 * subtree into Variable objects, and WriteMemoryLayout sorts them by BitArrayIndex and writes one
 * row per variable. Before each row it compares the start index with the furthest end reached so
 * far and inserts a Gap or Overlap marker row, so holes and collisions in the layout show up in
 * the file.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;


namespace UFE_DramedorFrontEnd.Config
{
    using File = System.IO.File;
    public static class UFE_ConfigToCsv
    {
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static void WriteMemoryLayout(string x_csvFilename, Base x_baseCfg, string x_csvSeparator = ";")
        {
            // A null name and a blank name are rejected separately, giving the two exception types
            // documented above.
            if (x_csvFilename == null)
                throw new ArgumentNullException(nameof(x_csvFilename));
            if (string.IsNullOrWhiteSpace(x_csvFilename))
                throw new ArgumentException(nameof(x_csvFilename));
            if (x_baseCfg == null)
                throw new ArgumentNullException(nameof(x_baseCfg));
            if (x_csvSeparator == null)
                throw new ArgumentNullException(nameof(x_csvSeparator));

            // List all variables
            List<Variable> l_allVarList = new List<Variable>();
            ListAllVariables(x_baseCfg, l_allVarList);

            // File.CreateText creates or overwrites the file as UTF-8, and the using block
            // disposes the writer even if a row throws.
            using (StreamWriter writer = File.CreateText(x_csvFilename))
            {
                // Write header
                writer.WriteLine($"Order{x_csvSeparator}Check{x_csvSeparator}Start Index{x_csvSeparator}Next Index{x_csvSeparator}Tree Name{x_csvSeparator}Name{x_csvSeparator}Bit Size{x_csvSeparator}Min{x_csvSeparator}Max{x_csvSeparator}MSB First{x_csvSeparator}Active Low{x_csvSeparator}Default");
                StringBuilder l_sb = new StringBuilder();
                int l_previousEnd = 0; // 'Bit Arrray Index' of the previous variable + its bit size
                // Marker rows also take an order number, so Order counts every row after the
                // header, not only the variables.
                int l_orderIndex = 0;
                // The gap and overlap tests depend on this ascending order. Variables that share a
                // start index keep their list order, because OrderBy is stable.
                foreach (Variable var in l_allVarList.OrderBy(l_var => l_var.BitArrayIndex))
                {
                    // Trace: A at bit 0 with 8 bits sets the end to 8. B at 10 with 4 bits is past
                    // 8, so a Gap row precedes it and the end becomes 14. C at 12 is below 14, so
                    // an Overlap row precedes it.
                    if (var.BitArrayIndex < l_previousEnd)
                    {
                        // Overlap
                        l_sb.Clear();
                        l_sb.Append(l_orderIndex);
                        l_sb.Append(x_csvSeparator);
                        l_sb.Append("Overlap");
                        writer.WriteLine(l_sb);
                        l_orderIndex++;
                    }
                    else if (var.BitArrayIndex > l_previousEnd)
                    {
                        // Gap
                        l_sb.Clear();
                        l_sb.Append(l_orderIndex);
                        l_sb.Append(x_csvSeparator);
                        l_sb.Append("Gap");
                        writer.WriteLine(l_sb);
                        l_orderIndex++;
                    }
                    l_sb.Clear();
                    l_sb.Append(l_orderIndex); // Order Index
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(""); // Check
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(var.BitArrayIndex); // Start Index
                    l_sb.Append(x_csvSeparator);
                    // The first bit after this variable, for example 10 + 4 = 14.
                    l_sb.Append( (var.BitArrayIndex + var.BitSize) ); // Next Index
                    l_sb.Append(x_csvSeparator);
                    // The leading slash and the backslash replacement write TreeName as a
                    // slash-separated path.
                    l_sb.Append("/");
                    l_sb.Append(var.TreeName.Replace('\\', '/')); // Tree Name
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(var.Name); // Name
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(var.BitSize); // Bit Size
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(var.Min); // Min
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(var.Max); // Max
                    l_sb.Append(x_csvSeparator);
                    // Flags are written as 1 when set and left empty otherwise.
                    l_sb.Append(var.BitMsbFirst ? "1" : ""); // MSB First
                    l_sb.Append(x_csvSeparator);
                    l_sb.Append(var.BitActiveLow ? "1" : ""); // Active Low
                    l_sb.Append(x_csvSeparator);
                    // Default
                    if (var.Type == Variable.VarType.Bool)
                    {
                        // A case-insensitive "true" becomes 1; any other text, or a null Default,
                        // becomes 0.
                        l_sb.Append(var.Default?.ToLowerInvariant() == "true" ? "1" : "0");
                    }
                    else if(var.Type == Variable.VarType.Enum)
                    {
                        // Enums are written as the number EnumToUInt gives for the default name.
                        l_sb.Append(var.EnumToUInt(var.Default));
                    }
                    else
                    {
                        // Other types write the default text unchanged, or an empty field when it
                        // is null.
                        l_sb.Append(var.Default ?? "");
                    }
                    writer.WriteLine(l_sb);
                    // Kept at the furthest end so far, so a short variable inside a longer one
                    // does not hide the rest of the longer range.
                    l_previousEnd = Math.Max(l_previousEnd, var.BitArrayIndex  +  var.BitSize);
                    l_orderIndex++;
                }
            }
        }


        /// <summary>
        /// Appends the variables under x_baseCfg to x_outAllVars without clearing the list. Devices
        /// recurse through m_list; structures, each structure of an array, and parameters add their
        /// m_var lists directly without descending further. Any other node type throws
        /// NotSupportedException, which stops the export before the file is created.
        /// </summary>
        private static void ListAllVariables(Base x_baseCfg, List<Variable> x_outAllVars)
        {
            if (x_baseCfg is VariableStructure)
            {
                VariableStructure l_varStructCfg = x_baseCfg as VariableStructure;
                x_outAllVars.AddRange(l_varStructCfg.m_var);
            }
            else if (x_baseCfg is VariableStructureArray)
            {
                VariableStructureArray l_varStructArrayCfg = x_baseCfg as VariableStructureArray;
                foreach(VariableStructure l_varStruct in l_varStructArrayCfg.m_array)
                {
                    x_outAllVars.AddRange(l_varStruct.m_var);
                }
            }
            else if(x_baseCfg is Device)
            {
                Device l_deviceCfg = x_baseCfg as Device;
                foreach (Base l_child in l_deviceCfg.m_list)
                {
                    ListAllVariables(l_child, x_outAllVars);
                }
            }
            else if (x_baseCfg is Param)
            {
                SetParam l_paramCfg = x_baseCfg as SetParam;
                x_outAllVars.AddRange(l_paramCfg.m_varStruct.m_var);
            }
            else
            {
                throw new NotSupportedException("Unexpected config object type");
            }
        }
    }
}
