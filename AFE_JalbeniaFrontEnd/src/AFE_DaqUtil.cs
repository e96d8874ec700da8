/*
 * Converts a binary DAQ file of 32-bit words either into a decoded CSV listing or into per-channel
 * histograms of amplitudes or hit times, which are then written as CSV. Each start method records
 * the run settings in properties, binds an output sink (an external one set through
 * ExtWrite/ExtClose, or a file it creates itself) and runs the matching process method inline or
 * on a background thread. Each process method reads words until end of file, a failure or the
 * requested count, updating ProgressValue as it goes. It then closes the sink when one is bound
 * and reports through the end callback, with an empty string on success or an error text.
 * Histograms, per-channel counts and bin errors stay in public arrays after a histogram run, and
 * writeErrors can dump the time-pairing errors into two extra CSV files.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using UFE_DramedorFrontEnd.Protocol;
using System.Collections.Generic;

namespace AFE_JalbeniaFrontEnd.src
{
    /// <summary>
    /// Handles one conversion at a time. The histogram arrays are sized once in the constructor,
    /// and each histogram run clears and refills them, so their contents belong to the latest
    /// histogram run.
    /// </summary>
    internal class AFE_DaqUtil
    {

        /// <summary>
        /// Amplitude kinds. The first seven values, in order 0 to 6, match the 4-bit amplitude code
        /// in bits 12-15 of a HitAmplitude word, which lets processAmplitudeHisto cast that field
        /// straight to this enum. None marks a run that does not filter on amplitude.
        /// </summary>
        public enum AmplitudeId { ComputeHG, ComputeLG, CompareHG, CompareLG, BaselineHG, BaselineLG, CompareTempHV, Error, None };
        /// <summary>
        /// Kinds of time-pairing error counted per channel in BinErrors. NB is the number of kinds
        /// (4); it sizes each channel's row, and writeErrors prints one row per kind.
        /// </summary>
        public enum BinErrorType { RISING_AFTER_RISING, FALLING_AFTER_FALLING, WRONG_TAG_ID, WRONG_HIT_ID, NB};
        /// <summary>
        /// CSV column order. Each decoded word fills a string array indexed by these values.
        /// NbColumns is only a count and is left out of the header and the rows, which gives 17
        /// columns.
        /// </summary>
        protected enum Columns
        {
            WordId, SpillTag, BoardId, SId, SpillTime, Temp, HR, GtrigTag, GtrigTime, Channel, HitTag, HitId, HitEdge, HitTime, AmplitudeId, Amplitude, HexWord, NbColumns
        };
        /// <summary>
        /// RisingEdge (0) and FallingEdge (1) equal edge bit 15 of a HitTime word, so the time
        /// histogram compares that bit with the selected value directly. TimeDiff selects
        /// rising-to-falling pairing instead.
        /// </summary>
        public enum EdgeType { RisingEdge, FallingEdge, TimeDiff, None };
        /// <summary>
        /// Word kinds compared with the result of Mask.getWordId. Values 0 to 7 are consecutive and
        /// Special is 15, so ids 8 to 14 fall through to the numeric default in the CSV decoder.
        /// </summary>
        protected enum WordId { SpillHeader, GtrigHeader, HitTime, HitAmplitude, GtrigTrailer1, GtrigTrailer2, SpillTrailer1, SpillTrailer2, Special = 15 };

        /// <summary>
        /// Worker of the current asynchronous run; non-null means a run is active. Each process
        /// method sets it back to null when it finishes, including after a synchronous run, where
        /// it was never set.
        /// </summary>
        private Thread m_tProcess = null;
        /// <summary>
        /// Completion callback. It receives an empty string on success or an error description.
        /// </summary>
        private Action<string> m_end = null;
        /// <summary>
        /// Maximum number of 32-bit words to read; 0 means read until end of file.
        /// </summary>
        private ulong m_nbWordToRead;
        /// <summary>
        /// Output line sink: either the external one from ExtWrite or the private write method
        /// bound to m_writer.
        /// </summary>
        private Action<string> m_write = null;
        /// <summary>
        /// Called once after processing to release the sink. It can stay null in histogram runs
        /// with DataHistoOnly set.
        /// </summary>
        private Action m_close = null;

        /// <summary>
        /// While an external sink is set, the start methods bind no writer of their own and create
        /// no output file.
        /// </summary>
        public Action<string> ExtWrite { set { m_write = value; } }
        public Action ExtClose { set { m_close = value; } }

        public byte NbChannels { get; }
        public ushort NbBins { get; }
        public byte SelectedChannel { get; private set; }
        /// <summary>
        /// Per-channel histograms, DataHisto[channel][bin]: NbChannels rows of NbBins counters.
        /// They hold amplitude values, hit times or rising-to-falling differences, depending on the
        /// last histogram run.
        /// </summary>
        public UInt64[][] DataHisto { get; private set; }
        /// <summary>
        /// Number of events added to each channel's histogram in the last histogram run, shown in
        /// the CSV column headers as [NB=...].
        /// </summary>
        public UInt64[] NbBinEvents { get; private set; }
        /// <summary>
        /// BinErrors[channel][BinErrorType] counts pairing errors found in TimeDiff mode.
        /// </summary>
        public UInt64[][] BinErrors { get; private set; }
        /// <summary>
        /// When true, histogram runs fill the arrays but write no CSV and create no output file.
        /// The plain CSV conversion does not read this flag.
        /// </summary>
        public bool DataHistoOnly { get; set; }
        /// <summary>
        /// Lines for the ErrorDesc file: a header in TimeDiff mode, then three lines per recorded
        /// error, up to the NB_BIN_ERRORS_MAX check.
        /// </summary>
        public List<string> BinErrorDesc { get; private set; }

        public string FilenameIn { get; private set; }
        public string FilenameOut { get; private set; }
        public AmplitudeId AmplitudeIdSelected { get; private set; }
        public EdgeType EdgeTypeSelected { get; private set; }
        /// <summary>
        /// Length of one time-tag period in time counts. It is added when a falling edge's tag is
        /// one step ahead of its rising edge's tag.
        /// </summary>
        public ushort TimeGtrigOverflowPeriod { get; private set; }
        /// <summary>
        /// Fraction of the input read so far: words read divided by the file size in 4-byte words.
        /// For example, 250 words of a 4000-byte file give 0.25. It is updated on each loop pass by
        /// whichever thread runs the conversion.
        /// </summary>
        public double ProgressValue { get; private set; }

        private StreamWriter m_writer;
        /// <summary>
        /// Default channel count. It is also the default channel argument of the histogram starts,
        /// where a value equal to NbChannels means all channels.
        /// </summary>
        private const byte NB_CHANNELS = 96;
        /// <summary>
        /// Limit on BinErrorDesc lines, checked before each group of three lines is added. With the
        /// TimeDiff header, the list stops at 601 lines after 200 errors.
        /// </summary>
        private const ushort NB_BIN_ERRORS_MAX = 600;
        /// <summary>
        /// Default time-tag period. With 12-bit times and 4096 bins, a cross-period difference
        /// fallingHit + 4000 - refHit fits only while it stays below 4096.
        /// </summary>
        public const ushort TIME_GTRIG_OVERFLOW_PERIOD = 4000;
        private string m_csvSeparator;

        /// <summary>
        /// Allocates every array once, for x_channels channels and 4096 bins. The runs only clear
        /// these arrays, so NbChannels and NbBins are fixed for the object's life.
        /// </summary>
        public AFE_DaqUtil(byte x_channels=NB_CHANNELS, string x_csvSeparator=";", ushort x_timeGtrigOverflowPeriod =TIME_GTRIG_OVERFLOW_PERIOD)
        {
            NbChannels = x_channels;
            // 4096 bins cover every value of the 12-bit amplitude and time fields, 0 to 4095.
            NbBins = 4096;
            m_csvSeparator = x_csvSeparator;
            DataHistoOnly = false;
            TimeGtrigOverflowPeriod = x_timeGtrigOverflowPeriod;
            NbBinEvents = new UInt64[NbChannels];
            DataHisto = new UInt64[NbChannels][];
            for(byte i=0; i < NbChannels; i++) DataHisto[i] = new UInt64[NbBins];
            BinErrors = new UInt64[NbChannels][];
            for (byte i = 0; i < NbChannels; i++) BinErrors[i] = new UInt64[(int)BinErrorType.NB];
            BinErrorDesc = new List<string>();
        }

        /// <summary>
        /// Decodes every word of the input into one CSV line; x_nbWordToRead 0 reads the whole
        /// file. With x_asynchronous the work runs on a background thread, which calls x_end from
        /// there; otherwise it finishes on the caller's thread before returning.
        /// </summary>
        public void startDaqToCsv(string x_daqFileIn, string x_csvFileOut, Action<string> x_end, ulong x_nbWordToRead = 0, bool x_asynchronous =false)
        {
            // Only one asynchronous run may be active at a time; m_tProcess is cleared at the end
            // of each process method.
            if (m_tProcess != null) throw new Exception("An asynchronous conversion is already going on");
            m_nbWordToRead = x_nbWordToRead;
            m_end = x_end;
            AmplitudeIdSelected = AmplitudeId.None;
            EdgeTypeSelected = EdgeType.None;
            FilenameIn = x_daqFileIn;
            FilenameOut = x_csvFileOut;
            // A writer supplied through ExtWrite takes precedence, and the output file is only
            // created when no writer is set yet; close() clears the default one after each run.
            if (m_write == null)
            {
                m_write = write;
                m_writer = File.CreateText(x_csvFileOut);
            }
            // The default close also resets m_write to null, so the next run opens a fresh output
            // file.
            if (m_close == null) m_close = close;
            // The thread is marked as background, so it does not keep the process alive, and a run
            // still going when the application exits is stopped.
            if (x_asynchronous)
            {
                m_tProcess = new Thread(processCsv);
                m_tProcess.IsBackground = true;
                m_tProcess.Start();
            }
            else
            {
                processCsv();
            }
            return;
        }

        /// <summary>
        /// Builds a histogram of the 12-bit amplitude of HitAmplitude words whose amplitude code
        /// equals x_amplitude. It then writes the histogram as CSV, for x_channel alone or, when
        /// x_channel equals NbChannels, for all channels. With DataHistoOnly set, no file is
        /// created and the results stay in DataHisto and NbBinEvents.
        /// </summary>
        public void startDaqToAmplitudeHisto(string x_daqFileIn, string x_csvFileOut, Action<string> x_end, AmplitudeId x_amplitude, byte x_channel=NB_CHANNELS, ulong x_nbWordToRead = 0, bool x_asynchronous = false)
        {
            if (m_tProcess != null) throw new Exception("An asynchronous conversion is already going on");
            m_nbWordToRead = x_nbWordToRead;
            m_end = x_end;
            AmplitudeIdSelected = x_amplitude;
            EdgeTypeSelected = EdgeType.None;
            FilenameIn = x_daqFileIn;
            FilenameOut = x_csvFileOut;
            // A channel equal to NbChannels is allowed and means "all channels" in the CSV
            // output. Larger values are rejected here.
            if (x_channel > NbChannels) throw new Exception("Channels nb is greater than max allowed channels (" + NbChannels+")");
            // SelectedChannel also chooses the CSV layout here and the error-table layout in
            // writeErrors.
            SelectedChannel = x_channel;
            // With DataHistoOnly set, no sink is bound, so the process method skips both the CSV
            // writing and the close.
            if ((m_write == null)&&(!DataHistoOnly))
            {
                m_write = write;
                m_writer = File.CreateText(x_csvFileOut);
            }
            if ((m_close == null) && (!DataHistoOnly)) m_close = close;
            if (x_asynchronous)
            {
                m_tProcess = new Thread(processAmplitudeHisto);
                m_tProcess.IsBackground = true;
                // Only this run's worker is raised to the highest thread priority; the CSV and
                // time runs keep the default.
                m_tProcess.Priority = ThreadPriority.Highest;
                m_tProcess.Start();
            }
            else
            {
                processAmplitudeHisto();
            }
            return ;
        }

        /// <summary>
        /// Builds a histogram of hit times from HitTime words. It covers rising or falling edges
        /// alone, or, with TimeDiff, the time from each rising edge to the next falling edge, while
        /// counting pairing errors in BinErrors and BinErrorDesc. Channel selection and
        /// DataHistoOnly behave as in the amplitude histogram.
        /// </summary>
        public void startDaqToTimeHisto(string x_daqFileIn, string x_csvFileOut, Action<string> x_end, EdgeType x_type, byte x_channel= NB_CHANNELS, ulong x_nbWordToRead =0, bool x_asynchronous = false)
        {
            if (m_tProcess != null) throw new Exception("An asynchronous conversion is already going on");
            m_nbWordToRead = x_nbWordToRead;
            m_end = x_end;
            AmplitudeIdSelected = AmplitudeId.None;
            EdgeTypeSelected = x_type;
            FilenameIn = x_daqFileIn;
            FilenameOut = x_csvFileOut;
            if (x_channel > NbChannels) throw new Exception("Channels nb is greater than max allowed channels (" + NbChannels + ")");
            SelectedChannel = x_channel;
            if ((m_write == null) && (!DataHistoOnly))
            {
                m_write = write;
                m_writer = File.CreateText(x_csvFileOut);
            }
            if ((m_close == null) && (!DataHistoOnly)) m_close = close;
            if (x_asynchronous)
            {
                m_tProcess = new Thread(processTimeHisto);
                m_tProcess.IsBackground = true;
                m_tProcess.Start();
            }
            else
            {
                processTimeHisto();
            }
            return;
        }

        /// <summary>
        /// Default sink bound by the start methods; it writes one line to the file they created.
        /// </summary>
        private void write (string x_str)
        {
            m_writer.WriteLine(x_str);
            return;
        }

        /// <summary>
        /// Default close: closes the output file and clears m_write, so the next start creates a
        /// new file instead of reusing a closed writer.
        /// </summary>
        private void close()
        {
            m_writer.Close();
            m_write = null;
            return;
        }

        /// <summary>
        /// Worker of startDaqToCsv. It writes a header, then decodes words one by one into CSV
        /// lines until end of file, a failure or the word limit. Finally it closes the sink,
        /// reports through m_end and clears m_tProcess.
        /// </summary>
        private void processCsv()
        {
            string end = "";
            bool dataRemaining = true;
            string s;
            ulong indexInFile = 0;
            ProgressValue = 0;
            // When the input is absent, no reading happens, but the sink is still closed and m_end
            // receives the message.
            if (File.Exists(FilenameIn))
            {
                // FileShare.ReadWrite lets the file be opened even while another process has it
                // open for writing.
                BinaryReader reader = new BinaryReader(File.Open(FilenameIn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                // File size in bytes, used only for the progress fraction.
                long fileSize = new System.IO.FileInfo(FilenameIn).Length;
                try
                { 
                    indexInFile = 0;
                    dataRemaining = true;
                    s = "";
                    // Header line: each Columns name except NbColumns, each followed by the
                    // separator, so it ends with a trailing separator like every data line.
                    for (int i = 0; i < Enum.GetNames(typeof(Columns)).Length - 1; i++)
                    {
                        s += Enum.GetNames(typeof(Columns))[i] + m_csvSeparator;
                    }
                    m_write(s);
                    // Stops when the word limit is reached or a read fails; with m_nbWordToRead 0,
                    // only end of file or an error stops it.
                    while (dataRemaining && ((indexInFile < m_nbWordToRead)|| (m_nbWordToRead == 0)))
                    {
                        ProgressValue = indexInFile / (fileSize / 4.0);
                        // One empty cell per column (17). Each word kind fills only its own
                        // columns, and the rest stay empty.
                        string[] d = new string[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
                        try
                        {
                            // BinaryReader reads the word in little-endian order. At end of file
                            // it throws EndOfStreamException, which the catch below treats as
                            // normal termination.
                            uint w = reader.ReadUInt32();
                            indexInFile++;
                            uint mask;
                            // The word id decides which bit fields are decoded; the other bits of
                            // the word are not examined for that kind.
                            switch (Mask.getWordId(w))
                            {
                                case (byte)WordId.SpillHeader:
                                    d[(int)Columns.WordId] = WordId.SpillHeader.ToString();
                                    // SpillHeader fields: board id in bits 21-27, SId in bits
                                    // 18-19, spill tag in bits 0-15.
                                    mask = ((1 << 7) - 1);
                                    d[(int)Columns.BoardId] = ((w >> 21) & mask).ToString();
                                    mask = ((1 << 2) - 1);
                                    d[(int)Columns.SId] = ((w >> 18) & mask).ToString();
                                    mask = ((1 << 16) - 1);
                                    d[(int)Columns.SpillTag] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.GtrigHeader:
                                    d[(int)Columns.WordId] = WordId.GtrigHeader.ToString();
                                    // GtrigHeader carries a 28-bit tag in bits 0-27.
                                    mask = (1 << 28) - 1;
                                    d[(int)Columns.GtrigTag] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.HitTime:
                                    d[(int)Columns.WordId] = WordId.HitTime.ToString();
                                    // HitTime fields: channel in bits 21-27, edge in bit 15 (0
                                    // rising, 1 falling), tag in bits 16-17, hit id in bits 18-20,
                                    // time in bits 0-11. For a word whose bits 0-27 are 0x0AE8123,
                                    // this gives channel 5, falling edge, tag 2, hit id 3 and time
                                    // 291.
                                    mask = ((1 << 7) - 1);
                                    d[(int)Columns.Channel] = ((w >> 21) & mask).ToString();
                                    mask = ((1 << 1) - 1);
                                    if (((w >> 15) & mask) == 0)
                                        d[(int)Columns.HitEdge] = EdgeType.RisingEdge.ToString();
                                    else
                                        d[(int)Columns.HitEdge] = EdgeType.FallingEdge.ToString();
                                    mask = ((1 << 2) - 1);
                                    d[(int)Columns.HitTag] = ((w >> 16) & mask).ToString();
                                    mask = ((1 << 3) - 1);
                                    d[(int)Columns.HitId] = ((w >> 18) & mask).ToString();
                                    mask = ((1 << 12) - 1);
                                    d[(int)Columns.HitTime] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.HitAmplitude:
                                    d[(int)Columns.WordId] = WordId.HitAmplitude.ToString();
                                    // HitAmplitude uses the same channel, tag and hit id positions
                                    // as HitTime, with the amplitude code in bits 12-15 and the
                                    // value in bits 0-11.
                                    mask = ((1 << 7) - 1);
                                    d[(int)Columns.Channel] = ((w >> 21) & mask).ToString();
                                    mask = ((1 << 2) - 1);
                                    d[(int)Columns.HitTag] = ((w >> 16) & mask).ToString();
                                    mask = ((1 << 3) - 1);
                                    d[(int)Columns.HitId] = ((w >> 18) & mask).ToString();
                                    mask = ((1 << 4) - 1);
                                    // Codes 0 to 6 map to the amplitude kinds in the enum's own
                                    // order; codes 7 to 15 print as Error.
                                    switch ((w >> 12) & mask)
                                    {
                                        case 4:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.BaselineHG.ToString();
                                            break;
                                        case 5:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.BaselineLG.ToString();
                                            break;
                                        case 2:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.CompareHG.ToString();
                                            break;
                                        case 3:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.CompareLG.ToString();
                                            break;
                                        case 0:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.ComputeHG.ToString();
                                            break;
                                        case 1:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.ComputeLG.ToString();
                                            break;
                                        case 6:
                                            d[(int)Columns.AmplitudeId] = AmplitudeId.CompareTempHV.ToString();
                                            break;
                                        default:
                                            d[(int)Columns.AmplitudeId] = "Error";
                                            break;
                                    }
                                    mask = ((1 << 12) - 1);
                                    d[(int)Columns.Amplitude] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.GtrigTrailer1:
                                    d[(int)Columns.WordId] = WordId.GtrigTrailer1.ToString();
                                    mask = (1 << 28) - 1;
                                    d[(int)Columns.GtrigTag] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.GtrigTrailer2:
                                    d[(int)Columns.WordId] = WordId.GtrigTrailer2.ToString();
                                    // GtrigTrailer2 carries a 20-bit time in bits 0-19.
                                    mask = (1 << 20) - 1;
                                    d[(int)Columns.GtrigTime] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.SpillTrailer1:
                                    // Bit 20 splits SpillTrailer1 into two layouts, printed as A
                                    // and B. A repeats the header's board, SId and spill tag; B
                                    // carries temperature in bits 8-17 and HR in bits 0-7.
                                    if (((w >> 20) & 1) == 0)
                                    {
                                        d[(int)Columns.WordId] = WordId.SpillTrailer1.ToString()+"A";
                                        mask = ((1 << 7) - 1);
                                        d[(int)Columns.BoardId] = ((w >> 21) & mask).ToString();
                                        mask = ((1 << 2) - 1);
                                        d[(int)Columns.SId] = ((w >> 18) & mask).ToString();
                                        mask = ((1 << 16) - 1);
                                        d[(int)Columns.SpillTag] = ((w & mask)).ToString();
                                    }
                                    else
                                    {
                                        d[(int)Columns.WordId] = WordId.SpillTrailer1.ToString() + "B";
                                        mask = ((1 << 7) - 1);
                                        d[(int)Columns.BoardId] = ((w >> 21) & mask).ToString();
                                        mask = ((1 << 2) - 1);
                                        d[(int)Columns.SId] = ((w >> 18) & mask).ToString();
                                        mask = ((1 << 10) - 1);
                                        d[(int)Columns.Temp] = ((w >> 8) & mask).ToString();
                                        mask = ((1 << 8) - 1);
                                        d[(int)Columns.HR] = ((w & mask)).ToString();
                                    }
                                    break;
                                case (byte)WordId.SpillTrailer2:
                                    d[(int)Columns.WordId] = WordId.SpillTrailer2.ToString();
                                    mask = (1 << 28) - 1;
                                    // SpillTrailer2 carries a 28-bit spill time in bits 0-27.
                                    d[(int)Columns.SpillTime] = ((w & mask)).ToString();
                                    break;
                                case (byte)WordId.Special:
                                    d[(int)Columns.WordId] = WordId.Special.ToString();
                                    mask = ((1 << 7) - 1);
                                    d[(int)Columns.BoardId] = ((w >> 21) & mask).ToString();
                                    // Bits 16-20 hold a sub-code. Only code 1 is named, appending
                                    // a DAQ END marker to the word id cell; any other code leaves
                                    // the cell as Special.
                                    mask = ((1 << 5) - 1);
                                    switch ((w >> 16) & mask)
                                    {
                                        case 1:
                                            d[(int)Columns.WordId] += " / DAQ END";
                                            break;
                                    }
                                    break;
                                default:
                                    // Ids outside WordId are printed as their number.
                                    d[(int)Columns.WordId] = (Mask.getWordId(w)).ToString();
                                    break;
                            }
                            // The raw word of every decoded line is kept in hex in the last
                            // column.
                            d[(int)Columns.HexWord] = String.Format("0x{0:X}", w);
                            s = "";
                            for (int i = 0; i < Enum.GetNames(typeof(Columns)).Length - 1; i++)
                            {
                                s += d[i] + m_csvSeparator;
                            }
                            m_write(s);
                        }
                        catch (Exception e)
                        {
                            // Any exception ends the loop. End of file leaves end empty, so the
                            // run reports success; any other error, including one thrown by
                            // m_write, sets the message.
                            dataRemaining = false;
                            if (e is EndOfStreamException)
                            {
                            }
                            else
                                end = "IO access during read or write file"+e.Message;
                        }
                    }
                }
                catch
                {
                    // Reached only when writing the header line fails, because the loop's own
                    // catch handles every error raised while decoding and writing rows.
                    reader.Close();
                    end = "IO access during write file";
                }
                reader.Close();
            }
            else
            {
                end = "Input file doesn't exist anymore, impossible to convert";
            }
            // The sink is closed before m_end, even when the input was absent, so the output file
            // is complete when the callback runs.
            m_close();
            m_end(end);
            // Clearing the worker reference allows the next start call.
            m_tProcess = null;
            return ;

        }

        /// <summary>
        /// Worker of startDaqToAmplitudeHisto. It counts matching HitAmplitude words per channel
        /// and per 12-bit value, then, unless DataHistoOnly is set, writes the selected channel or
        /// all channels as CSV.
        /// </summary>
        private void processAmplitudeHisto()
        {
            string end = "";
            bool dataRemaining = true;
            ulong indexInFile = 0;
            ProgressValue = 0;
            if (File.Exists(FilenameIn))
            {
                BinaryReader reader = new BinaryReader(File.Open(FilenameIn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                long fileSize = new System.IO.FileInfo(FilenameIn).Length;
                try
                {
                    indexInFile = 0;
                    dataRemaining = true;
                    // Counters and error descriptions from a previous run are cleared before
                    // reading, so each histogram covers only this file.
                    Array.Clear(NbBinEvents, 0, NbBinEvents.Length);
                    BinErrorDesc.Clear();
                    for (int i = 0; i < NbChannels; i++)
                    {
                        Array.Clear(DataHisto[i], 0, DataHisto[i].Length);
                        Array.Clear(BinErrors[i], 0, BinErrors[i].Length);
                    }
                    while (dataRemaining && ((indexInFile < m_nbWordToRead) || (m_nbWordToRead == 0)))
                    {
                        ProgressValue = indexInFile / (fileSize / 4.0);
                        try
                        {
                            uint w = reader.ReadUInt32();
                            indexInFile++;
                            uint mask;
                            // Other word kinds are skipped, but they still count toward the word
                            // limit and the progress.
                            if (Mask.getWordId(w) != (byte)WordId.HitAmplitude) continue;
                            mask = ((1 << 4) - 1);
                            // The 4-bit code casts straight to AmplitudeId because the enum's
                            // first values follow the code order; for example, code 4 becomes
                            // BaselineHG.
                            AmplitudeId a = (AmplitudeId)((w >> 12) & mask);
                            if (a != AmplitudeIdSelected) continue;
                            // The 7-bit channel field can reach 127. A value at or above
                            // NbChannels throws IndexOutOfRangeException below, which ends reading
                            // through the catch with the generic read/write message.
                            mask = ((1 << 7) - 1);
                            byte channelId = (byte)((w >> 21) & mask);
                            mask = ((1 << 12) - 1);
                            UInt16 bin = (UInt16)(w & mask);
                            // The 12-bit value is used directly as the bin index, so it always
                            // fits within the 4096 bins.
                            DataHisto[channelId][bin]++;
                            NbBinEvents[channelId]++;
                        }
                        catch (Exception e)
                        {
                            dataRemaining = false;
                            if (e is EndOfStreamException)
                            {
                            }
                            else
                                end = "IO access during read or write file" + e.Message;
                        }
                    }
                    //We could directly write the file, but the second histo array could be more flexible to event sorting in the future
                    if (!DataHistoOnly)
                    {
                        // All-channel layout: a header of Index plus one CHn[NB=count] column per
                        // channel, then one row per bin with every channel's count.
                        if (SelectedChannel == NbChannels)
                        {
                            string s = "Index" + m_csvSeparator;
                            for(int i=0; i< NbChannels; i++)
                            {
                                s += "CH"+i.ToString()+"[NB="+NbBinEvents[i].ToString()+"]" + m_csvSeparator;
                            }
                            m_write(s);
                            for(int j=0; j< NbBins; j++)
                            {
                                s = j.ToString() + m_csvSeparator;
                                // Each written count is the stored count plus one, so an empty bin
                                // appears as 1; DataHisto itself keeps the true counts.
                                for (int i = 0; i < NbChannels; i++) s += (DataHisto[i][j] + 1).ToString() + m_csvSeparator;
                                m_write(s);
                            }
                        }
                        else
                        {
                            // Single-channel layout: two columns, the bin index and that channel's
                            // count plus one.
                            m_write("Index" + m_csvSeparator + "CH" + SelectedChannel.ToString() + "[NB="+NbBinEvents[SelectedChannel].ToString()+ "]");
                            for (int a = 0; a < NbBins; a++)
                                m_write(a.ToString() + m_csvSeparator + (DataHisto[SelectedChannel][a] + 1).ToString());
                            
                        }
                    }
                }
                catch
                {
                    // Reached when the CSV writing after the loop fails; the message is reported
                    // through m_end.
                    reader.Close();
                    end = "IO access during amplitude histogram csv write file (file probably opened in other application";
                }
                reader.Close();
            }
            else
            {
                end = "Input file doesn't exist anymore, impossible to convert";
            }
            // m_close is null when DataHistoOnly kept the start method from binding a sink.
            if (m_close != null) m_close();
            m_end(end);
            m_tProcess = null;
            return;
        }

        /// <summary>
        /// Worker of startDaqToTimeHisto. In RisingEdge or FallingEdge mode, it histograms the
        /// 12-bit time of HitTime words with the matching edge. In TimeDiff mode, it pairs each
        /// rising edge with the next falling edge, histograms their difference and records
        /// sequence, tag and hit id errors. Output and cleanup follow the amplitude worker.
        /// </summary>
        private void processTimeHisto()
        {
            string end = "";
            bool dataRemaining = true;
            string s;
            ulong indexInFile = 0;
            ProgressValue = 0;
            if (File.Exists(FilenameIn))
            {
                BinaryReader reader = new BinaryReader(File.Open(FilenameIn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                long fileSize = new System.IO.FileInfo(FilenameIn).Length;
                try
                {
                    indexInFile = 0;
                    dataRemaining = true;
                    Array.Clear(NbBinEvents, 0, NbBinEvents.Length);
                    BinErrorDesc.Clear();
                    for (int i = 0; i < NbChannels; i++)
                    {
                        Array.Clear(DataHisto[i], 0, DataHisto[i].Length);
                        Array.Clear(BinErrors[i], 0, BinErrors[i].Length);
                    }
                    // Pairing state for TimeDiff: the reference rising edge, the latest falling
                    // edge's values, and inPair. These are single variables shared by all
                    // channels, not one set per channel.
                    UInt16 refHit =0;
                    UInt16 fallingHit=0;
                    byte refHitId = 0;
                    byte refTagId=0;
                    byte hitId = 0;
                    byte tagId = 0;
                    bool inPair = false;
                    // In TimeDiff mode the description list starts with this header line, so
                    // writeErrors needs more than one line before it writes anything.
                    if(EdgeTypeSelected == EdgeType.TimeDiff)
                    {
                        //Add a string array with title the same length as read data
                        BinErrorDesc.Add("Description" + m_csvSeparator + "WordIndexInFile" + m_csvSeparator + "WordValue" + m_csvSeparator + "Channel" + m_csvSeparator
                            + "EdgeType" + m_csvSeparator + "TagID" + m_csvSeparator + "HitID" + m_csvSeparator + "Time");
                    }
                    // Two-slot history of the last HitTime edges seen in TimeDiff mode, [0] newest
                    // and [1] older. Each error record is preceded by both entries to give
                    // context. Before any hit is seen, both hold START markers.
                    string[] previousVal = new string[] { "Previous Val;START", "Previous Val;START" };
                    while (dataRemaining && ((indexInFile < m_nbWordToRead) || (m_nbWordToRead==0)))
                    {
                        ProgressValue = indexInFile / (fileSize / 4.0);
                        try
                        {
                            uint w = reader.ReadUInt32();
                            indexInFile++;
                            uint mask;
                            // Only HitTime words take part; everything else is skipped but still
                            // counted.
                            if (Mask.getWordId(w) != (byte)WordId.HitTime) continue;
                            mask = ((1 << 1) - 1);
                            if (EdgeTypeSelected != EdgeType.TimeDiff)
                            {
                                // Keeps only words whose edge bit equals the selected EdgeType
                                // value (0 rising, 1 falling).
                                if (((w >> 15) & mask) != (int)EdgeTypeSelected) continue;
                                mask = ((1 << 7) - 1);
                                byte chId = (byte)((w >> 21) & mask);
                                mask = ((1 << 12) - 1);
                                UInt16 bin = (UInt16)(w & mask);
                                // The 12-bit time is the bin index directly. A channel at or above
                                // NbChannels throws IndexOutOfRangeException, which is reported
                                // with the binning message.
                                DataHisto[chId][bin]++;
                                NbBinEvents[chId]++;
                            }
                            else
                            {
                                //check for edge type
                                mask = ((1 << 1) - 1);
                                if (((w >> 15) & mask) == 0)
                                {
                                    mask = ((1 << 7) - 1);
                                    byte ch = (byte)((w >> 21) & mask);
                                    mask = ((1 << 12) - 1);
                                    // A rising edge becomes the reference. Its time, bits 16-17
                                    // (refTagId) and bits 18-20 (refHitId) are compared with the
                                    // next falling edge.
                                    refHit = (UInt16)(w & mask);
                                    mask = ((1 << 2) - 1);
                                    refTagId = (byte)((w >> 16) & mask);
                                    mask = ((1 << 3) - 1);
                                    refHitId = (byte)((w >> 18) & mask);
                                    
                                    // A rising edge while a pair is open means the previous rising
                                    // edge got no falling edge. The error is counted against this
                                    // word's channel, and the new edge replaces the old reference.
                                    if (inPair) //Data manip corruption, two grigger in a row
                                    {
                                        BinErrors[ch][(int)BinErrorType.RISING_AFTER_RISING]++;
                                        if (BinErrorDesc.Count < NB_BIN_ERRORS_MAX)
                                        {
                                            BinErrorDesc.Add("Previous Val-2" + previousVal[1]);
                                            BinErrorDesc.Add("Previous Val-1" + previousVal[0]);
                                            BinErrorDesc.Add("Rising After Rising" + m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "RISING" + m_csvSeparator + refTagId + m_csvSeparator + refHitId + m_csvSeparator + refHit);
                                        }

                                    }
                                    else
                                    {
                                        inPair = true;
                                    }
                                    // The history shifts on every rising and falling edge, whether
                                    // or not the edge caused an error.
                                    previousVal[1] = previousVal[0];
                                    previousVal[0] = m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "RISING" + m_csvSeparator + refTagId + m_csvSeparator + refHitId + m_csvSeparator + refHit;
                                }
                                else
                                {
                                    mask = ((1 << 7) - 1);
                                    byte ch = (byte)((w >> 21) & mask);
                                    // A falling edge closes the open pair whatever the outcome;
                                    // inPair is reset after the tag and hit id checks.
                                    if (inPair)
                                    {
                                        mask = ((1 << 12) - 1);
                                        fallingHit = (UInt16)(w & mask);
                                        mask = ((1 << 2) - 1);
                                        tagId = (byte)((w >> 16) & mask);
                                        mask = ((1 << 3) - 1);
                                        hitId = (byte)((w >> 18) & mask);

                                        // A tag one step after the reference, modulo the 2-bit tag
                                        // range, means the time counter wrapped between the two
                                        // edges; for example, reference tag 3 pairs with falling
                                        // tag 0.
                                        if (tagId == ((refTagId + 1) % 4))
                                        {
                                            if (hitId == refHitId)
                                            {
                                                // Unwraps the time across the period. For example,
                                                // reference 3990 and falling 15 with period 4000
                                                // give bin 15 + 4000 - 3990 = 25. A result of 4096
                                                // or more throws IndexOutOfRangeException and ends
                                                // the run with the binning message.
                                                DataHisto[ch][fallingHit + TimeGtrigOverflowPeriod - refHit]++;
                                                NbBinEvents[ch]++;
                                            }
                                            else
                                            {
                                                // The tag is accepted but the hit id differs, so the
                                                // edge is counted as WRONG_HIT_ID and no histogram
                                                // entry is made.
                                                BinErrors[ch][(int)BinErrorType.WRONG_HIT_ID]++;
                                                if (BinErrorDesc.Count < NB_BIN_ERRORS_MAX)
                                                {
                                                    BinErrorDesc.Add("Previous Val-2" + previousVal[1]);
                                                    BinErrorDesc.Add("Previous Val-1" + previousVal[0]);
                                                    BinErrorDesc.Add("Hit ID error" + m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "FALLING" + m_csvSeparator + tagId + m_csvSeparator + hitId + m_csvSeparator + fallingHit);
                                                }
                                            }
                                        }
                                        else if (tagId == refTagId)
                                        {
                                            if (hitId == refHitId)
                                            {
                                                // Same tag, so the bin is the plain difference; for
                                                // example, 300 - 120 gives bin 180. A falling time
                                                // below the reference gives a negative index, which
                                                // throws and ends the run with the binning message.
                                                DataHisto[ch][fallingHit - refHit]++;
                                                NbBinEvents[ch]++;
                                            }
                                            else
                                            {
                                                BinErrors[ch][(int)BinErrorType.WRONG_HIT_ID]++;
                                                if (BinErrorDesc.Count < NB_BIN_ERRORS_MAX)
                                                {
                                                    BinErrorDesc.Add("Previous Val-2" + previousVal[1]);
                                                    BinErrorDesc.Add("Previous Val-1" + previousVal[0]);
                                                    BinErrorDesc.Add("Hit ID error" + m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "FALLING" + m_csvSeparator + tagId + m_csvSeparator + hitId + m_csvSeparator + fallingHit);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other tag, two or three steps away, counts as
                                            // WRONG_TAG_ID without a histogram entry.
                                            BinErrors[ch][(int)BinErrorType.WRONG_TAG_ID]++;
                                            if (BinErrorDesc.Count < NB_BIN_ERRORS_MAX)
                                            {
                                                BinErrorDesc.Add("Previous Val-2" + previousVal[1]);
                                                BinErrorDesc.Add("Previous Val-1" + previousVal[0]);
                                                BinErrorDesc.Add("Tag ID error" + m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "FALLING" + m_csvSeparator + tagId + m_csvSeparator + hitId + m_csvSeparator + fallingHit);
                                            }
                                        }
                                        inPair = false;
                                    }
                                    else //Error
                                    {
                                        // A falling edge with no open pair. It is counted, and the
                                        // reference values and inPair stay unchanged.
                                        BinErrors[ch][(int)BinErrorType.FALLING_AFTER_FALLING]++;
                                        if (BinErrorDesc.Count < NB_BIN_ERRORS_MAX)
                                        {
                                            BinErrorDesc.Add("Previous Val-2" + previousVal[1]);
                                            BinErrorDesc.Add("Previous Val-1" + previousVal[0]);
                                            BinErrorDesc.Add("Falling After falling" + m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "FALLING" + m_csvSeparator + refTagId + m_csvSeparator + refHitId + m_csvSeparator + fallingHit);
                                        }
                                    }
                                    previousVal[1] = previousVal[0];
                                    previousVal[0] = m_csvSeparator + indexInFile + m_csvSeparator + String.Format("0x{0:X}", w) + m_csvSeparator + ch + m_csvSeparator + "FALLING" + m_csvSeparator + tagId + m_csvSeparator + hitId + m_csvSeparator + fallingHit;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // End of file still counts as success. IndexOutOfRangeException comes
                            // from a bin or channel index outside the arrays and gets its own
                            // message; anything else gets the generic one.
                            dataRemaining = false;
                            if (e is EndOfStreamException)
                            {
                            }
                            else if (e is IndexOutOfRangeException)
                            {
                                end = "Bining index out of range during conversion";
                            }
                            else
                                end = "IO access during read or write file" + e.Message;
                        }
                    }
                    //We could directly write the file, but the second histo array could be more flexible to event sorting in the future
                    if (!DataHistoOnly)
                    {
                        // Same two CSV layouts as the amplitude histogram, with counts written
                        // plus one.
                        if (SelectedChannel == NbChannels)
                        {
                            s = "Index" + m_csvSeparator;
                            for (int i = 0; i < NbChannels; i++)
                            {
                                s += "CH" + i.ToString() + "[NB=" +NbBinEvents[i].ToString() + "]" + m_csvSeparator;
                            }
                            m_write(s);
                            for (int j = 0; j < NbBins; j++)
                            {
                                s = j.ToString() + m_csvSeparator;
                                for (int i = 0; i < NbChannels; i++) s += (DataHisto[i][j] + 1).ToString() + m_csvSeparator;
                                m_write(s);
                            }
                        }
                        else
                        {
                            m_write("Index" + m_csvSeparator + "CH" + SelectedChannel.ToString()+ "[NB=" + NbBinEvents[SelectedChannel].ToString() + "]");
                            for (int a = 0; a < NbBins; a++)
                                m_write(a.ToString() + m_csvSeparator + (DataHisto[SelectedChannel][a] + 1).ToString());
                        }
                    }
                }
                catch
                {
                    reader.Close();
                    end = "IO access during Time histogram csv write file (file probably opened in other application";
                }
               reader.Close();

            }
            else
                {
                    end = "Input file doesn't exist anymore, impossible to convert";
                }
                // As in the other workers, the sink is closed before m_end, so the output is
                // complete when the callback runs; m_close is null when DataHistoOnly was set.
                if (m_close != null) m_close();
                m_end(end);
                m_tProcess = null;
            return;
        }

        /// <summary>
        /// Writes the TimeDiff pairing errors of the last run into two files beside FilenameOut:
        /// the description lines and a table of BinErrors counts. It returns null on success or
        /// when there was nothing to write, otherwise an error message. x_errorDetected becomes
        /// true once the description file has been written.
        /// </summary>
        public string writeErrors(out bool x_errorDetected)
        {
            string end=null;
            x_errorDetected = false;
            try
            {
                // More than one line is required because the TimeDiff header alone takes one, so
                // runs that added no error records write no files.
                if (BinErrorDesc.Count > 1)
                {
                    StreamWriter writer;
                    // Path.ChangeExtension replaces the extension and .csv is appended after it;
                    // for example, run.csv becomes run.ErrorDesc.csv.
                    string filePath = string.Format("{0}.csv", Path.ChangeExtension(FilenameOut, ".ErrorDesc"));
                    writer = File.CreateText(filePath);
                    for(int u=0; u< BinErrorDesc.Count; u++)
                    {
                        writer.WriteLine(BinErrorDesc[u]);
                    }
                    
                    // This is set before the second file is written, so it stays true even if
                    // writing that file fails.
                    x_errorDetected = true;
                    writer.Close();
                    // Second file: one row per BinErrorType, with one column per channel, or a
                    // single CHn column when one channel was selected.
                    filePath = string.Format("{0}.csv", Path.ChangeExtension(FilenameOut, ".ErrorBin"));
                    writer = File.CreateText(filePath);
                    string s = "Error Type" + m_csvSeparator;
                    if (SelectedChannel == NbChannels)
                    {
                        for (int i = 0; i < NbChannels; i++)
                        {
                            s += "CH" + i.ToString() + m_csvSeparator ;
                        }
                        writer.WriteLine(s);
                        // BinErrors[0].Length is the number of error kinds, so this writes four
                        // rows.
                        for(int j=0; j< BinErrors[0].Length; j++)
                        {
                            s = ((BinErrorType)j).ToString();
                            for (int i = 0; i < BinErrors.Length; i++) s += m_csvSeparator + BinErrors[i][j];
                            writer.WriteLine(s);
                        }
                    }
                    else
                    {
                        s += "CH" + SelectedChannel.ToString();
                        writer.WriteLine(s);
                        for (int j = 0; j < BinErrors[SelectedChannel].Length; j++)
                        {
                            s = ((BinErrorType)j).ToString() + m_csvSeparator + BinErrors[SelectedChannel][j];
                            writer.WriteLine(s);
                        }
                    }
                    writer.Close();
                }
            }
            catch
            {
                // Any failure while creating or writing either file is reported only through the
                // returned message.
                end = "IO access during write on Error files (file probably opened in other application)";
            }
            return end;
        }
    }

}
