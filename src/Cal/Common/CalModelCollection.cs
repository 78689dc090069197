using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Flash;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    #region CalModelCollection

    /// <summary> 
    /// CalModelCollection is a container class holding all of the Calibration Model  
    /// classes for an instrument or module.
    /// </summary>
    public abstract class CalModelCollection: IEnumerator, IEnumerable
    {
        /// <summary>
        /// Calibrated information table
        /// </summary>
        public struct CalibrationInformation
        {
            /// <summary>
            /// Calibration name
            /// </summary>
            public string               CalName;
            /// <summary>
            /// table temperature
            /// </summary>
            public double               Temperature;
            /// <summary>
            /// calibration time
            /// </summary>
            public double               TimeOfCal;
        }

        #region Members
        /// <summary>
        /// Container for the CalModels
        /// </summary>
        protected BaseCal[]             mCalModelCollection;

        // Internal tables for File Records Present
        // variables updated are [fileSystem,CalModel.ID], they are updated when file system 
        // is opened.

        /// <summary> Table containing flags to show what files are present in the Factory Calibration NVMEM.</summary>
        protected bool[]                mCalFilesPresent_Factory;
        /// <summary> Table containing flags to show what files are present in the User Calibration NVMEM.</summary>
        protected bool[]                mCalFilesPresent_User;
        /// <summary> Table containing flags to show what files are present in cal files on disk.</summary>
        protected bool[]                mCalFilesPresent_Disk;
        /// <summary> Table containing flags to show what files are present in the internal Preferences.</summary>
        protected bool[]                mCalFilesPresent_Internal;
        /// <summary> Table containing flags to show what files are present in the current NVMEM or Disk file.</summary>
        protected bool[]                mCalFilesPresent_CurrentActive;
        
        // Internal tables for File Times
        /// <summary> Stores modification timestamps of files in Factory Cal file</summary>
        protected DateTime[]            mCalFileTime_Factory;
        /// <summary> Stores modification timestamps of files in User Cal file</summary>
        protected DateTime[]            mCalFileTime_User;
        /// <summary> Stores modification timestamps of files on disk.</summary>
        protected DateTime[]            mCalFileTime_Disk;
        /// <summary> Stores timestamps for files in internal Settings</summary>
        protected DateTime[]            mCalFileTime_Internal;
        /// <summary> Stores modification timestamps for files in the 'Disk' target. This is either the user 
        /// or factory Cal FileSystem for the module or instrument.</summary>
        protected DateTime[]            mCalFileTime_CurrentActive;

        /// <summary>
        /// Each size is updated when OpenCalFileSystem opens that source and stays 0 until then.
        /// </summary>
        private int                     mFileSystemSizeFactory_Bytes;
        private int                     mFileSystemSizeUser_Bytes;
        private int                     mFileSystemSizeDisk_Bytes;
        private int                     mFileSystemSizeInternal_Bytes;

        /// <summary>
        /// A start block of -1 selects a disk file instead of flash. A block count of 0 gives
        /// Stream.Null.
        /// </summary>
        private int                     mStartBlock_FactoryCal;
        private int                     mNumBlocks_FactoryCal;
        private int                     mStartBlock_UserCal;
        private int                     mNumBlocks_UserCal;

        /// <summary> The actual filename of the calibration file on disk.</summary>
        private string                  mFileAndPath = string.Empty;
        /// <summary>
        /// Keep track of Cal Table Information
        /// </summary>
        private CalibrationInformation[] m_calibrationInformation;

        /// <summary>
        /// Holds a reference to the ModuleBase class(es) that load and use these caliblations.
        /// </summary>
        internal AbstractCoreModule             mModuleBase;

        /// <summary>
        /// Current index of the enumerator.
        /// </summary>
        private int                     m_IEnumerableIndex = -1;

        /// <summary>
        /// Cal model being aligned or validated.
        /// </summary>
        private BaseCal                 m_BaseCal;
        /// <summary>
        /// Calibration object that requested the alignment.
        /// </summary>
        private Calibration             m_Cal;
        /// <summary>
        /// Indicates whether the alignment or the validation pass is running.
        /// </summary>
        private int                     m_AlignmentPass;
        /// <summary>
        /// Lets OnAlignmentCompleted tell whether the alignment or the chained validation has just
        /// finished.
        /// </summary>
        private const int               ALIGNMENT_PASS = 1;
        private const int               VALIDATION_PASS = 2;
        /// <summary>
        /// Start time of the running alignment or validation.
        /// </summary>
        private long                    m_Timestamp;

        #endregion

        /// <summary>
        /// True to only enable public calibration model collection functions, False otherwise.
        /// </summary>
        private readonly bool               PublicAccessRightsOnly = false;
        /// <summary>
        /// Description of error logging object
        /// </summary>
        private Agilent.ModularInstruments.Core.Utility.IErrorLog errorLog;

        // Selects whether the checked files are added to or deleted from a file system.
        private enum WriteAction
        {
            deleteCheckedFiles,
            addCheckedFiles
        };

        /// <summary>Constructor of the CalModelCollection.</summary>
        /// <param name="pmb">The handle to the class that contains the calibration models.</param>
        /// <param name="trxConfig">object contains the trx configuration information</param>
        /// <param name="FactoryCal_StartBlock">The start block number for NVmem factory data in flash</param>
        /// <param name="FactoryCal_NumBlocks">The total number of blocks for factory cal data in flash</param>
        /// <param name="UserCal_StartBlock">The start block number for NVmem user data in flash</param>
        /// <param name="UserCal_NumBlocks">The total number of blocks for user cal data in flash</param>
        internal CalModelCollection(AbstractCoreModule pmb, TRxConfig trxConfig, int FactoryCal_StartBlock, int FactoryCal_NumBlocks, int UserCal_StartBlock, int UserCal_NumBlocks)
        {

            // The presence and time arrays and mCalModelCollection are not created here. Derived
            // classes must fill them before use, indexed by cal ID. pmb must not be null because
            // its ErrorLog is read below.
            this.mModuleBase = pmb;

            this.mStartBlock_FactoryCal = FactoryCal_StartBlock;
            this.mNumBlocks_FactoryCal = FactoryCal_NumBlocks;

            this.mStartBlock_UserCal = UserCal_StartBlock;
            this.mNumBlocks_UserCal = UserCal_NumBlocks;

            this.errorLog = mModuleBase.ErrorLog;
            this.TRxConfiguration = trxConfig;
        }

        #region Abstract Methods
        /// <summary>
        /// Gets the cal model, alignment method and alignment options for the given cal ID and setup.
        /// </summary>
        /// <param name="calId">Cal ID to align</param>
        /// <param name="setup">Alignment setup</param>
        /// <param name="baseCal">The cal model to align</param>
        /// <param name="alignmentMethod">The alignment method to run</param>
        /// <param name="options">The alignment options</param>
        /// <returns>True if alignment information is available, False otherwise.</returns>
        protected abstract bool GetAlignmentInfo(int calId, int setup, out BaseCal baseCal, out AlignMgr.AlignmentMethodDelegate alignmentMethod, out AlignmentOptionsBase options);

        /// <summary>
        /// Returns the number of Calibration Models contained in the collection.
        /// </summary> 
        internal int CalModelCount
        {
            get { return mCalModelCollection.Length; }
        }
        /// <summary>
        /// Returns the number of calibration files present in the factory cal file system.
        /// </summary>
        internal int            NumFactoryCalFilesPresent
        {
            get
            { 
                int retVal = 0;
                // Indexes the factory presence table by collection position, which equals the cal
                // ID because AddCalModel stores each model at its ID.
                for(int i=0; i < CalModelCount; ++i)
                {
                    if(mCalFilesPresent_Factory[i])
                        retVal++;
                }
                return retVal;
            }
        }

        /// <summary>Returns the size in bytes of the given cal file system.</summary>
        /// <param name="fileSystem">File system to return the size of, factory, user, or default.</param>
        /// <returns>The size in bytes of the given cal file system.</returns>
        /// <exception cref="ArgumentException">Thrown if fileSystem is not a valid choice.</exception>
        public int                          FileSystemSize(CalDataSources fileSystem)
        {
            int retVal = 0;
            // Default and Align are rejected. DebugFile passes the check but has no stored size
            // and returns 0.
            ThrowArgumentExceptionOnInvalidChoice(CalDataSources.Default|CalDataSources.Align, "FileSystemSize of ", fileSystem);

            switch(fileSystem)
            {
                case CalDataSources.File:
                    retVal = mFileSystemSizeDisk_Bytes; break;
                case CalDataSources.User:
                    retVal = mFileSystemSizeUser_Bytes; break;
                case CalDataSources.Factory:
                    retVal = mFileSystemSizeFactory_Bytes; break;
                case CalDataSources.Internal:
                    retVal = mFileSystemSizeInternal_Bytes; break;
            }
            return retVal;
        }


        /// <summary>
        /// Gets/Sets the last loaded or set file path and name.
        /// </summary>
        public string FileAndPath
        {
            get { return mFileAndPath; }
            set { mFileAndPath = value; }
        }

        /// <summary>
        /// Gets or sets the AllowDefaultWrites property
        /// </summary>
        public bool AllowDefaultWrites
        {
            get; set;
        }

        /// <summary>
        /// TRx configuration object including module driver options and TRx license information
        /// </summary>
        /// <remarks>
        ///  TRx configuration may be specified when the driver's constructor is called.
        /// </remarks>
        public TRxConfig TRxConfiguration
        {
            get; 
            protected set;
        }

        /// <summary>Loads SelectedCalModels from a .CAL file, optionally write them to NVmem storage and optionally make them current.</summary>
        /// <param name="LoadSource">Specifies what the source for the calibration models is, NVMEM, default file, internal Preferences or a .CAL file.</param>
        /// <returns>True if any Cal Models were Loaded, False otherwise.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        public bool                         LoadCalModels(CalDataSources LoadSource)
        {
            return LoadCalModels(LoadSource, PublicAccessRightsOnly);
        }

        /// <summary>Deletes Cal Files in the given file system. Only the file system headers are altered.</summary>
        /// <param name="fileSystem">Specifies which file system to delete the files in, NVMEM, internal Preferences, or from a .CAL file.</param>
        /// <returns>False if the file system can not be accessed.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        public bool                         DeleteCalModels(CalDataSources fileSystem)
        {
            return DeleteCalModels(fileSystem, PublicAccessRightsOnly);
        }
        /// <summary>Writes the selected Cal Models to a cal filesystem that is either NVMEM, internal settings, or a .CAL file.</summary>
        /// <param name="fileSystem">Go to <see cref="WriteCalModels(CalDataSources,bool)"/> for a description of values taken by this parameter.</param>
        /// <returns>False if Cal models are not written to the desired file system.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        public bool                         WriteCalModels(CalDataSources fileSystem)
        {
            return WriteCalModels(fileSystem, PublicAccessRightsOnly);
        }

        /// <summary>Tells whether the file is present in the given file system.</summary>
        /// <param name="calModel">The calmodel to check for.  True if the file is present in the file system.</param>
        /// <param name="fileSystem">The internal file system to check.</param>
        /// <returns>True iff the file is present in the file system.</returns>
        /// <exception cref="ArgumentException">Thrown if given an ID for an invalid calModel.</exception>
        public bool                  FilePresent(BaseCal calModel, CalDataSources fileSystem)
        {
            if (calModel == null)
                return false;
            return IsFilePresent(calModel.ID, fileSystem);
        }

        /// <summary>Tells whether the file is present in the given file system.</summary>
        /// <param name="fileID">The ID of the file to check for.  True if the file is present in the file system.</param>
        /// <param name="fileSystem">The internal file system to check.</param>
        /// <returns>True iff the file is present in the file system.</returns>
        /// <exception cref="ArgumentException">Thrown if given an ID for an invalid calModel.</exception>
        public bool                  FilePresent(int fileID, CalDataSources fileSystem)
        {
			return IsFilePresent(fileID, fileSystem);
        }
        #endregion
        #region Public CalModelCollection Support Methods

        #region IEnumerable / IEnumerator functions

        /// <summary>
        /// Gets the IEnumerator object that supports CalModelCollection Enumeration
        /// </summary>
        /// <returns>CalModelCollection object (this object).</returns>
        public IEnumerator      GetEnumerator()
        {
            // Returns this object with its single cursor. Two loops over the collection at the
            // same time share one position.
            Reset();
            return this;
        }

        /// <summary>
        /// Advances the enumerator
        /// to the next file cal model in the collection. Returns True if the enumerator was
        /// successfully advanced to the next element; False if the enumerator has passed
        /// the end of the collection.
        /// </summary> 
        public bool             MoveNext()
        {
            bool bRetVal = true;
            m_IEnumerableIndex++;
            if (m_IEnumerableIndex >= mCalModelCollection.Length)
                bRetVal = false;
            return bRetVal;
        }

        /// <summary>
        /// Gets the cal model at the current position of the enumerator.
        /// </summary>
        public object           Current
        {
            get
            {
                // Reading before MoveNext or after the end throws IndexOutOfRangeException.
                return mCalModelCollection[m_IEnumerableIndex];
            }
        }

        /// <summary>
        /// Sets the enumerator back to its initial state which is before the first element
        /// of the Cal Model collection.
        /// </summary>
        public void             Reset()
        {
            m_IEnumerableIndex = -1;
        }
        #endregion
        #region Preferences (Internal Calibration File) Support

        #region Public Functions
        /// <summary>Loads SelectedCalModels from a .CAL file, optionally write them to NVmem storage and optionally make them current.</summary>
        /// <param name="LoadSource">Specifies what the source for the calibration models is, NVMEM, default file, internal Preferences or a .CAL file.</param>
        /// <param name="bInternalAccessRights">Indicates this library will have internal access rights.</param>
        /// <returns>True if any Cal Models were Loaded, False otherwise.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        public bool LoadCalModels(CalDataSources LoadSource, bool bInternalAccessRights)
        {     
            bool bRetVal = false;
            // Align can never be loaded. Default can be loaded only with internal rights.
            CalDataSources invalidOptions = CalDataSources.Align;

            if (!bInternalAccessRights)
                invalidOptions |= CalDataSources.Default;

            ThrowArgumentExceptionOnInvalidChoice(invalidOptions, "LoadCalModels from", LoadSource);

            // Default loading opens no file; each selected model is replaced by a new instance.
            if (LoadSource == CalDataSources.Default)
            {
                for (int i = 0; i < CalModelCount; ++i)
                {
                    if (mCalModelCollection[i].Selected)
                        bRetVal |= LoadCalModelFromDefault(i);
                }
            }
            else
            {
                CalFileSystem fileSystem = OpenCalFileSystem(LoadSource, FileAccess.Read);
                // This must run before FilePresent, which reads the presence table it fills.
                UpdateCalFilesPresent(fileSystem);
                for (int i = 0; i < CalModelCount; ++i)
                {
                    if (mCalModelCollection[i].Selected && FilePresent(i, LoadSource))
                    {
                        try
                        {
                            bRetVal |= LoadCalModelFromFileSystem(i, fileSystem, LoadSource);
                        }
                        catch (Exception e)
                        {
                            // A failure for one model is passed to the module's error log.
                            mModuleBase.ErrorLog.ThrowException(e);
                        }
                    }
                }
                fileSystem.Close();
            }

            // FinishConstruction runs on every model, whether it was loaded or not.
            InitializeCalModels();
            return bRetVal;
        }
        /// <summary>
        /// Finish initialization on the cal models 
        /// </summary>
        public void InitializeCalModels()
        {
            for (int i = 0; i < CalModelCount; i++)
            {
                if(mCalModelCollection[i]!=null)
                {
                    mCalModelCollection[i].FinishConstruction();
                }
            }
        }

        /// <summary>Writes the selected Cal Models to a cal filesystem that is either NVMEM, internal settings, or a .CAL file.</summary>
        /// <param name="fileSystem">Indicates the target file system to use as the filesystemorigin for the calibration data, Factory calibration data in NVMEM, User calibration data in NVMEM, internal settings (preferences), CAL file on disk, or default calibration data in the driver.</param>
        /// <param name="bInternalAccessRights">Indicates this library will have internal access rights</param>
        /// <returns>F False if Cal models are not written to the desired file system.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        public bool WriteCalModels(CalDataSources fileSystem, bool bInternalAccessRights)
		{
			return WriteCalModels(fileSystem, bInternalAccessRights, WriteAction.addCheckedFiles); 	  	     
		}

        /// <summary>Deletes the selected Cal Models from a cal filesystem that is either NVMEM, internal settings, or a .CAL file.</summary>
        /// <param name="fileSystem">Indicates the target file system to use as the filesystemorigin for the calibration data, Factory calibration data in NVMEM, User calibration data in NVMEM, internal settings (preferences), CAL file on disk, or default calibration data in the driver.</param>
        /// <param name="bInternalAccessRights">Indicates this library will have internal access rights</param>
        /// <returns>F False if Cal models are not deleted from the desired file system.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        public bool DeleteCalModels(CalDataSources fileSystem, bool bInternalAccessRights)
		{
			return WriteCalModels(fileSystem, bInternalAccessRights, WriteAction.deleteCheckedFiles);	  	     
		}
		
        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns a specific available CalModel by ID
        /// </summary>
        /// <param name="calFileID">Calibration ID of cal to return, use <see cref="CalModelCount"/> to determine how many are available.
        /// </param>
        protected BaseCal CalModelGet(int calFileID)
        {
            // The cal ID is used directly as the array index.
            return mCalModelCollection[calFileID];
        }
        /// <summary>Returns a specific available CalModel.</summary>
        /// <param name="fileID">Cal ID of cal to return, use <see cref="CalModelCount"/> to determine how many are available.</param>
        protected BaseCal this[int fileID]
        {
            get { return mCalModelCollection[fileID]; }
        }

        /// <summary>Initializes the Cal Models at Power up integration time.</summary>
        ///  Makes a requested filesystem current.
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        protected void              PowerUpInitCalModels()
        {
            // The user file system is opened first so the user timestamps are available for the
            // factory comparison below.
            CalFileSystem userCalSystem = OpenCalFileSystem(CalDataSources.User, FileAccess.Read);
        	UpdateCalFilesPresent(userCalSystem);

            CalFileSystem factoryFS;

            //get the factory file system
            Stream rdStream = null;
            Stream wrStream = null;
            bool bWriting = false;

            // Factory is opened straight on flash rather than through OpenCalFileSystem. This
            // leaves the current-active tables and the stored sizes unchanged.
            CreateFlashFileStreams(mStartBlock_FactoryCal, mNumBlocks_FactoryCal, bWriting, out rdStream, out wrStream);
            string moduleName = mModuleBase.ModuleName + "_FactoryCal";
            factoryFS = new CalFileSystem(rdStream, wrStream, moduleName, errorLog);

            //check if one or more of the factory cals are newer than the user cals, set file present to true ** this will exit the loop when break is called
            BaseCal calModel = null;
            bool bNeedNewFactory = false;
            // The loop stops at the first newer factory file, so the factory presence table is
            // only partly filled here. The full table comes from UpdateCalFilesPresent when a
            // reload is needed.
            for (int i = 0; i < mCalModelCollection.Length ; i++)
            {
                calModel = mCalModelCollection[i];

                if(factoryFS.ContainsKey(calModel.ID))
                {
                    mCalFilesPresent_Factory[i] = true;

                    // Only a strictly newer factory file counts; equal times keep the user copy.
                    if (DateTime.Compare(factoryFS[calModel.ID].LastFileModificationTime, mCalFileTime_User[calModel.ID]) > 0)//factory cal is newer than user cal
                    {
                        bNeedNewFactory = true;
                        break;
                    }
                }
            }
            factoryFS.Close();

            // gets the rd and wr steams again and updates the calFilePresent_Factory
            CalFileSystem factoryCalSystem = null;
            // When nothing is newer, factoryCalSystem stays null and the factory step in
            // LoadCalModelFromPreferences is skipped.
            if(bNeedNewFactory)
            {
                factoryCalSystem = OpenCalFileSystem(CalDataSources.Factory, FileAccess.Read);
                UpdateCalFilesPresent(factoryCalSystem);
            }

            //open the internal file system
            CalFileSystem internCalSystem = OpenCalFileSystem(CalDataSources.Internal, FileAccess.Read);
            UpdateCalFilesPresent(internCalSystem);

            //load all calibrated objects
            for (int i = 0; i < mCalModelCollection.Length ; i++)
            {
                // Every model tries User, then Factory, then Internal.
                LoadCalModelFromPreferences(i, factoryCalSystem, userCalSystem, internCalSystem);
            }

            //clean up
            if(factoryCalSystem != null)
            {
                // UpdateUserFile closes userCalSystem itself when it writes, so it is closed here
                // only when nothing was written.
                if (!UpdateUserFile(userCalSystem, factoryCalSystem))
                    userCalSystem.Close();
                factoryCalSystem.Close();
            }
            else
            {
                userCalSystem.Close();
            }
            internCalSystem.Close();
        }
        /// <summary> Check if any of the factory files are newer.  If they are, reinitialize them into userCal and write
        /// userCal filesystem.
        /// </summary>
        /// <param name="userCal">the user file system</param>
        /// <param name="factoryCal">the factory file system</param>
        /// <returns>true if it wrote userCalSystem</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        private bool                 UpdateUserFile(CalFileSystem userCal, CalFileSystem factoryCal)
        {
            // Reloads each factory file newer than its user copy, then writes the selected models
            // to User. A model present in Factory but missing from User is written from its
            // in-memory data, which was already loaded by LoadCalModelFromPreferences.
            bool writeUserCal = false;
            BaseCal calModel = null;
            for (int i = 0; i < mCalModelCollection.Length ; i++)
            {
                calModel = mCalModelCollection[i];

                if (mCalFilesPresent_Factory[calModel.ID])
                {
                    if( mCalFilesPresent_User[calModel.ID])
                    {
                        if (DateTime.Compare(mCalFileTime_Factory[calModel.ID], mCalFileTime_User[calModel.ID]) > 0)//factory cal is newer than user cal
                        {
                            try{
                                // A load failure is only a warning. That model keeps its current
                                // data and is not selected for the user write.
                                bool bRetVal = LoadCalModelFromFileSystem(i, factoryCal, CalDataSources.Factory);
                                if (bRetVal)
                                {
                                    calModel = mCalModelCollection[i];
                                    calModel.Selected = true;
                                    writeUserCal = true;
                                }
                            }
                            catch (Exception e)
                            {
                                string message = e.Message;
                                mModuleBase.ErrorLog.AddWarning(message);
                            }
                        }
                    }
                    else//User is not present.. need to write user cal
                    {
                            calModel.Selected = true;
                            writeUserCal = true;
                    }
                }            
            }

            //write cals and turn off driver selected properties
            if (writeUserCal)
            {
                // The user file system is closed before WriteCalModels opens User again for
                // writing.
                userCal.Close();
                WriteCalModels(CalDataSources.User);
                // Afterwards Selected is cleared on every model, including any the caller had
                // selected.
                foreach (BaseCal cal in mCalModelCollection)
                    cal.Selected = false;
            }
            return writeUserCal;
        }
        /// <summary>
        /// Add a cal model to the collection
        /// </summary>
        /// <param name="calModel">Cal to add</param>
        protected void AddCalModel(BaseCal calModel)
        {
            // The back-reference lets the model read TRxConfiguration. calModel.ID must be below
            // the array length.
            calModel.CalModels = this;
            this.mCalModelCollection[calModel.ID] = calModel;
        }
        /// <summary>
        /// Parses the Calibration Table Number into Cal ID and Table Number
        /// </summary>
        /// <param name="calTableNumber">Calibration table index to parse</param>
        /// <param name="calId">Calibration ID found</param>
        /// <param name="tableNumber">Calibration table number found</param>
        public virtual void ParseCalTableNumber(int calTableNumber, out int calId, out int tableNumber)
        {
            // Global table 0 is the information table. After it, each cal in ID order owns
            // NumberOfTables numbers. With two cals of 20 tables each, 5 maps to the first cal's
            // table 5 and 25 to the second cal's table 5.
            int tableCount = 0;

            // Handle Cal info table
            if (calTableNumber == 0)
            {
                calId = -1;
                tableNumber = 0;
                return;
            }

            // Go through each cal file in the order of cal id
            foreach (BaseCal calFile in mCalModelCollection.OrderBy(bC => bC.ID))
            {
                tableCount += calFile.NumberOfTables;
                if (tableCount > calTableNumber)
                {
                    calId = calFile.ID;
                    tableNumber = calTableNumber - (tableCount - calFile.NumberOfTables);
                    return;
                }
            }
            // A number past the last cal's range throws.
            throw new Exception(string.Format("The calTableNumber {0} is not supported", calTableNumber));

        }
        /// <summary>
        /// Return collection of all table descriptors, indexed on the calTable number
        /// </summary>
        public IDictionary<int, string> GetAllTableInformation()
        {
            // Keys match ParseCalTableNumber: with 20 tables per cal, the second cal's table 1
            // gets key 21. A model holding more tables than its NumberOfTables produces duplicate
            // keys, and Add then throws.
            int calTableNumber = 0;
            IDictionary<int, string> tableInformation = new Dictionary<int, string>();

            // Get calTable information
            foreach (KeyValuePair<int, string> tableInfo in GetTableInformation(-1))
                tableInformation.Add(calTableNumber + tableInfo.Key, tableInfo.Value);

            // Go through each cal file in the order of cal id and add descriptor to collection
            foreach (BaseCal calFile in mCalModelCollection.OrderBy(bC => bC.ID))
            {
                foreach (KeyValuePair<int, string> pair in calFile.GetTableInformation())
                    tableInformation.Add(calTableNumber + pair.Key, pair.Value);
                calTableNumber += calFile.NumberOfTables;
            }

            return tableInformation;
        }
        /// <summary>
        /// Gets the descriptions of all the table in the calibration model
        /// </summary>
        /// <param name="calId">Cal ID to get</param>
        /// <returns>Collection of the descriptions of all the table in the calibration model</returns>
        public IDictionary<int, string> GetTableInformation(int calId)
        {
            // Caltable information
            if (calId == -1)
            {
                // ID -1 stands for the information table, as returned by ParseCalTableNumber.
                return new Dictionary<int, string>() { { 0, "CalibrationInformationTable" } };
            }
            return this[calId].GetTableInformation();
        }
        /// <summary>
        /// Get table size and returns the number of rows (data points) that can be obtained.
        /// </summary>
        /// <param name="calTableNumber">Cal Table index to get the data from</param>
        /// <param name="rows">Number of rows in the table</param>
        /// <param name="columns">Number of columns in the table</param>
        /// <returns>Number of available table cells</returns>
        public long GetTableSize(int calTableNumber, out int rows, out int columns)
        {
            int calId = 0, tableIndex = 0;
            ParseCalTableNumber(calTableNumber, out calId, out tableIndex);

            //// Get calibration table information
            if (calId == -1)
            {
                // Two columns, temperature and time of cal; the cal name is not exposed as a table
                // value.
                rows = GetCalibrationInformationTable().Length;
                columns = 2;
                return (rows * columns);
            }

            return this[calId].GetTableSize(tableIndex, out rows, out columns);
        }
        /// <summary>
        /// Get table data
        /// </summary>
        /// <param name="calTableNumber">Cal Table index to get the data from</param>
        /// <param name="rowIndex">Cal Table rows index to get the data from</param>
        /// <param name="columnIndex">Cal Table column index to get the data from</param>
        /// <param name="value">returns table data</param>
        public void GetTableData(int calTableNumber, int rowIndex, int columnIndex, out double value)
        {
            int calId, tableIndex;
            ParseCalTableNumber(calTableNumber, out calId, out tableIndex);
            // Get calibration table information
            if (calId == -1)
            {
                // First column is the temperature, second is the time of the cal.
                // GetTableData is designed to return doubles, so cal name is ignored.
                if (columnIndex == 0)
                {
                    // Reads the cached table directly, so GetCalibrationInformationTable (for
                    // example through GetTableSize) must have run first.
                    value = m_calibrationInformation[rowIndex].Temperature; // return cal temperature in degrees C
                }
                else
                {
                    // Any column other than 0 returns the time of cal.
                    value = m_calibrationInformation[rowIndex].TimeOfCal;  // return cal Time of Cal as a double
                }
            }
            else
            {
                value = this[calId].GetTableValue(tableIndex, rowIndex, columnIndex);
            }
        }
        /// <summary>
        /// Sets table data
        /// </summary>
        /// <param name="calTableNumber">Cal Table index to get the data from</param>
        /// <param name="rowIndex">Cal Table rows index to get the data from</param>
        /// <param name="columnIndex">Cal Table column index to get the data from</param>
        /// <param name="value">Table data</param>
        public void SetTableData(int calTableNumber, int rowIndex, int columnIndex, double value)
        {
            int calId, tableIndex;
            ParseCalTableNumber(calTableNumber, out calId, out tableIndex);
            // Get calibration table information
            if (calId == -1)
            {
                SetCalibrationInformationTable(rowIndex, columnIndex, value);
            }
            else
            {
                this[calId].SetTableValue(tableIndex, rowIndex, columnIndex, value);
            }
        }
        /// <summary>
        /// Resets the tables to the calibration file defaults
        /// </summary>
        /// <param name="calTableNumber">Zero to reset all of the tables, or a cal table index to reset just that table.</param>
        public void ResetTableData(int calTableNumber)
        {
            // Resetting everything selects all models, deletes them from User and, with internal
            // rights, from Factory, and reloads them from the internal image. Models with no file
            // in the internal image keep their in-memory data. Selection is cleared at the end.
            if (calTableNumber == 0)// Default cal file = 0
            {
                foreach (BaseCal calFile in mCalModelCollection)
                {
                    calFile.Selected = true;
                }

                DeleteCalModels(CalDataSources.User);
                DeleteCalModels(CalDataSources.Factory, true);

                foreach (BaseCal calFile in mCalModelCollection)
                {
                    calFile.Selected = true;
                }

                LoadCalModels(CalDataSources.Internal);
                foreach (BaseCal calFile in mCalModelCollection)
                {
                    calFile.Selected = false;
                }
            }
            else
            {
                int calId, tableIndex;
                ParseCalTableNumber(calTableNumber, out calId, out tableIndex);
                // A single table is cleared in memory only; nothing is written to storage.
                this[calId].ClearTableContent(tableIndex);
            }
        }

        #region Table Information related  functions

        /// <summary>
        /// Builds and returns the CalibrationInformation table
        /// </summary>
        public CalibrationInformation[] GetCalibrationInformationTable()
        {
            // Built once and cached. Values are copied, so later changes to a model's Temperature
            // or TimeStamp, including a reload, are not seen unless made through
            // SetCalibrationInformationTable.
            if (m_calibrationInformation != null)
            {
                return m_calibrationInformation;
            }

            // Find how many rows are needed
            int rows = 0;
            foreach (BaseCal base_cal in mCalModelCollection.OrderBy(bC => bC.ID))
            {
                // One main row plus one per additional temperature. For example, a cal with 2
                // additional temperatures and one with none give 3 + 1 = 4 rows.
                rows += (1 + base_cal.NumberOfAdditionalTemperatures);
            }

            m_calibrationInformation = new CalibrationInformation[rows];

            // build the table data
            rows = 0;
            foreach (BaseCal base_cal in mCalModelCollection.OrderBy(bC => bC.ID))
            {
                m_calibrationInformation[rows++] = new CalibrationInformation
                {
                    // main temperature entry
                    CalName = base_cal.Name,
                    Temperature = base_cal.Temperature,
                    TimeOfCal = DateUtil.DateToDouble(base_cal.TimeStamp)
                };
                for (int i = 0; i < base_cal.NumberOfAdditionalTemperatures; i++)
                {
                    m_calibrationInformation[rows++] = new CalibrationInformation
                    {
                        // all other temperature entries
                        CalName = base_cal.Name + (i + 1).ToString(),
                        Temperature = base_cal.AdditionalTemperatures[i],
                        TimeOfCal = DateUtil.DateToDouble(base_cal.TimeStamp)
                    };
                }
            }
            return m_calibrationInformation;
        }
        /// <summary>
        /// Sets Cal Infomation Table content
        /// </summary>
        /// <param name="row">Table rows index to get the data from</param>
        /// <param name="column">Table column index to get the data from</param>
        /// <param name="value">Table data</param>
        public void SetCalibrationInformationTable(int row, int column, double value)
        {
            // Writes both the cached row and the model. The cached table must already be built. A
            // row past the end, or a column other than 0 or 1, changes nothing.
            int rows = 0;

            // Go through each entry until we get to the table row index
            foreach (BaseCal base_cal in mCalModelCollection.OrderBy(bC => bC.ID))
            {
                int num_of_temps = (1 + base_cal.NumberOfAdditionalTemperatures);
                if (row < (rows + num_of_temps))
                {
                    // The first temperature entry is the normal temperature, the following ones are additional temperatures
                    if (column == 0)
                    {
                        m_calibrationInformation[row].Temperature = value;
                        if (row == rows)
                        {
                            base_cal.Temperature = value;
                        }
                        else
                        {
                            // For example, if a cal's rows start at 3, row 5 is
                            // AdditionalTemperatures[1].
                            base_cal.AdditionalTemperatures[(row - rows) - 1] = value;
                        }
                    }
                    // Set the time of cal stamp
                    if (column == 1)
                    {
                        m_calibrationInformation[row].TimeOfCal = value;
                        // The main row passes index 0. The base SetTimeStamp ignores the index and
                        // sets the one TimeStamp.
                        base_cal.SetTimeStamp(DateUtil.DoubleToDateTime(value), row - rows);
                    }
                    return;
                }
                rows = rows + num_of_temps;
            }
        }
        #endregion
        #endregion
        #region Private CalModelCollection Methods

        /// <summary>Writes the selected Cal Models to a cal filesystem that is either NVMEM, internal settings, or a .CAL file.</summary>
        /// <param name="fileSystem">Indicates the target file system to use as the filesystemorigin for the calibration data, Factory calibration data in NVMEM, User calibration data in NVMEM, internal settings (preferences), CAL file on disk, or default calibration data in the driver.</param>
        /// <param name="bInternalAccessRights">Indicates this library will have internal access rights</param>
        /// <param name="deleteOrAdd">Whether we are deleting or adding.</param>
        /// <returns>F False if Cal models are not deleted from the desired file system.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        private bool WriteCalModels(CalDataSources fileSystem, bool bInternalAccessRights, WriteAction deleteOrAdd)  
        { 
            // Default, Align and Internal can never be written. Factory needs internal rights.
            // Delete goes through the same check.
            CalDataSources invalidOptions = (CalDataSources.Default|CalDataSources.Align|CalDataSources.Internal);

            if(!bInternalAccessRights)
                invalidOptions |= CalDataSources.Factory;

            ThrowArgumentExceptionOnInvalidChoice(invalidOptions, "Writing to", fileSystem);

            bool bRetVal = true;
            CalFileSystem targetFS = OpenCalFileSystem(fileSystem, FileAccess.Write);

            for (int i = 0; i < CalModelCount; ++i)
            {
                if (mCalModelCollection[i].Selected)
                {
                    if (deleteOrAdd == WriteAction.addCheckedFiles)
                    {
                        // Models still holding default data are skipped unless AllowDefaultWrites
                        // is set.
                        if (mCalModelCollection[i].DataSource != CalDataSources.Default || AllowDefaultWrites)
                            bRetVal |= targetFS.Add(mCalModelCollection[i]);
                    }
                    else
                        bRetVal |= targetFS.Remove(i);
                }
            }

            try
            {
                // Storage is written once, after every selected model has been added or removed.
                targetFS.WriteToNvStorage();
            }
            catch (Exception e)
            {
                errorLog.ThrowException(e);
            }

            // Refreshes the presence and time tables of this source; OpenCalFileSystem pointed the
            // current-active tables at them.
            UpdateCalFilesPresent(targetFS);
            targetFS.Close();
            targetFS.Close();
            return bRetVal;
        }

        /// <summary>Returns an open CalFileSystem from a specified data source.</summary>
        /// <param name="desiredFileSystem">Indicates the target file system to use as the filesystemorigin for the calibration data, Factory calibration data in NVMEM, User calibration data in NVMEM, internal settings (preferences), CAL file on disk, or default calibration data in the driver.</param>
        /// <param name="readOrWrite">Opens the data source in Read or Write access mode.</param>
        /// <returns>The cal file system.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        private CalFileSystem OpenCalFileSystem(CalDataSources desiredFileSystem, FileAccess readOrWrite)
        {
            return OpenCalFileSystem(desiredFileSystem, readOrWrite, false);
        }

        /// <summary>Returns an open CalFileSystem from a specified data source.</summary>
        /// <param name="desiredFileSystem">Indicates the target file system to use as the filesystemorigin for the calibration data, Factory calibration data in NVMEM, User calibration data in NVMEM, internal settings (preferences), CAL file on disk, or default calibration data in the driver.</param>
        /// <param name="readOrWrite">Opens the data source in Read or Write access mode.</param>
        /// <param name="bCreateEmptyDirectory">if opening a file and the directory did not exist, create a blank directory.</param>
        /// <returns>The cal file system.</returns>
        /// <exception cref="Agilent.ModularInstruments.Core.Utility.ErrorLog.ThrowException">Thrown if File System Can't be Accessed.</exception>
        /// <exception cref="InstrumentOperationException">Thrown if File System Can't be Accessed.</exception>
        private CalFileSystem OpenCalFileSystem(CalDataSources desiredFileSystem, FileAccess readOrWrite, bool bCreateEmptyDirectory)
        {
            Stream rdStream = null;
            Stream wrStream = null;
            bool bWriting = false;
            // Any access other than Write opens read-only, with no write stream.
            if (readOrWrite == FileAccess.Write)
                bWriting = true;

            string moduleName;
            CalFileSystem retVal;
            switch (desiredFileSystem)
            {
                case CalDataSources.Factory:
                    moduleName = mModuleBase.ModuleName + "_FactoryCal";
                    // Start block -1 selects a file under the instrument's
                    // AlignDataStorage\Current folder.
                    if (mStartBlock_FactoryCal == -1) //use disk file
                    {
                        string fileName = CreateDefaultDiskFileName(Transceiver.InternalInstrumentDirectory + "AlignDataStorage", "Current", "Factory", false);
                        CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
                    }
                    else //use flash
                    {
                        CreateFlashFileStreams(mStartBlock_FactoryCal, mNumBlocks_FactoryCal, bWriting, out rdStream, out wrStream);
                    }
                    // These assignments alias the per-source arrays, so UpdateCalFilesPresent
                    // writes through to the table of the source opened most recently.
                    mCalFilesPresent_CurrentActive = mCalFilesPresent_Factory;
                    mCalFileTime_CurrentActive = mCalFileTime_Factory;
                    break;
                case CalDataSources.User:
                    moduleName = mModuleBase.ModuleName + "_UserCal";
                    if (mStartBlock_UserCal == -1) //use disk file
                    {
                        string fileName = CreateDefaultDiskFileName(Transceiver.InternalInstrumentDirectory + "AlignDataStorage", "Current", "User", false);
                        CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
                    }
                    else //use flash
                    {
                        CreateFlashFileStreams(mStartBlock_UserCal, mNumBlocks_UserCal, bWriting, out rdStream, out wrStream);
                    }
                    mCalFilesPresent_CurrentActive = mCalFilesPresent_User;
                    mCalFileTime_CurrentActive = mCalFileTime_User;
                    break;
                case CalDataSources.File:
                    moduleName = mFileAndPath;
                    CreateDiskFileStreams(mFileAndPath, bWriting, out rdStream, out wrStream);
                    mCalFilesPresent_CurrentActive = mCalFilesPresent_Disk;
                    mCalFileTime_CurrentActive = mCalFileTime_Disk;
                    break;
                case CalDataSources.Internal: //Load internal Cal, which is really just a file embedded in the resource file.
                    // Internal is read-only (no write stream). The Rx or Tx default image is
                    // chosen by the module type.
                    moduleName = mModuleBase.ModuleName + "_FactoryCal";
                    string localFilename = "TxFactoryDefault.cal";
                    if (mModuleBase is Agilent.MimeVia.ModuleDriver.TRxModule.Receiver.ReceiverModule)
                        localFilename = "RxFactoryDefault.cal";
                    rdStream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(localFilename, TRxConfiguration);
                    wrStream = null;
                    mCalFilesPresent_CurrentActive = mCalFilesPresent_Internal;
                    mCalFileTime_CurrentActive = mCalFileTime_Internal;
                    break;

                case CalDataSources.DebugFile:
                    {
                        moduleName = mModuleBase.ModuleName + "_UserCal";
                        // Named by slot, with no subfolder. It shares the disk presence tables
                        // with File.
                        string fileName = CreateDefaultDiskFileName(Transceiver.InternalInstrumentDirectory + "AlignDataStorage", null, "User", true);
                        CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
                        mCalFilesPresent_CurrentActive = mCalFilesPresent_Disk;
                        mCalFileTime_CurrentActive = mCalFileTime_Disk;
                    }
                    break;

                case CalDataSources.Default:
                case CalDataSources.Align:

                default:
                    throw new CalFileSystemException(
                        string.Format("GetCalFileSystem '{0}' Not a valid file system choice.",
                        Enum.GetName(typeof(CalDataSources), desiredFileSystem)));
            }

            retVal = new CalFileSystem(rdStream, wrStream, moduleName, bCreateEmptyDirectory, errorLog);
            // The size is kept per source; DebugFile's is not kept.
            switch (desiredFileSystem)
            {
                case CalDataSources.Factory:
                    mFileSystemSizeFactory_Bytes = retVal.FileSystemSize;
                    break;
                case CalDataSources.User:
                    mFileSystemSizeUser_Bytes = retVal.FileSystemSize;
                    break;
                case CalDataSources.File:
                    mFileSystemSizeDisk_Bytes = retVal.FileSystemSize;
                    break;
                case CalDataSources.Internal:
                    mFileSystemSizeInternal_Bytes = retVal.FileSystemSize;
                    break;
                case CalDataSources.Default:
                case CalDataSources.Align:
                case CalDataSources.DebugFile:
                default:
                    break;
            }
            return retVal;
        }

        private void CreateFlashFileStreams(int flashStartBlock, int numBlocks, bool bWriting, out Stream rdStream, out Stream wrStream)
        {
            AbstractFlash flash = mModuleBase.GetBoard(CommonBoardIndex.IO).FileSystem.Flash;
            int blockSize = (int)flash.FlashBufSize_Bytes;

            rdStream = CreateFlashStream(blockSize, flash, flashStartBlock, numBlocks, FileAccess.Read);
            if (bWriting)
            {
                wrStream = CreateFlashStream(blockSize, flash, flashStartBlock, numBlocks, FileAccess.Write);
            }
            else
            {
                wrStream = null;
            }
        }

        private Stream CreateFlashStream(int blockSize, AbstractFlash flash, int startBlock, int numBlocks, FileAccess readWrite)
        {
            // return null stream if there is no flash
            if (numBlocks == 0)
            {
                return Stream.Null;
            }
            return new FlashStreamBlock(blockSize, flash, startBlock, numBlocks, readWrite);
        }

        /// <summary> Create file streams using the disk </summary>
        /// <param name="fileName">the fileName to open</param>
        /// <param name="bWriting">Whether or not to open a write stream.</param>
        /// <param name="rdStream">the opened read stream.</param>
        /// <param name="wrStream">the opened write stream.</param>
        private void CreateDiskFileStreams(string fileName, bool bWriting, out Stream rdStream, out Stream wrStream)
        {
            // OpenOrCreate creates an empty file if none exists. The same stream serves as the
            // write stream.
            rdStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            if (bWriting)
            {
                wrStream = rdStream;
            }
            else
            {
                wrStream = null;
            }
        }
        /// <summary>Throws an ArgumentException on invalid choices whan using bitwise operators on enum types.</summary>
        /// <param name="InvalidOptions">A mask of invalid options.  If InvalidOptions & The given choice is not 0, then an exception is thrown.</param>
        /// <param name="prefix">A message to describe the context of the error.</param>
        /// <param name="choice">The filesystem choice to check.</param>
        /// <exception cref="ArgumentException">Thrown if the choice is an invalid choice.</exception>

        private void ThrowArgumentExceptionOnInvalidChoice(CalDataSources InvalidOptions, string prefix, CalDataSources choice)
        {
            // Flags test: a choice with any disallowed bit set throws, even if it also has allowed
            // bits.
            if(((choice) & InvalidOptions) != 0)
                throw new ArgumentException(string.Format(" {0}'{1}' is not allowed.",
                    prefix, Enum.GetName(typeof(CalDataSources), choice)));
        }


        /// <summary>Tells whether the file is present in the given file system.</summary>
        /// <param name="fileID">The ID of the file to check for.  True if the file is present in the file system.</param>
        /// <param name="fileSystem">The internal file system to check.</param>
        /// <returns>True iff the file is present in the file system.</returns>
        /// <exception cref="ArgumentException">Thrown if given an ID for an invalid calModel.</exception>
        private bool IsFilePresent(int fileID, CalDataSources fileSystem)
        {
            bool[] selectedFilePresenceList = null;
            // fileID must be below CalModelCount.
            if (fileID >= CalModelCount)
            {
                throw new ArgumentException("Parameter passed in for fileID was not a valid fileID.");
            }

            switch (fileSystem)
            {
                case CalDataSources.Factory:
                    selectedFilePresenceList = mCalFilesPresent_Factory;
                    break;
                case CalDataSources.User:
                    selectedFilePresenceList = mCalFilesPresent_User;
                    break;
                case CalDataSources.File:
                // File and DebugFile share one presence table.
                case CalDataSources.DebugFile:
                    selectedFilePresenceList = mCalFilesPresent_Disk;
                    break;
                case CalDataSources.Internal:
                    selectedFilePresenceList = mCalFilesPresent_Internal;
                    break;
                case CalDataSources.Default:
                default:
                    throw new ArgumentException("Parameter passed for CalDataSources was invalid.");
            }
            return selectedFilePresenceList[fileID];
        }
        /// <summary>Tries to load the calmodel at index, i from the user, factory or internal file system.</summary> 
        /// <param name="i">The collection index (which maps to the module's ID) of the calmodel to load.</param>
        /// <param name="factory">The open Factory FileSystem.</param>
        /// <param name="user">The open User FileSystem.</param>
        /// <param name="intern">The open Internal FileSystem.</param>
        private void LoadCalModelFromPreferences(int i, CalFileSystem factory, CalFileSystem user, CalFileSystem intern)
        {

            // The first source that loads wins. An exception turns into a warning and the next
            // source is tried. If every source fails, the model keeps its constructed defaults.
            BaseCal calModel = mCalModelCollection[i];
            if (FilePresent(calModel, CalDataSources.User))
            {
                try
                {
                    if (LoadCalModelFromFileSystem(i, user, CalDataSources.User))
                        return;
                }
                catch (Exception e)
                {
                    string message = e.Message;
                    if (FilePresent(calModel, CalDataSources.Factory))
                        message += System.Environment.NewLine + "Will attempt to load from Factory Cal.";
                    mModuleBase.ErrorLog.AddWarning(message);
                }
            }
            // factory is null at power-up when no factory file was newer.
            if (factory != null && FilePresent(calModel, CalDataSources.Factory))
            {
                try
                {
                    if (LoadCalModelFromFileSystem(i, factory, CalDataSources.Factory))
                        return;
                }
                catch (Exception e)
                {
                    string message = e.Message;
                    if (FilePresent(calModel, CalDataSources.Internal))
                        message += System.Environment.NewLine + "Will attempt to load from Internal Cal.";
                    mModuleBase.ErrorLog.AddWarning(message);
                }
            }

            if (FilePresent(calModel, CalDataSources.Internal))
            {
                try
                {
                    // Internal is the last source, so its result is not checked.
                    LoadCalModelFromFileSystem(i, intern, CalDataSources.Internal);
                }
                catch (Exception e)
                {
                    string message = e.Message;
                    message += System.Environment.NewLine + "Will use default Cal.";
                    mModuleBase.ErrorLog.AddWarning(message);
                }
            }
        }

        /// <summary>Tries to Load the CalModel at collection index, i from the default instance and override its ID with the original.</summary>
        /// <param name="collectionIndex">The collection index into the CalModels collection.</param>
        /// <returns>True on successful load.</returns>
        private bool LoadCalModelFromDefault(int collectionIndex)
        {
            BaseCal calModelAtCollectionIndex = mCalModelCollection[collectionIndex];
            BaseCal tempCalModel;
            Type modelType = calModelAtCollectionIndex.GetType();


            // create a new object of the original calmodel type
            try
            {
                // CreateInstance with no arguments calls the parameterless constructor, public or
                // not, of the model's runtime type.
                tempCalModel = (BaseCal)modelType.InvokeMember(null,
                   BindingFlags.DeclaredOnly |
                   BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);
             }
            catch (Exception e)
            {
                throw new Exception(string.Format("Failure calling default Cal Model constructor for {0}.  {1}",
                    calModelAtCollectionIndex.Name, e.Message), e);
            }

            // Setting DataSource to Default also sets the status to Default.
            tempCalModel.DataSource = CalDataSources.Default;
            tempCalModel.Selected = calModelAtCollectionIndex.Selected;
            tempCalModel.DataSize = 0;
            tempCalModel.CalModels = this;

            // Replaces the array entry. Anyone still holding the old model keeps the old data.
            mCalModelCollection[collectionIndex] = tempCalModel;
            return true;
        }


        /// <summary>Reads the file time, and file system for the given filesystem, and updates CalFilesPresent_CurrentActive.</summary>
        /// <param name="calFileSystem">The file system to get information from</param>
        private void UpdateCalFilesPresent(CalFileSystem calFileSystem)
        {
            // Uses the current-active tables, so this must follow OpenCalFileSystem for the same
            // source.
            for (int i = 0; i < mCalFilesPresent_CurrentActive.Length; ++i)
            {
                mCalFilesPresent_CurrentActive[i] = calFileSystem.ContainsKey(i);
                if (mCalFilesPresent_CurrentActive[i])
                {
                    // Times are updated only for files present; absent entries keep their earlier
                    // time, and presence must be checked before the time is trusted.
                    mCalFileTime_CurrentActive[i] = calFileSystem[i].LastFileModificationTime;
                }
            }

        }

        #region Cal File Serialization Debugging
        /// <summary>
        /// Writes raw cal file data to a disk file.  Used for debugging only.
        /// </summary>
        /// <param name="read">true to write to the "readData" file, false to write to the "writeData" file</param>
        /// <param name="fileData">The data to write.</param>
        internal static void WriteToFile(bool read, byte[] fileData)
        {
            string fileName;
            if (read)
                fileName = "readData";
            else
                fileName = "writeData";

            // The path is relative to the process working directory.
            FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            stream.Write(fileData, 0, fileData.Length);
            stream.Close();
        }
        #endregion

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Compares short names only. The matched names resolve to this assembly so their saved
            // types load from here; any other name resolves to an already-loaded assembly, or null
            // if none matches.
            string shortAssemblyName = args.Name.Split(',')[0];
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (shortAssemblyName == "Agilent.MimeVia.RfSource" ||
                Regex.IsMatch(shortAssemblyName, @"Agilent\.MimeVia\.G\d+"))
            {
                return Assembly.GetExecutingAssembly();
            }

            return assemblies.FirstOrDefault(assembly => shortAssemblyName == assembly.FullName.Split(',')[0]);
        }

        /// <summary>Loads a calmodel from a filesystem and sets its fields accordingly.</summary>
        /// <param name="collectionIndex">Index of the Cal Model in the collection.</param>
        /// <param name="calFileSystem">The CalFileSystem to load from.</param>
        /// <param name="source">The datasource being loaded.  This is used to indicate from where a cal was loaded.</param>
        /// <returns>True if the cal model was present and loaded, false if the calmodel was not present.</returns>
        private bool LoadCalModelFromFileSystem(int collectionIndex, CalFileSystem calFileSystem, CalDataSources source)
        {
            byte[] fileData;
            BaseCal calModelAtCollectionIndex = mCalModelCollection[collectionIndex];
            if (!calFileSystem.GetFileData(calModelAtCollectionIndex.ID, out fileData))
            {
                throw new CalFileDataException(string.Format("Unable to Load file: {0} {1} due to file data corruption.", calFileSystem.Name, calModelAtCollectionIndex.Name));
            }

            BaseCal tempCalModel;
            Type modelType = calModelAtCollectionIndex.GetType();

            // Add this function to catch assemblys that cannot be automatically resolved by the CLR.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
            try
            {
                // Each cal type must declare a static Deserialize(byte[]), public or not, on its
                // own type.
                tempCalModel = (BaseCal)modelType.InvokeMember("Deserialize",
                   BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public |
                   BindingFlags.NonPublic, null, null, new object[] { fileData });
            }
            catch (Exception ex)
            {
                throw new CalFileDataException("Unable to deserialize cal file " + calModelAtCollectionIndex.Name + ". " + ex.Message);
            }
            finally
            {
                // Remove that function so it is only used while deserializing cal files
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(ResolveAssembly);
            }
            // The version is checked after deserializing, against the version of the model
            // currently in memory.
            int desiredVersion = calModelAtCollectionIndex.Version;
            int version = calFileSystem.GetFileVersion(calModelAtCollectionIndex.ID);
            if (calModelAtCollectionIndex.IsBreakingVersionDifference(desiredVersion, version))
            {
                throw new CalFileVersionException("Incompatible cal file version.  File " + calModelAtCollectionIndex.Name + " version is " + version + ", expected " + desiredVersion + ". ");
            }
            // A null result returns false, so LoadCalModelFromPreferences moves on to the next
            // source.
            if (tempCalModel != null)
            {
                tempCalModel.DataSource = source;
                tempCalModel.Selected = calModelAtCollectionIndex.Selected;
                tempCalModel.DataSize = calFileSystem.GetFileSize(calModelAtCollectionIndex.ID);
                tempCalModel.CalModels = this;
                // The file system's modification time replaces the deserialized TimeStamp.
                tempCalModel.TimeStamp = calFileSystem[calModelAtCollectionIndex.ID].LastFileModificationTime;
                mCalModelCollection[collectionIndex] = tempCalModel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a default file name for the instrument or module based on its serial number and an option rootFolder, subFolder and suffix.
        /// </summary>
        /// <param name="rootFolder">
        /// A default path for the folder in which to save files.
        /// </param>
        /// <param name="subFolder">
        /// The subfolder of the default path.
        /// </param>
        /// <param name="suffix">
        /// The suffix to append be added to the filename.
        /// </param>
        /// <param name="useSlot">
        /// Use the slot as the file name name.
        /// </param>
        /// <returns>Returns a default file name for the instrument or module based on its serial number and an option rootFolder, subFolder and suffix.</returns>
        ///  
        private string CreateDefaultDiskFileName(string rootFolder, string subFolder, string suffix, bool useSlot)
        {
            // ModuleName must contain '-'. Without slot use, the digits just before the last '-'
            // are dropped as well. For example, "TRx12-3" gives "TRx" without the slot and "TRx12"
            // with it. Character 0 is never tested.
            string retVal = "";

            string fileName = mModuleBase.ModuleName;
            int index = fileName.LastIndexOf("-")-1;
            if (!useSlot)
            {
                for ( ; index>0; --index)
                {
                    if (!char.IsNumber(fileName[index]))
                        break;
                }
            }
            fileName = fileName.Substring(0, index+1);

            // The pending serial is appended only when it contains no NUL character.
            if (!mModuleBase.GetBoard(CommonBoardIndex.Digital).BoardInfo.PendingSerialNumber.Contains("\0"))
            {
                fileName = fileName + "_" + mModuleBase.GetBoard(CommonBoardIndex.Digital).BoardInfo.PendingSerialNumber;
            }
            // this makes the file consistent with old code
            fileName = fileName + "_" + suffix + ".cal";

            // A root folder is used only if it already exists. Otherwise the path starts at the
            // subfolder; with neither, it becomes "\" plus the file name.
            if ((rootFolder != null) && (Directory.Exists(rootFolder)))
            {
                retVal = rootFolder;
            }

            if (subFolder != null)
            {
                retVal = Path.Combine(retVal, subFolder);
            }

            // make / part of the path name
            retVal = retVal + "\\";

            // if directory does not exist create it
            if ((retVal != "") && (!Directory.Exists(retVal)))
            {
                // Creates the folder as a side effect, before any file is opened.
                Directory.CreateDirectory(retVal);
            }

            // add the fileName component
            retVal = retVal + fileName;

            return retVal;
        }
        #endregion
        #region Other Public Functions

        /// <summary>
        /// Write a test string to a location in nvmem.  Read it to make sure it was succsefully
        /// wrote.  Used for debugging.
        /// </summary>
        /// <param name="fileSystem">The selected file system.  Once a file system is set, the 
        /// test will go to the appropreate flash area to determine locaiton.</param>
        /// <param name="start">The start address to write the fle</param>
        /// <param name="testSize">The size to write to flash</param>
        /// <returns>True for sucsess - The data that we read is the same as the data we wrote.</returns>
        public bool TestNvStorage(CalDataSources fileSystem, int start, int testSize)
        {
            // Opening for Write also points the current-active presence tables at this source.
            CalFileSystem calFS = OpenCalFileSystem(fileSystem, FileAccess.Write);
            return calFS.TestNvStorage(start, testSize);
        }

        /// <summary> RunSingleAlignment
        ///
        /// Run an alignment on a particular cal in the calModel.
        ///
        /// </summary>
        /// <param name="calId"></param>
        /// <param name="cal"></param>
        /// <param name="setup"></param>
        public void RunSingleAlignment(int calId, Calibration cal, int setup)
        {
            RunSingleAlignment(calId, cal, setup, true);
        }

        /// <summary> RunSingleAlignment
        ///
        /// Run an alignment on a particular cal in the calModel.
        ///
        /// </summary>
        /// <param name="calId"></param>
        /// <param name="cal"></param>
        /// <param name="setup"></param>
        /// <param name="inSynchronous">True when calling from the external client interface, False internally</param>
        public void RunSingleAlignment(int calId, Calibration cal, int setup, bool inSynchronous)
        {
            BaseCal baseCal;
            AlignMgr.AlignmentMethodDelegate alignmentMethod;
            AlignmentOptionsBase alignmentOptions;

            if (!GetAlignmentInfo(calId, setup, out baseCal, out alignmentMethod, out alignmentOptions))
            {
                // With no alignment information, nothing runs and no completion event fires.
                return;
            }
            RunSingleAlignment(baseCal, alignmentMethod, alignmentOptions, cal, setup, inSynchronous);
        }

        /// <summary>
        /// Runs alignments on the cal base and does validations if asked to
        /// </summary>
        /// <param name="baseCal"></param>
        /// <param name="alignmentMethod"></param>
        /// <param name="alignmentOptions"></param>
        /// <param name="cal"></param>
        /// <param name="setup"></param>
        /// <param name="inSynchronous"></param>
        public void RunSingleAlignment(BaseCal baseCal, AlignMgr.AlignmentMethodDelegate alignmentMethod, AlignmentOptionsBase alignmentOptions, Calibration cal, int setup, bool inSynchronous)
        {
            // Kept for OnAlignmentCompleted, so one collection runs one alignment at a time.
            m_BaseCal = baseCal;
            m_Cal = cal;

            ReceiverModule receiverModule = cal.ResourceReceiverModule;
            SourceModule sourceModule = cal.ResourceSourceModule;
            
            // These settings live on the shared static manager; starting an alignment elsewhere
            // replaces them.
            BaseCal.AlignMgr.AlignmentResources = new object[]{receiverModule, sourceModule};
            BaseCal.AlignMgr.AlignmentMethod = alignmentMethod;
            BaseCal.AlignMgr.AlignmentOptions = alignmentOptions;
            BaseCal.AlignMgr.PowerMeasMethod = cal.PowerMeasMethod;
            BaseCal.AlignMgr.RcvrPowerMeasMethod = cal.RcvrPowerMeasMethod;
            BaseCal.AlignMgr.IQCaptureMeasMethod = cal.IQCaptureMethod;
            BaseCal.AlignMgr.ReportProgressMethod = cal.OnAlignmentProgress;
            BaseCal.AlignMgr.ReportStatusMethod = cal.OnAlignmentStatus;
            BaseCal.AlignMgr.ReportAlignmentExceptionMethod = cal.OnAlignmentException;
            // Completion comes here first so the module state is restored and validation can be
            // chained before the caller is told.
            BaseCal.AlignMgr.ReportAlignmentDoneMethod = OnAlignmentCompleted;

            // token markers to resolve alignment / validation
            m_AlignmentPass = ALIGNMENT_PASS;

            // State is saved before the channel and fixture-loss changes below so it can be
            // recalled on completion. Slug events stay off while the alignment runs.
            SaveTransceiver(sourceModule, receiverModule);
            DisableSlugEvent(sourceModule, receiverModule);

            // Ensure two configured channels & setup Rx input select
            receiverModule.Digitizer.Channels[0].Reset();
            receiverModule.Digitizer.Channels[1].Reset();
            receiverModule.Digitizer.Channels[1].InputDataSelect = Boards.Digitizer.DataSelection.Off;
            sourceModule.ExternalFixtureLoss.Clear();
            receiverModule.ExternalFixtureLoss.Clear();

            // Notify the cal tab (it is possible that its the case of the validation)
            BaseCal.AlignMgr.UpdateDataTab(m_BaseCal, StatusMessageFilterLevels.Off, new string[] { ValidationModeToString((ValidationModes)(int)alignmentOptions.ValidationMode) + " started" });

            m_Timestamp = HiPerfTimer.TimeStamp;
            BaseCal.AlignMgr.StartAlignment(inSynchronous, null);
        }
        /// <summary>
        /// Alignment/Validation comepleted event handler.
        /// </summary>
        /// <param name="sender">alignment manager</param>
        /// <param name="e">has done status of the alignment/validation</param>
        private void OnAlignmentCompleted(object sender, AlignDoneStatusEventArgs e)
        {
            // Runs after both the alignment and the validation pass. Module state is restored
            // every time, and slug events are turned off again before a validation starts.
            BaseCal.AlignMgr.ReportProgress(100);

            BaseCal.AlignMgr.UpdateDataTab(m_BaseCal, StatusMessageFilterLevels.Off, new string[] { string.Format("{0} finished - Status: {1} - Elapsed time: {2:f1}s", ValidationModeToString((ValidationModes)(int)BaseCal.AlignMgr.AlignmentOptions.ValidationMode), e.Status.ToString(), HiPerfTimer.ElapsedTime(m_Timestamp)) });

            m_Cal.ResourceReceiverModule.Digitizer.Channels[0].Reset();
            m_Cal.ResourceReceiverModule.Digitizer.Channels[1].Reset();
            m_Cal.ResourceReceiverModule.Digitizer.Channels[1].InputDataSelect = Boards.Digitizer.DataSelection.Off;
            RecallTransceiver(m_Cal.ResourceSourceModule, m_Cal.ResourceReceiverModule);
            EnableSlugEvent(m_Cal.ResourceSourceModule, m_Cal.ResourceReceiverModule);
            if (m_AlignmentPass == VALIDATION_PASS)
            {
                // validation finished
                m_Cal.OnValidationCompleted(sender, e);
            }
            else
            {
                // fire alignment done event
                this.m_Cal.OnAlignmentCompleted(sender, e);

                // start validation only when asked
                if (!m_Cal.ValidationSubscribed)
                    return;

                // Validation runs only after a complete alignment. Otherwise validation completion
                // is reported with the alignment's status, so subscribers still get an end.
                if (e.Status != AlignDoneStatusEnum.Complete)
                {
                    m_Cal.OnValidationCompleted(sender, e);
                    return;
                }

                // proceed with validation
                DisableSlugEvent(m_Cal.ResourceSourceModule, m_Cal.ResourceReceiverModule);
                // Set before starting, so the next completion is treated as the validation.
                m_AlignmentPass = VALIDATION_PASS;
                // Validation always runs in Quick mode, whatever mode the caller asked for.
                BaseCal.AlignMgr.AlignmentOptions.ValidationMode = (double)ValidationModes.Quick;
                // Notify the cal tab (it is possible that its the case of the validation)
                BaseCal.AlignMgr.UpdateDataTab(m_BaseCal, StatusMessageFilterLevels.Off, new string[] { ValidationModeToString(ValidationModes.Quick) + " started" });

                m_Timestamp = HiPerfTimer.TimeStamp;
                BaseCal.AlignMgr.StartAlignment(true, e);
            }            
        }

        /// <summary>
        /// Either module may be null; it is then skipped here and in the three helpers below.
        /// </summary>
        private void SaveTransceiver(SourceModule source, ReceiverModule receiver)
        {
            // save TRx state
            if (source != null)
                source.Save();

            if (receiver != null)
                receiver.Save();
        }

        private void RecallTransceiver(SourceModule source, ReceiverModule receiver)
        {
            if (source != null)
            {
                source.Recall();
                source.Apply();
            }

            if (receiver != null)
            {
                receiver.Recall();
                receiver.Apply();
            }
        }

        private void DisableSlugEvent(SourceModule source, ReceiverModule receiver)
        {
            if (source != null)
                source.RemoveSlugEvent();

            if (receiver != null)
                receiver.RemoveSlugEvent();
        }

        private void EnableSlugEvent(SourceModule source, ReceiverModule receiver)
        {
            if (source != null)
                source.AddSlugEvent();

            if (receiver != null)
                receiver.AddSlugEvent();
        }

        /// <summary>
        /// None and Off share a value, so both read as "Alignment".
        /// </summary>
        private string ValidationModeToString(ValidationModes validationMode)
        {
            switch (validationMode)
            {
                case ValidationModes.None:
                    return "Alignment";
                case ValidationModes.Complete:
                    return "Complete validation";
                case ValidationModes.Quick:
                    return "Quick validation";
                default:
                    return "Unknown operation";
            }
        }

        #endregion

        #endregion

        #endregion

    }
    #endregion
}
