/*
 * Provides the shared base for a parent module that owns a fixed set of named board and sub-module
 * entries, plus a small CSV reader. During post-register initialization the derived
 * CreateAllBoards runs first and only then the base initialization, and lookups by index or by
 * name read the entries it filled in. GenerateRegListFile turns the base class's comma-separated
 * register group, name and definition strings into a CSV register map. SaveTriggers keeps one
 * snapshot of trigger attributes, and RecallTriggers writes it back while the trigger count still
 * matches. CsvReader parses one record per Read call from a buffered reader and reuses one
 * StringBuilder per field position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Agilent.ModularInstruments.Core.Utility;
using System.Collections;
using Agilent.ModularInstruments.Core.ABus;
using Agilent.ModularInstruments.Core.Board;
using Agilent.ModularInstruments.Core.Driver.Register;
using Agilent.ModularInstruments.Core.Events;
using Agilent.ModularInstruments.Core.FileSystem;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.Core.Flash.File;
using Agilent.ModularInstruments.Core.Map;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Properties;
using Agilent.ModularInstruments.Core.Recording;
using Agilent.ModularInstruments.Core.Register;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Software.Module;
using Agilent.ModularInstruments.Trigger;
using Agilent.ModularInstruments.Common.IO;
using Agilent.ModularInstruments;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    public abstract class CommonParentModule : CommonModule
    {
        #region Member Variables And SubModule Class
        /// <summary>
        /// Number of entries: it sizes mEntries, bounds the name search in findEntry and is what
        /// GetBoardCount reports, whether or not every slot has been filled.
        /// </summary>
        protected int mSubModuleCount;

        /// <summary>
        /// Links the name used for lookups and for matching register group names to the board and
        /// sub module it belongs to.
        /// </summary>
        public class SubModuleEntry
        {
            public string Name;
            public AbstractBoard Board;
            public CommonSubModule SubModule;
        }

        /// <summary>
        /// Allocated in the constructor with every slot null. GetBoard, GetSubModule, findEntry and
        /// IsBoardRegGroup dereference slots, so each slot must be assigned before those are used,
        /// or a NullReferenceException follows.
        /// </summary>
        protected SubModuleEntry[] mEntries = null;
        /// <summary>
        /// Latch registered under the name "OnlySelecetCalData" with this class as owner and false
        /// as its initial value. The OnlySelecetCalData property further down reads and writes the
        /// m_OnlySelecetCalData field rather than this latch.
        /// </summary>
        internal SoftwareLatchPropertyBacking m_OnlySelecetCalDataEnabledLatch = SoftwareLatchPropertyBacking.Register("OnlySelecetCalData", typeof(CommonParentModule), false);

        /// <summary>
        /// RaiseSlugEvent does not read this field; it invokes whichever handler it is given, so
        /// this field fires only when it is passed in as the argument.
        /// </summary>
        public EventHandler slugEventHandler = null;
        #endregion

        #region Construct/Initialize/Destruct Functions
        protected CommonParentModule(int subModuleCount, string moduleName, int moduleType,
            ISession visaSession, IRegDriver regDriver,
            Dictionary<string, string> options)
            : base(moduleName, moduleType, visaSession, regDriver, options)
        {
            //options
            mSubModuleCount = subModuleCount;
            mEntries = new SubModuleEntry[subModuleCount];

            //Indicates if the initialization of CAL VALUE table occures
            bool bNoTab = false;
            // Only a value that bool.TryParse accepts as true, such as "true" or "True", turns the
            // option on. A missing key or a value like "yes" or "1" leaves false, because TryParse
            // sets its output to false on failure. The options dictionary must not be null here.
            if (options.ContainsKey("WithoutGenerateTable"))
                bool.TryParse(options["WithoutGenerateTable"], out bNoTab);
            WithoutGenerateTable = bNoTab;
            
        }
        #endregion
        public object SubLockObject { get; protected set; }

        public Cal.Common.CalModelCollection CalModel { get; protected set; }

        public TRxConfig TRxConfiguration { get; protected set; }

        internal bool WithoutGenerateTable { get; set; }

        /// <summary>
        /// Called from PostRegCreationInit before the base initialization, so the boards exist by
        /// the time the base runs. RfFlashSpiAddrReg arrives as null when the five-argument
        /// override is the entry point.
        /// </summary>
        public abstract void CreateAllBoards(IBitField PlugInJtagEnable, IBitField FlashError, IBitField RfFlashError,
                                        Reg32T<SlugFlashCmdBF> RfFlashCmdReg, Reg32 RfFlashLockReg, Reg32 RfFlashSpiAddrReg);
        #region IModule implementation
        public override int GetBoardCount()
        {
            // This is the configured count, not a count of filled entries.
            return mSubModuleCount;
        }
        public override ICommonBoard GetBoard(int BoardIndex)
        {
            // The index is not range-checked here; a value outside 0..mSubModuleCount-1 throws
            // IndexOutOfRangeException.
            return mEntries[BoardIndex].Board;
        }
        public virtual ICommonBoard GetBoard(string BoardName)
        {
            // findEntry throws for a name that no entry carries, so this never returns for an
            // unknown name.
            SubModuleEntry entry = findEntry(BoardName);
            return entry.Board;
        }
        /// <summary>
        /// Gets the sub module at the given board index.
        /// </summary>
        /// <param name="BoardIndex"></param>
        /// <returns></returns>
        public virtual CommonSubModule GetSubModule(int BoardIndex)
        {
            return mEntries[BoardIndex].SubModule;
        }
        public virtual CommonSubModule GetSubModule(string BoardName)
        {
            SubModuleEntry entry = findEntry(BoardName);
            return entry.SubModule;
        }
        #endregion
        
        #region AbstractCoreModule implementation
        protected override void PostRegCreationInit(IBitField PlugInJtagEnable, IBitField FlashError, IBitField RfFlashError,
                                           Reg32T<SlugFlashCmdBF> RfFlashCmdReg, Reg32 RfFlashLockReg)
        {
            // Forwards to the six-argument overload with no SPI address register.
            PostRegCreationInit(PlugInJtagEnable, FlashError, RfFlashError,
                                           RfFlashCmdReg, RfFlashLockReg,null);
        }
        protected void PostRegCreationInit(IBitField PlugInJtagEnable, IBitField FlashError, IBitField RfFlashError,
                                           Reg32T<SlugFlashCmdBF> RfFlashCmdReg, Reg32 RfFlashLockReg, Reg32 RfFlashSpiAddrReg)
        {
            // Boards must be created before the base initialization runs, hence this order.
            CreateAllBoards(PlugInJtagEnable, FlashError, RfFlashError, RfFlashCmdReg, RfFlashLockReg, RfFlashSpiAddrReg);

            base.PostRegCreationInit(PlugInJtagEnable, FlashError, RfFlashError, RfFlashCmdReg, RfFlashLockReg);
        }
        
		#endregion


        internal void GenerateRegListFile(string FilePath)
        {
            // A null board name selects every group that belongs to any entry.
            GenerateRegListFile(FilePath, null);
        }
        /// <summary>
        /// Writes a CSV register map: a header, then for each selected group the group name
        /// followed by one line per bit field of each register, and a blank line after the group.
        /// Register names arrive as name/address pairs, and each definition arrives as size, type,
        /// then name/start bit/bit size triples. For the definition "32,RW,En,0,1,Mode,1,3" there
        /// are (8-2)/3 = 2 fields. The first line carries the group, register, address, 32, RW, En,
        /// 0, 1, an empty Component Name cell and the latch name "Receiver Reg-En". The second line
        /// starts with five empty cells.
        /// </summary>
        internal void GenerateRegListFile(string FilePath, string BoardName)
        {
            using (TextWriter tw = new StreamWriter(FilePath))
            {
                string firstLine = "Board Name" + "," + "Reg Name" + "," + "Address" + "," + "Reg Size" + "," + "Reg Type" + "," + "BitField Name" + "," + "Start Bit" + "," + "Bit Size" + "," + "Component Name" + "," + "Latch Name";
                tw.WriteLine(firstLine);
                //read each register and write into file
                string oTargetSubModuleName = null;
                // Each generated latch name is prefixed "Source" only when this object is a
                // SourceModule; any other derived module gets "Receiver".
                if (this is Agilent.MimeVia.ModuleDriver.TRxModule.Source.SourceModule) oTargetSubModuleName = "Source";
                else oTargetSubModuleName = "Receiver";
                string regGroupsString = base.GetRegisterGroups();
                // The group list is one comma-separated string; an empty string yields a single
                // empty group name, which is then filtered like any other.
                string[] regGroups = regGroupsString.Split(',');
                foreach(string regGrp in regGroups)
                {
                    //check if group name contains slot name, such as TxMmicHw, RxMmicHw, TxMmic2Hw, RxMmic2Hw, TxRfHw & RxRfHw, etc.
                    if (BoardName == null)
                    {
                        if (!IsBoardRegGroup(regGrp))
                            continue;
                    }
                    else
                    {
                        // This is a plain substring test, so a short board name can match several
                        // groups.
                        if (!regGrp.Contains(BoardName))
                            continue;
                    }
                    
                        tw.Write(regGrp);

                        string regNamesString = base.GetRegisterNames(regGrp);
                        string[] regNames = regNamesString.Split(',');
                        // Names arrive as name,address pairs. Integer division drops an unpaired
                        // trailing element, and an empty name list gives no registers.
                        for (int i = 0; i < regNames.Length / 2; i++)
                        {
                            string aBuiltLine = "," + regNames[2 * i] + "," + regNames[2 * i + 1];
                            string regDef = base.GetRegisterDefinition(regGrp, regNames[2 * i]);
                            string[] regDefs = regDef.Split(',');
                            // The first two definition items are size and type; a definition with
                            // fewer than two items throws IndexOutOfRangeException here.
                            aBuiltLine = aBuiltLine + "," + regDefs[0] + "," + regDefs[1];
                            // A definition holding only size and type gives 0 fields, so nothing
                            // is written for that register even though its line was started.
                            int nBitFieldCount = (regDefs.Length - 2) / 3;
                            for (int j = 0; j < nBitFieldCount; j++)
                            {
                                // A lone field named "Value" stands for a register without bit
                                // fields. Dashes fill the three bit-field columns, and the latch
                                // name gets no field suffix.
                                if (nBitFieldCount == 1 && regDefs[2] == "Value")// if only one BitField and BitField name is "Value", it means there are no bit fields in this register
                                {
                                    aBuiltLine = aBuiltLine + ",-,-,-,," + oTargetSubModuleName + " " + regNames[2 * i];
                                }
                                else
                                {
                                    aBuiltLine = aBuiltLine + "," + regDefs[3 * j + 2] + "," + regDefs[3 * j + 3] + "," + regDefs[3 * j + 4] + "," + "," + oTargetSubModuleName + " " + regNames[2 * i] + "-" + regDefs[3 * j + 2];
                                }
                                tw.WriteLine(aBuiltLine);
                                // Later fields of the same register start with five empty cells,
                                // so they line up under BitField Name.
                                aBuiltLine = ",,,,";
                            }//end for each register field
                        }//end for each register
                        // Ends the line started by the group name when the group has no registers;
                        // otherwise it leaves a blank line between groups.
                        tw.WriteLine("");
                }//end for each register group
                tw.Close();
                tw.Dispose();
            }//end using
        }

        

        private bool IsBoardRegGroup(string groupName)
        {
            // Returns true as soon as the group name contains any entry's Name as a substring;
            // entries are checked in array order.
            foreach (SubModuleEntry submod in mEntries)
            {
                if (groupName.Contains(submod.Name)) return true;
            }
            return false;
        }

        public void RaiseSlugEvent(EventHandler slugEventHandler)
        {
            // The sender is always this module and the arguments are a fresh empty EventArgs; a
            // null handler is silently ignored.
            if (slugEventHandler != null)
                slugEventHandler(this, new EventArgs());
        }

        /// <summary>
        /// This class never calls these four hooks itself; derived classes define what they parse
        /// and wire.
        /// </summary>
        public abstract void SlugEventParser(object sender, EventArgs args);
        public abstract void InitEvent();

        public abstract void AddSlugEvent();

        public abstract void RemoveSlugEvent();

        private SubModuleEntry findEntry(string Name)
        {
            // Linear search over the first mSubModuleCount slots using ==, which is an ordinal,
            // case-sensitive comparison; if names repeat, the first match wins.
            for (int j = 0; j < mSubModuleCount; j++)
            {
                SubModuleEntry entry = mEntries[j];
                if (mEntries[j].Name == Name)
                    return entry;
            }

            // Reached only when no entry name equals the requested one.
            throw new Exception(string.Format("Invalid board name: {0}", Name));
        }


        /// <summary>
        /// Snapshot of the six trigger attributes that SaveTriggers copies out and RecallTriggers
        /// writes back.
        /// </summary>
        public class TriggersState
        {
            public double Duration;
            public Boolean Invert;
            public TriggerMode Mode;
            public TriggerPolarity Polarity;
            public TriggerDirection Direction;
            public TriggerSource OutputPortSource;
        }

        /// <summary>
        /// Holds only one snapshot and stays null until the first SaveTriggers call.
        /// </summary>
        TriggersState[] TriggerBackup = null;
        /// <summary>
        /// Save all the triggers attributes. 
        /// </summary>
        /// <param name="triggers"></param>

        public void SaveTriggers(ICoreTrigger[] triggers)
        {
            // The array is reallocated only when the trigger count changes, so a second save with
            // the same count overwrites the previous snapshot in place.
            if (null == TriggerBackup || triggers.Length != TriggerBackup.Length)
            {
                TriggerBackup = new TriggersState[triggers.Length];
                for (int i = 0; i < triggers.Length; i++)
                {
                    TriggerBackup[i] = new TriggersState();
                }
            }
            for (int i = 0; i < triggers.Length; i++)
            {
                TriggerBackup[i].Duration = triggers[i].Duration;
                TriggerBackup[i].Invert = triggers[i].Invert;
                TriggerBackup[i].Mode = triggers[i].Mode;
                TriggerBackup[i].Polarity = triggers[i].Polarity;
                TriggerBackup[i].Direction = triggers[i].Direction;
                TriggerBackup[i].OutputPortSource = triggers[i].OutputPortSource;
            }
        }
        public void RecallTriggers(ICoreTrigger[] triggers)
        {
            // With no snapshot yet, or with a different trigger count, nothing is restored and no
            // error is raised.
            if (null == TriggerBackup || triggers.Length != TriggerBackup.Length)
            {
                return;
            }
            for (int i = 0; i < triggers.Length; i++)
            {
                triggers[i].Duration = TriggerBackup[i].Duration;
                triggers[i].Invert = TriggerBackup[i].Invert;
                triggers[i].Mode = TriggerBackup[i].Mode;
                triggers[i].Polarity = TriggerBackup[i].Polarity;
                triggers[i].Direction = TriggerBackup[i].Direction;
                triggers[i].OutputPortSource = TriggerBackup[i].OutputPortSource;
            }
        }
        /// <summary>
        /// Backed by the plain protected field below, which defaults to false.
        /// </summary>
        public bool OnlySelecetCalData
        {
            get { return m_OnlySelecetCalData; }
            set { m_OnlySelecetCalData = value; }
        }
        protected bool m_OnlySelecetCalData = false;
        private eMimoRole mMIMORole;
        /// <summary>
        /// Plain stored value; setting it has no other effect in this class.
        /// </summary>
        public eMimoRole MimoRole
        {
            get { return mMIMORole; }
            set
            {
                mMIMORole = value;
            }
        }
    }
    
    /// <summary>
    /// Parses delimited text one record per Read call. A field can be quoted with either ' or ", a
    /// doubled quote inside a quoted field is a literal quote, and unquoted fields lose leading and
    /// trailing spaces and tabs. End of input is signalled internally by the character '\0', so a
    /// NUL character in the data also ends parsing.
    /// </summary>
    public class CsvReader
    {
        private const int EOF = 65535;
        private readonly TextReader _r;
        private readonly char[] _buffer;
        /// <summary>
        /// One StringBuilder per field position, reused across records; it can hold more entries
        /// than the current record's _fields.
        /// </summary>
        private readonly ArrayList _values;
        private int _fields;
        /// <summary>
        /// _pos and _used mark the next unread character and the number of valid characters in
        /// _buffer.
        /// </summary>
        private int _pos;
        private char _quoteChar;
        private char _colDelim = ',';
        private int _used;

        public CsvReader(Stream stm, int bufsize)
        {
            // The StreamReader detects the encoding from a byte order mark.
            _r = new StreamReader(stm, true);
            // With a bufsize of 0, every ReadChar reports end of input.
            _buffer = new char[bufsize];
            _values = new ArrayList();
        }

        public CsvReader(TextReader stm, int bufsize)
        {
            _r = stm;
            _buffer = new char[bufsize];
            _values = new ArrayList();
        }

        private TextReader Reader
        {
            get { return _r; }
        }

        private char QuoteChar
        {
            get { return _quoteChar; }
        }

        private char Delimiter
        {
            get
            {
                return _colDelim;
            }
            set
            {
                _colDelim = value;
            }
        }

        public int FieldCount
        {
            get { return _fields; }
        }

        /// <summary>
        /// Field count without trailing empty fields: for the fields "a","","b","","" this walks
        /// back from index 4 to index 2 and returns 3.
        /// </summary>
        public int PopulatedFieldCount
        {
            get
            {
                int i = _fields - 1;
                while (i >= 0 && ((StringBuilder)_values[i]).Length == 0)
                {
                    i--;
                }

                return i + 1;
            }
        }

        /// <summary>
        /// Not checked against FieldCount. An index at or above FieldCount, but below the number of
        /// builders already created, returns text left over from an earlier, longer record.
        /// </summary>
        public string this[int i]
        {
            get
            {
                return _values[i].ToString();
            }
        }

        /// <summary>
        /// Returns 0 at end of input. Otherwise the record's fields are available through the
        /// indexer, and the return value is the number of line feeds skipped before the record plus
        /// one.
        /// </summary>
        public int Read()
        {
            int lines;
            int ch;

            _fields = 0;

            ch = ReadChar();
            if (ch == 0)
            {
                return 0;
            }

            // A line feed at the very start is the second half of a CR LF that ended the previous
            // record, which stopped at the CR, so it is dropped without being counted.
            if (ch == '\n')
            {
                ch = ReadChar();
            }

            // Blank lines and leading spaces before the record are skipped, and each line feed
            // among them adds one to the returned count.
            for (lines = 0; ch == '\n' || ch == '\r' || ch == ' ';
                    ch = ReadChar())
            {
                if (ch == '\n')
                {
                    lines++;
                }
            }

            if (ch == 0)
            {
                return 0;
            }

            // Each pass reads one field; the record ends at a CR, an LF or end of input outside
            // quotes.
            for (; ch != 0 && ch != '\r' && ch != '\n'; )
            {
                StringBuilder sb = AddField();
                // Spaces and tabs before a field are skipped, including before an opening quote.
                for (; ch != 0 && (ch == ' ' || ch == '\t'); ch = ReadChar())
                {
                }

                if (ch == '\'' || ch == '"')
                {
                    // The quote that opens the field is the one that closes it, so the other quote
                    // character is ordinary text inside it, and line breaks and delimiters inside
                    // the quotes are kept. Example: "say ""hi"", ok" reads as say "hi", ok.
                    _quoteChar = (char)ch;
                    //quoted field, ignore delim
                    ch = ReadChar();
                    bool quoteEnd = false;
                    while (!quoteEnd && ch != 0)
                    {
                        while (ch != 0 && ch != _quoteChar)
                        {
                            sb.Append((char)ch);
                            ch = ReadChar();
                        }

                        if (ch == _quoteChar)
                        {
                            quoteEnd = true;
                            ch = ReadChar();
                            if (ch == _quoteChar)
                            {
                                quoteEnd = false;
                                sb.Append((char)ch);
                                ch = ReadChar();
                            }
                        }
                    }

                    // Anything between the closing quote and the next delimiter or line end is
                    // discarded.
                    while (ch != 0 && ch != '\n' && ch != '\r' && ch != _colDelim)
                    {
                        ch = ReadChar();
                    }
                }
                else
                {
                    //non-quoted field
                    while (ch != 0 && ch != _colDelim && ch != '\n' && ch != '\r')
                    {
                        sb.Append((char)ch);
                        ch = ReadChar();
                    }

                    // Trailing spaces and tabs are trimmed only from unquoted fields.
                    while (sb.Length > 0 && (sb[sb.Length - 1] == ' ' || sb[sb.Length - 1] == '\t'))
                    {
                        sb.Length--;
                    }
                }

                if (ch == _colDelim)
                {
                    ch = ReadChar();
                    // A delimiter directly before a line break adds an empty last field, so "a,b,"
                    // followed by a newline gives 3 fields. At end of input, the same trailing
                    // delimiter adds no field.
                    if (ch == '\n' || ch == '\r')
                    {
                        sb = AddField(); //add an empty field
                    }
                }
            }

            lines++;

            return lines;
        }

        public string[] GetPopulatedFields()
        {
            return GetPopulatedFields(0);
        }

        public string[] GetPopulatedFields(int desiredFieldCount)
        {
            // Keeps every populated field and pads with trailing empty fields up to
            // desiredFieldCount, but never beyond FieldCount. With FieldCount 5 and 3 populated
            // fields, desired 4 gives 4, desired 10 gives 5 and desired 0 gives 3.
            int numFields = Math.Max(PopulatedFieldCount, Math.Min(desiredFieldCount, FieldCount));

            string[] fields = new string[numFields];
            for (int i = 0; i < numFields; ++i)
            {
                fields[i] = this[i];
            }

            return fields;
        }

        private char ReadChar()
        {
            // Refills the whole buffer once every character in it has been handed out.
            if (_pos == _used)
            {
                _pos = 0;
                _used = _r.Read(_buffer, 0, _buffer.Length);
            }

            // The reader returned nothing, which is taken as end of input; later calls try to read
            // again.
            if (_pos == _used)
            {
                return '\0';
            }

            return _buffer[_pos++];
        }

        private StringBuilder AddField()
        {
            // A new builder is created only when the record has more fields than any earlier one.
            if (_fields == _values.Count)
            {
                _values.Add(new StringBuilder());
            }

            StringBuilder sb = (StringBuilder)_values[_fields++];
            sb.Length = 0;
            return sb;
        }
        public void Close()
        {
            // Closes the underlying reader, including one handed to the TextReader constructor.
            _r.Close();
        }
    }

}
