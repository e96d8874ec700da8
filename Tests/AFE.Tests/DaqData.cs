using System;
using System.Collections.Generic;
using System.IO;

namespace AFE.Tests
{
    /// <summary>
    /// Builds .daq files: spills of triggers, each with a rising and a falling time word and a
    /// ComputeHG amplitude word per hit channel (amplitude 1000 + 10 x channel, pulse 100 + channel).
    /// </summary>
    public static class DaqData
    {
        public static uint Word(uint x_id, int x_channel, int x_hitId, int x_tag, int x_code, int x_value)
        {
            return (x_id << 28) | ((uint)x_channel << 21) | ((uint)x_hitId << 18) | ((uint)x_tag << 16) | ((uint)x_code << 12) | (uint)x_value;
        }

        public static byte[] Spills(int x_spills, int x_triggers, params int[] x_channels)
        {
            var l_words = new List<uint>();
            for (int s = 0; s < x_spills; s++)
            {
                l_words.Add((uint)s);                                   // spill header, tag s
                for (int t = 0; t < x_triggers; t++)
                {
                    l_words.Add((1u << 28) | (uint)t);                  // trigger header
                    foreach (int c in x_channels)
                    {
                        l_words.Add(Word(2, c, t % 8, 1, 0, 50));       // rising edge at 50
                        l_words.Add(Word(2, c, t % 8, 1, 8, 150 + c));   // falling edge (bit 15) at 150 + channel
                        l_words.Add(Word(3, c, t % 8, 1, 0, 1000 + 10 * c));
                    }
                    l_words.Add((4u << 28) | (uint)t);
                    l_words.Add((5u << 28) | 1234u);
                }
                l_words.Add((6u << 28) | (uint)s);
                l_words.Add((7u << 28) | 99u);
            }
            var l_bytes = new byte[4 * l_words.Count];
            Buffer.BlockCopy(l_words.ToArray(), 0, l_bytes, 0, l_bytes.Length);
            return l_bytes;
        }

        public static string Write(string x_dir, string x_name, byte[] x_bytes)
        {
            string l_file = Path.Combine(x_dir, x_name);
            File.WriteAllBytes(l_file, x_bytes);
            return l_file;
        }
    }
}
