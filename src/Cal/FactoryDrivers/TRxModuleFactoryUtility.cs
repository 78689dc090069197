/*
 * Extension helpers for factory work on a TRx module turn each board's identity into a nine-field
 * comma-separated header string and write such strings back, using GetBoardIndex to map a header's
 * hardware ID to a board index. Headers for the pseudo board indices TrxBoardIndex and
 * TrxMNIDIndex are read from and written to the module's SecureSettings instead of the board
 * service. Writing them needs a phrase computed by an external adjuster assembly that is loaded at
 * run time. Other helpers list ABus test point readings, build a latch map from software latch
 * names and register definitions, and read or write CalModel tables by flat index, optionally
 * scaled by 1000.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Secure;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using System.IO;
using System.Reflection;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers
{
    public static class TRxModuleFactoryUtility
    {
        /// <summary>
        /// Hardware IDs carried in the first header field; GetAssemblyName returns them per board
        /// and GetBoardIndex maps them back to board indices.
        /// </summary>
        public const int HardwareIDForBBG = 136;
        public const int HardwareIDForModulator = 137;
        public const int HardwareIDForWDIF = 138;
        public const int HardwareIDForDownConverter = 139;
        public const int HardwareIDForRFIO = 140;
        public const int HardwareIDForRFIO_C2 = 175;
        public const int HardwareIDForRFIO_C25 = 193;
        public const int HardwareIDForPowerSupply = 141;
        public const int HardwareIDForTRX = 142;

        /// <summary>
        /// A const may refer to one declared after it, so this is 256. It and TrxMNIDIndex (257)
        /// are pseudo board indices that route header reads to SecureSettings instead of the board
        /// service.
        /// </summary>
        public const int TrxBoardIndex = TrxMNIDIndex - 1;
        public const int TrxMNIDIndex = 257;

        /// <summary>
        /// The board count is pulled directly from the driver.
        /// It represents the driver number of edit-able assemblies
        /// </summary>
        public static void GetAllAssemblyHeaders(this IModule module, out string[] headerString, bool getModuleHeader)
        {
            int numberOfBoards = module.Service.GetBoardCount();

            // When the module header is requested, two extra slots follow the boards: with 4
            // boards the array holds 6 entries, index 4 being the TRX header (board 256) and index
            // 5 the MNID header (board 257).
            int totalAssemblies = getModuleHeader ? numberOfBoards + 2 : numberOfBoards;
            headerString = new string[totalAssemblies];
            for (int index = 0; index < numberOfBoards; index++)
            {
                headerString[index] = GetAssemblyHeader(module, index);
            }

            if (getModuleHeader)
            {
                headerString[numberOfBoards] = GetAssemblyHeader(module, TrxBoardIndex);
                headerString[numberOfBoards + 1] = GetAssemblyHeader(module, TrxMNIDIndex);
            }
        }

        /// <summary>
        /// Returns nine comma-separated fields in this order: hardware ID, hardware revision, part
        /// number, serial number, material revision, OfRevision value, board name, option flags and
        /// a trailing 0. This is the layout SetAssemblyHeader parses.
        /// </summary>
        public static string GetAssemblyHeader(this IModule module, int boardNum)
        {
            int hwid;
            string boardName;
            var sb = new System.Text.StringBuilder();
            if (boardNum == TrxBoardIndex)
            {
                //This is the FOV board. A special case when it comes to secure data.

                //For TRX, MFG# and SN# should be the same as MNID
                SecureSettings secureData = module.SecureSettings as SecureSettings;
                // The TRX name is the pending system identification, or the parenthesised default
                // name when that is blank; hwid becomes HardwareIDForTRX through the
                // GetAssemblyName lookup.
                boardName = module.GetAssemblyName(TrxBoardIndex, secureData.PendingSystemIdentification, out hwid);

                // Manufacturing and serial numbers fill the part and serial slots that Twiddler
                // later reads back as fields 2 and 3; the revision slots are written as 0 and the
                // hardware options take the option flags slot.
                return string.Format(
                 "{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                 hwid,
                 0,
                secureData.ManufacturingNumber,
                secureData.SerialNumber,   
                 0,
                 0,
                 boardName,
                 secureData.HardwareOptions,
                 0);
            }
            else if (boardNum == TrxMNIDIndex)
            {
                //This is the FOV.MNID board. A special case when it comes to secure data.
                SecureSettings secureData =  module.SecureSettings as SecureSettings;

                // The MNID header carries hardware ID 0 and the asset number in the part number
                // slot, with an empty serial field.
                return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                0,
                0,
                secureData.AssetNumber,
                "",
                0,
                0,
                Transceiver.TrxGenericName + " MNID",
                 0,
                 0);
            }
            else
            {
                // A blank, "-" or "None" name from the service is replaced by this board's default
                // name in parentheses, such as "(Downconverter)" for receiver board 1.
                boardName = module.GetAssemblyName(boardNum, module.Service.GetBoardName(boardNum), out hwid);

                ushort tempRev = module.Service.GetBoardHardwareRevision(boardNum);

            // Each field is followed by a comma except the trailing 0, giving exactly nine fields
            // in the same order as the secure-data branches above.
            sb.Append(hwid); sb.Append(",");
            sb.Append(tempRev & 0x1f);/*Takes the low five bits as the officially hardware revision.*/sb.Append(",");
            sb.Append(module.Service.GetBoardPartNumber(boardNum)); sb.Append(",");
            sb.Append(module.Service.GetBoardSerialNumber(boardNum)); sb.Append(",");
            sb.Append(module.Service.GetBoardMaterialRevision(boardNum)); sb.Append(",");
            sb.Append(module.Service.GetBoardOfRevision(boardNum)); sb.Append(",");
            sb.Append(boardName); sb.Append(",");
            sb.Append(module.Service.GetBoardOptionFlags(boardNum)); sb.Append(",");
                sb.Append(0);

            return sb.ToString();
        }
        }

        /// <summary>
        /// Parses a header in GetAssemblyHeader's layout, finds the board from its hardware ID and
        /// writes the fields; returns false when the ID maps to no board on this module type.
        /// </summary>
        public static bool SetAssemblyHeader(this IModule module, string headerString, bool finishWriteBoardHeader)
        {
            string[] headerSubStrings = new string[9];
            // Split alone decides the field count; a header with fewer than eight fields throws
            // IndexOutOfRangeException when the fields below are read.
            headerSubStrings = headerString.Split(',');

            // int.Parse throws FormatException if the first field is not an integer, before any
            // board is touched.
            int driverBoardNum = int.Parse(headerSubStrings[0]);
            int boardNum = GetBoardIndex(module, driverBoardNum);

            if (boardNum == -1)
            {
                return false;
            }

            if (boardNum == TrxBoardIndex)
            {
                TRxModuleFactoryUtility.Twiddler(module, headerSubStrings);
                return finishWriteBoardHeader; //Need to return if we're also writing the MNID or not
            }

            ushort tempbn = System.Convert.ToUInt16(driverBoardNum);
            ushort tempRev = System.Convert.ToUInt16(headerSubStrings[1]);
            // Packs the low 11 bits of the hardware ID above the low 5 bits of the revision: ID
            // 139 with revision 3 gives (139 << 5) | 3 = 4451. Reading it back through
            // GetAssemblyHeader keeps only the low 5 bits, 3.
            ushort HWC2RevInfo = (ushort)(((tempbn & 0x7ff) << 5) | (tempRev & 0x1f));

            module.Service.SetBoardHardwareRevision(boardNum, HWC2RevInfo);
            module.Service.SetBoardPartNumber(boardNum, headerSubStrings[2]);
            module.Service.SetBoardSerialNumber(boardNum, headerSubStrings[3]);
            module.Service.SetBoardMaterialRevision(boardNum, headerSubStrings[4]);
            // Only the first character of the sixth field is stored, and an empty field throws
            // IndexOutOfRangeException.
            module.Service.SetBoardOfRevision(boardNum, headerSubStrings[5][0]);
            module.Service.SetBoardName(boardNum, headerSubStrings[6]);
            module.Service.SetBoardOptionFlags(boardNum, Convert.ToUInt16(headerSubStrings[7]));

            string input = "";
            // BoardWrite is issued last, once every field above has been set through the service.
            module.Service.BoardWrite(boardNum, input);

            return true;
        }

        /// <summary>
        /// Writes a TRX or MNID header into SecureSettings. Header fields 2, 3, 6 and 7 carry
        /// manufacturing number, serial number, name and hardware options, matching
        /// GetAssemblyHeader's TRX layout.
        /// </summary>
        internal static void Twiddler(IModule module, string[] headerString)
        {
            string mfg = headerString[2];
            string sn  = headerString[3];
            string name = headerString[6];
            string options = headerString[7];

            // Both checks throw before Clear or any pending value is touched, so a rejected header
            // changes no secure state.
            if (headerString[0] != "142")
            {
                throw new System.Exception("Hardware not supported");
            }

            if (!name.Contains("M94"))
            {
                throw new System.Exception("Hardware not supported");
            }

            // We do both ManufacturingNumber and AssetNumber IDs because they map to 
            // the same location in TRx

            SecureSettings secureInfo = module.SecureSettings as SecureSettings;

            secureInfo.Clear();
                       
            //If this is the MNID assembly, we should NOT write the Mfg & SN.
            if (name.Contains("MNID"))
            {
                // For an MNID header only field 2 is staged, as the asset number; serial number,
                // name and options are not assigned.
                secureInfo.PendingAssetNumber = mfg; 
            }
            else
            {
                secureInfo.PendingManufacturingNumber = mfg; 
                secureInfo.PendingSerialNumber = sn;
                secureInfo.PendingSystemIdentification = name;
                // Convert.ToInt64 throws FormatException if field 7 is not an integer, and by then
                // Clear has already run.
                secureInfo.PendingHardwareOptions  = System.Convert.ToInt64(options);
            }
            // The phrase passed to Write is computed by GetTwiddled from the current Seed and a
            // fixed second argument; any failure there throws before Write runs.
            string twiddledPhrase = GetTwiddled(secureInfo.Seed, "TWIDDLE_PHRASE_PLACEHOLDER");

            secureInfo.Write(SecureWriteType.Unlocked, twiddledPhrase);
        }


        /// <summary>
        /// Loads the adjuster assembly from the Program Files folder, creates an instance of its
        /// Adjuster type and invokes the public Twiddle method with both arguments. The result is
        /// returned as a string, or null if it is not one.
        /// </summary>
        internal static string GetTwiddled(string foo, string boo)
        {
            // stage records the last step reached. Every failure, including those thrown inside
            // the try, is rethrown as a plain exception whose message ends in that number; for
            // example, 3 means the Twiddle method was not found.
            int stage = 0;
            try
            {
                    string localPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    String filePath = Path.Combine(localPath, @"Agilent\OF_UTILS\Adjuster\Agilent.MimeVia.TRxAdjuster.dll");

                    if (!File.Exists(filePath))
                        throw new Exception(string.Format("Error Loading Utility {0}", stage));

                    stage = 1;
                    Assembly assembly = Assembly.LoadFrom(filePath);
                    if (assembly == null)
                        throw new Exception(string.Format("Error Loading Utility {0}", stage));

                    stage = 2;
                Type type = assembly.GetType("Agilent.MimeVia.TRxAdjuster.Adjuster");
                    if (type == null)
                        throw new Exception(string.Format("Error Loading Utility {0}", stage));

                    stage = 3;
                    MethodInfo mi = type.GetMethod("Twiddle");
                    if (mi == null)
                        throw new Exception(string.Format("Error Loading Utility {0}", stage));

                    stage = 4;
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // type; exceptions from the constructor report stage 4, and exceptions from
                    // Twiddle itself report stage 5.
                    object obj = Activator.CreateInstance(type);
                    stage = 5;
                    object z = mi.Invoke(obj, new object[] { foo, boo });
                    stage = 6;
                    return z as string;
            }
            catch (Exception)
            {
                throw new Exception(string.Format("Error Loading Utility {0}", stage));
            }
        }




        /// <summary>
        /// Returns the given name unless it is null, empty, "-" or "None", in which case the
        /// default board name is wrapped in parentheses; hwId always comes from the default lookup.
        /// </summary>
        public static string GetAssemblyName(this IModule module, int boardNum, string name, out int hwId)
        {
            string DefaultName = GetAssemblyName(module, boardNum, out hwId);
            if (name == null || name == "" || name == "-" || name == "None")
                return "(" + DefaultName + ")";
            else
                return name;
        }
        /// <summary>
        /// Supplies default names and hardware IDs by module type and board index. The TRX pseudo
        /// index is checked first, so it resolves for any module type.
        /// </summary>
        public static string GetAssemblyName(this IModule module, int boardNum, out int hwId) 
        {
	        if (boardNum == TrxBoardIndex)
	        {
		        hwId = HardwareIDForTRX;
		        return Transceiver.TrxGenericName + " TRX";
	        }

	        if (module is SourceModule)
	        {
		        switch (boardNum)
		        {
		        case 0:
			        hwId = HardwareIDForBBG;
			        return "Baseband Generator";
		        case 1:
			        hwId = HardwareIDForModulator;
			        return "ModulatorSrcOutput";
		        }
	        }
	        else if (module is ReceiverModule)
	        {
		        switch (boardNum)
		        {
		        case 0:
			        hwId = HardwareIDForWDIF;
			        return "Wideband Digitizer";
		        case 1:
			        hwId = HardwareIDForDownConverter;
			        return "Downconverter";
		        case 2:

			        // RFIO takes its hardware ID from Transceiver rather than from the constants
			        // in this class.
			        hwId = Transceiver.HardwareIDForRFIO;
			        return "RFIO";
		        case 3:
			        hwId = HardwareIDForPowerSupply;
			        return "Power Supply";
		        }
	        }

	        // Any other index, or a module that is neither a SourceModule nor a ReceiverModule,
	        // gets ID 0 and "None", which the overload above shows as "(None)" when the given name
	        // is blank too.
	        hwId = 0;
	        return "None";
        }



        //This function addse test points based on acquiring the Abusnodes.
        //Ensure the calmodel is initialized before executing this code.
        public static IDictionary<string, double> GetAllTestPoints(this IModule module)
        {
        
     
            // Reads the comma-separated ABus node names and measures each once, keeping element 0
            // of the returned array under the node's name; a repeated name throws
            // ArgumentException from Dictionary.Add.
            Dictionary<string, double> testPointContainer  = new Dictionary<string, double>();

             string[] collectedTestNames  = new string [0];

            //Get the TestPoints
            collectedTestNames = module.Service.GetABusNodeNames().Split(',');
            // Get the test points and their mnemonics and build
            // the data structure that holds them.
            for (int tp = 0; tp < collectedTestNames.Length; tp++)
            {
                double[] getval = module.Service.MeasureABus(collectedTestNames[tp], 800, 1, 0, 1); 
                testPointContainer.Add(collectedTestNames[tp], getval[0]);
            }

            return testPointContainer;
        }

        /// <summary>
        /// Register names sit at the even positions of the split list, so every other entry is
        /// taken: "A,1;B,2" splits to A, 1, B, 2 and yields A and B.
        /// </summary>
        private static List<string> GetRegisterNamesByGroupName(IModule module, String groupName)
        {
            // Get all the register names in this group.
            string registerNames = module.Service.GetRegisterNames(groupName);
            char[] regSep = { ',', ';' };
            string[] individualRegisters = registerNames.Split(regSep, StringSplitOptions.RemoveEmptyEntries);

            var regListing = new List<string>();

            for (int f = 0; f < individualRegisters.Length; f += 2)
            {
                // Get register name
                regListing.Add(individualRegisters[f]);
            }
            return regListing;
        }
        //This initializes all latches container
        public static void GetLatches(this IModule module, ref Dictionary<LatchDef, ITRxModuleLatchAccess> latchContainer)
        {
            // Build all softlatches
            latchContainer = new Dictionary<LatchDef, ITRxModuleLatchAccess>();

            //Add Software Latches
            string[] temparray = module.Service.GetSoftwareLatchNames().Split(',');
            // Any map the caller passed in has already been replaced by a new one. Software
            // latches are added first, one LatchDef with Read access and an empty register name
            // per non-empty name.
            foreach (var name in temparray)
            {
                // Skipping empty names drops the empty entries that Split yields for an empty list
                // or doubled commas.
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                var latch = new LatchDef(
                    name, /* name */
                    "SoftwareLatches",	/* register group name */
                    "", /* register name */
                    LatchAccessType.Read,	/* access type*/
                    0,	/* bit Start*/
                    0,	/* bitLength*/
                    1,	/* dataSize*/
                    LatchType.Software);

                var soft = new TRxModuleLatchAccess(latch, module);

                latchContainer.Add(latch, soft);
            }

            //Add Register Latches
            string[] registerGroups = module.Service.GetRegisterGroups().Split(',');
            // Register latches follow, built group by group; the group named "Buffers" is skipped
            // entirely.
            foreach (string regGrp in registerGroups)
            {
                if (regGrp == "Buffers")
                {
                    continue;
                }

                // A register whose name already appears as the RegisterName of any key is skipped,
                // so a register listed in several groups is only added from the first of them.
                foreach (string regName in GetRegisterNamesByGroupName(module, regGrp))
                {
                    // only deal with registers that are not already there
                    if (latchContainer.Keys.Any(k => k.RegisterName == regName))
                    {
                        continue;
                    }

                    try
                    {
                        char[] regSep = { ',', ';' };
                        // The definition splits on commas and semicolons into the data size, the
                        // access types joined by '|', and then triplets of field name, bit start
                        // and bit length.
                        string[] grpInfo = module.Service.GetRegisterDefinition(regGrp, regName).Split(regSep, StringSplitOptions.RemoveEmptyEntries);
                        int dataSize = int.Parse(grpInfo[0]);

                        char[] accessTypeSep = { '|' };
                        string[] accessTypeStr = grpInfo[1].Split(accessTypeSep, StringSplitOptions.RemoveEmptyEntries);
                        LatchAccessType latchAccessType = LatchAccessType.None;
                        for (int i = 0; i < accessTypeStr.Length; i++)
                        {
                            // Each access type name is parsed case-sensitively and ORed in, so
                            // "Read|Write" gives Read | Write; an unknown name throws
                            // ArgumentException, which propagates out of GetLatches.
                            latchAccessType |= (LatchAccessType)Enum.Parse(typeof(LatchAccessType), accessTypeStr[i], false);
                        }

                        // Determine if we are dealing with a normal register or a bit field
                        LatchType reglatchType;
                        // Five or fewer fields mean a single triplet, treated as a plain register
                        // whose triplet name is ignored; six or more mean bit fields. For example
                        // [32, Read, X, 0, 32] gives one Register latch named "" covering bits 0
                        // to 31.
                        if (grpInfo.Length <= 5)
                        {
                            reglatchType = LatchType.Register;
                        }
                        else
                        {
                            // This is a bitfield entry.
                            reglatchType = LatchType.BitField;

                            // build the complete register
                            var latch = new LatchDef(
                                "",		                    /* name */
                                regGrp,		                /*register group name */
                                regName,	                /* register name */
                                latchAccessType,            /* access type*/
                                0,		                    /* bit Start*/
                                int.Parse(grpInfo[0]),      /* bitLength*/
                                1,		                    /* dataSize*/
                                LatchType.Register);

                            // For bit-field registers a whole-register latch is added first, with
                            // its bit length taken from the data size field. For [16, Read, F0, 0,
                            // 4, F1, 4, 12] that is 16, followed by latches F0 (bits 0 to 3) and
                            // F1 (bits 4 to 15).
                            var temp = new TRxModuleLatchAccess(latch, module);

                            latchContainer.Add(latch, temp);
                        }

                        // handle the bit fields (if there are any)
                        for (int i = 2; i < grpInfo.Length; i += 3)
                        {
                            // Register entries keep an empty latch name; only bit-field entries
                            // take the triplet's name.
                            string bitFieldName = String.Empty;
                            if (reglatchType == LatchType.BitField)
                            {
                                bitFieldName = grpInfo[i];
                            }
                            var bitStart = int.Parse(grpInfo[i + 1]);
                            var bitLen = int.Parse(grpInfo[i + 2]);

                            var bitLatch = new LatchDef(
                                bitFieldName,
                                regGrp,
                                regName,
                                latchAccessType,
                                bitStart,	/* bitStart length*/
                                bitLen,
                                1,	/* dataSize*/
                                reglatchType);

                            var bitCal = new TRxModuleLatchAccess(bitLatch, module);

                            // Dictionary.Add throws ArgumentException if an equal LatchDef key was
                            // already added.
                            latchContainer.Add(bitLatch, bitCal);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        public static string GetFpgaVersionInfo(this IModule module, int boardIndex)
        {
	        return module.Service.GetFpgaVersion(boardIndex);
        }

        /// <summary>
        /// Inverse of the IDs handed out by GetAssemblyName: returns the board index for a header's
        /// hardware ID on this module type, or -1 when none applies.
        /// </summary>
        public static int GetBoardIndex(this IModule module, int hardwareID)
        {
	        if (module is SourceModule)
	        {
                switch (hardwareID)
		        {
	            case HardwareIDForBBG:
			        return 0;
		        case HardwareIDForModulator:
			        return 1;
		        default:
			        return -1;
		        }
	        }
            else if (module is ReceiverModule)
	        {
		        switch (hardwareID)
		        {
		        case HardwareIDForWDIF:
			        return 0;
		        case HardwareIDForDownConverter:
			        return 1;
		        case HardwareIDForRFIO:
        // Three RFIO hardware IDs all map to board 2.
        case HardwareIDForRFIO_C2:
        case HardwareIDForRFIO_C25:
			        return 2;
		        case HardwareIDForPowerSupply:
			        return 3;
		        // Only a ReceiverModule maps the TRX ID to TrxBoardIndex; on a SourceModule that
		        // ID gives -1, so SetAssemblyHeader returns false for a TRX header there.
		        case HardwareIDForTRX:
			        return TrxBoardIndex;
		        default:
			        return -1;
		        }
	        }

	        return -1;
        }

        private static void GetRowAndColumnByIndex(this CommonParentModule module, int fileN, int index, out int row, out int column)
        {
	        int rows, cols;
	        module.CalModel.GetTableSize(fileN, out rows, out cols);

	        // Converts a flat index to a row-major position: with 4 columns, index 10 gives row 2,
	        // column 2. A table reporting 0 columns puts every index in column 0, with the row
	        // equal to the index.
	        row = (cols == 0) ? index : (index / cols);
	        column = (cols == 0) ? cols : (index % cols);
        }

        public static void WriteEECalFileDirect(this CommonParentModule module, int fileN, int[] newData)
        {
	        // Will never be used.
        }

        public static void ReadEECalFileDirect(this CommonParentModule module, int fileN, out int[] newData)
        {
	        // Will never be used.
	        newData = null;
        }

        public static void ClearCalFile(this CommonParentModule module, int fileN)
        {
	        module.CalModel.ResetTableData(fileN);
        }

        /// <summary>
        /// Saves the user cal data for the cal named by the table number: matching cals are flagged
        /// Selected, WriteCalModels runs with the User source, then every cal is deselected.
        /// </summary>
        public static void WriteCalFile(this CommonParentModule module, int fileN)
        {
	        int calId, correctionId;
	        module.CalModel.ParseCalTableNumber(fileN, out calId, out correctionId);

	        // The only thing that matters in the alignments is the cal ID. Find the right one and mark
	        // it as selected.
	        string name = string.Empty;
	        foreach (BaseCal cal in module.CalModel)
	        {
		        if (cal.ID == calId)
		        {
			        cal.Selected = true;
			        name = cal.Name;
		        }
	        }

	        // If no cal has that ID, nothing is written and no Selected flag is changed.
	        if (name == string.Empty)
	        {
		        return;
	        }

	        module.CalModel.WriteCalModels(CalDataSources.User);

	        // The deselect pass clears Selected on every cal, including any that were already
	        // selected before this call.
	        foreach (BaseCal cal in module.CalModel)
	        {
		        cal.Selected = false;
	        }
        }

        /// <summary>
        /// Mirrors WriteCalFile, but loads the user cal data for the matching cal with
        /// LoadCalModels, selecting it only for the duration of the load.
        /// </summary>
        public static void ReadCalFile(this CommonParentModule module, int fileN)
        {
	        int calId, correctionId;
	        module.CalModel.ParseCalTableNumber(fileN, out calId, out correctionId);

	        // The only thing that matters in the alignments is the cal ID. Find the right one and mark
	        // it as selected.
	        string name = string.Empty;
	        foreach (BaseCal cal in module.CalModel)
	        {
		        if (cal.ID == calId)
		        {
			        cal.Selected = true;
			        name = cal.Name;
		        }
	        }

	        if (name == string.Empty)
	        {
		        return;
	        }

	        module.CalModel.LoadCalModels(CalDataSources.User);

	        foreach (BaseCal cal in module.CalModel)
	        {
		        cal.Selected = false;
	        }
        }

        /// <summary>
        /// Stores one value at the flat index's table position. With scaleBy1000 the value is
        /// multiplied first, so 1.25 is stored as 1250; the method always returns true.
        /// </summary>
        public static bool SetCalFileValue(this CommonParentModule module, int fileN, int index, double value, bool scaleBy1000)
        {
            int row, column;
            GetRowAndColumnByIndex(module, fileN, index, out row, out column);

	        if (scaleBy1000)
	        {
		        value = value * 1000;
	        }

	        module.CalModel.SetTableData(fileN, row, column, value);

	        return true;
        }

        /// <summary>
        /// Writes value[0] onward to indices from startindex up to but not including endindex;
        /// start 10 and end 13 write three entries, so value needs at least endindex - startindex
        /// elements.
        /// </summary>
        public static bool SetCalFileRangeValue(this CommonParentModule module, int fileN, int startindex, int endindex, double[] value, bool scaleBy1000)
        {
	        int row, column;

	        for (int i = startindex; i < endindex; i++)
	        {
                GetRowAndColumnByIndex(module, fileN, i, out row, out column);
                
                if (scaleBy1000)
		        {
			        // Scaling rewrites the caller's array in place, so passing the same array
			        // twice scales it twice.
			        value[i - startindex] = value[i - startindex] * 1000;
		        }

                module.CalModel.SetTableData(fileN, row, column, value[i - startindex]);
	        }

	        return true;
        }

        /// <summary>
        /// Reads one value and, with divideBy1000, divides it, undoing SetCalFileValue's scaling so
        /// that 1250 is returned as 1.25; the method always returns true.
        /// </summary>
        public static bool GetCalFileValue(this CommonParentModule module, int fileN, int index, out double value, bool divideBy1000)
        {
	        int row, column;
	        GetRowAndColumnByIndex(module, fileN, index, out row, out column);

            module.CalModel.GetTableData(fileN, row, column, out value);

	        if (divideBy1000)
	        {
		        value = value / 1000;
	        }

	        return true;
        }

        public static bool GetCalFileRangeValue(this CommonParentModule module, int fileN, int startindex, int endindex, out double[] value, bool divideBy1000)
        {
	        int row, column;

	        // The output array has endindex - startindex elements. Equal indices give an empty
	        // array, and an endindex below startindex throws OverflowException here.
	        value = new double[endindex - startindex];
	        for (int i = startindex; i < endindex; i++)
	        {
		        GetRowAndColumnByIndex(module, fileN, i, out row, out column);
		        module.CalModel.GetTableData(fileN, row, column, out value[i - startindex]);

		        if (divideBy1000)
		        {
			        value[i - startindex] = value[i - startindex] / 1000;
		        }
	        }

	        return true;
        }

        /// <summary>
        /// Adds every CalModel table to the caller's map and ID list, shifting each key by
        /// pimCalMinimumOffset and naming it prefix_name. Offset 1000, key 5, prefix RX and name
        /// Gain give 1005 and "RX_Gain"; Hashtable.Add throws if the shifted key is already
        /// present.
        /// </summary>
        public static void GetTableInformation(this CommonParentModule module, int pimCalMinimumOffset, string prefix,
            Hashtable calibrationFileMap, List<int> calibrationFileIds)
        {
	        foreach (KeyValuePair<int, string> entry in module.CalModel.GetAllTableInformation())
	        {
		        int newKey = pimCalMinimumOffset + entry.Key;
		        string newValue = string.Format("{0}{1}{2}", prefix, "_", entry.Value);
		        calibrationFileMap.Add(newKey, newValue);
		        calibrationFileIds.Add(newKey);
	        }
        }

        /// <summary>
        /// Returns the table's size in entries, rows times columns, which is the flat index range
        /// used by the get and set methods above.
        /// </summary>
        public static int GetCalFileSize(this CommonParentModule module, int calFileNumber)
        {
	        int rows, columns;
	        module.CalModel.GetTableSize(calFileNumber, out rows, out columns);
	        return rows * columns;
        }

        /// <summary>
        /// Lists every cal in the CalModel by ID and name; a repeated ID throws ArgumentException
        /// from Dictionary.Add.
        /// </summary>
        public static IDictionary<int, string> GetAlignments(this CommonParentModule module, bool userOnly)
        {
	        IDictionary<int, string> dict = new Dictionary<int, string>();
	        foreach (BaseCal cal in module.CalModel)
	        {
		        dict.Add(cal.ID, cal.Name);
	        }

	        return dict;
        }

        public static bool RunSingleAlignment(this CommonParentModule module, int calId)
        {
	        return true;
        }
    }
}
