using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Receiver;
using Agilent.ModularInstruments.Receiver.PXI;
using Agilent.ModularInstruments.Source;
using Agilent.ModularInstruments.Core.Settings;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.PowerSupply;
using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.FactoryDrivers;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using System.Threading;
using CalTestModuleWrapper;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common.Services;
using Agilent.CalTest.ModuleCommon.DataStore;
using Agilent.CalTest.Common.Utilities;
using Agilent.MimeVia.ModuleDriver.Core;
using Agilent.MimeVia.ModuleDriver.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Contains the Transceiver ModAssembly methods implemented
    /// by the modular instruments modudle driver interface.
    /// </summary>
    public class Transceiver : ITRxModule, IInstrument
    {
        /// <summary>
        /// Callback function for the RfFlatness test to measure the received power.
        /// </summary>
        public delegate double RfFlatGetMaxPowerDelegate(double frequency, double expectedPower, double sampleRate, out bool overload);

        /// <summary>
        /// Callback function when the RfFlatness test has been completed for a single frequency/power combination.
        /// </summary>
        /// <param name="arg">user supplied argument</param>
        /// <param name="progress">the number of frequency/power combination that has been tested so far (including the last one).</param>
        public delegate void RfFlatProgressDelegate(object arg, int progress);

        /// <summary>
        /// Callback function for the RfFlatness test to set up the source.  If not supplied, TestSetupSource method of the source will be used.
        /// </summary>
        /// <param name="setFrequency"></param>
        /// <param name="frequency"></param>
        /// <param name="setPower"></param>
        /// <param name="power"></param>
        public delegate void RfFlatSourceSetupDelegate(bool setFrequency, double frequency,bool setPower, double power);

        /// <summary>
        /// Callback function for the RfFlatness test to provide message about the test progress if the test is aborted in the middle.
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="status"></param>
        public delegate void RfFlatStatusDelegate(object arg, string status);

        private Receiver.ReceiverModule m_receiverModule = null;
        private Source.SourceModule m_sourceModule = null;
        private Calibration m_calibration;
        private RFIO_SubModule mRFIOSubModule;
        private PowerSupplySubModule mPsSubModule;
        private bool mTemperatureMonitorLog = false;
        private bool mThreadStarted = false;
        private ParameterizedThreadStart mSetLedDriverAccessCallback;
        private Thread mSetLedDriverThread;
        private bool mExtRefMissingFlag = false;
        public object HandlingSlugEvent = new object();
        // This object is used for lock extref recover call.
        private object mRefRecoverLock = new object();

        //Self test and alignment wrappers
        private CalTestModuleWrapper.Wrapper mSelfTestWrapper;
        private CalTestModuleWrapper.Wrapper mCalTestWrapper;

        //Loggers
        private Modules.Cal.FactoryDrivers.SelfTestLoggingService mSelfTestLoggingService = new Modules.Cal.FactoryDrivers.SelfTestLoggingService();
        private Modules.Cal.FactoryDrivers.AlignmentLoggingService mAlignmentLoggingService = new Modules.Cal.FactoryDrivers.AlignmentLoggingService();

        /// <summary>
        /// Null until Initialize or UpdateSwOptions fills it; GetAllowedFreqRanges then returns
        /// null.
        /// </summary>
        private Tuple<double, double>[] m_FrequencyRangesReported;

        /// <summary>
        /// Must be sorted by ascending start for CheckFrequency; null until filled, which rejects
        /// every frequency.
        /// </summary>
        private Tuple<double, double>[] m_FrequencyRangesEnforcedLimit;

        /// <summary>
        /// Defaults used until Initialize reads the licensed limits.
        /// </summary>
        private double m_MaxBwReported = 10e6;

        private double m_MaxFreqReported = 380e6;

        private double m_MinFreqReported = 10e6;

        public Transceiver(bool isSimulated, Dictionary<string, string> options)
        {
            IsSimulated = isSimulated;
            bool temperatureLog = false;
            // A missing or unparsable TemperatureLog option leaves temperature logging off.
            if (options != null && options.ContainsKey("TemperatureLog") && bool.TryParse(options["TemperatureLog"], out temperatureLog))
            {
                mTemperatureMonitorLog = temperatureLog;
            }

            // Turns the front-panel LED off for 100 ms and back to green. The thread uses
            // m_sourceModule, so a source must be registered before it starts.
            mSetLedDriverAccessCallback = new ParameterizedThreadStart(state =>
            {
                m_sourceModule.SetFrontPanelLed(LedColors.Off);
                Thread.Sleep(100);
                m_sourceModule.SetFrontPanelLed(LedColors.Green);
            });
            mSetLedDriverThread = new Thread(mSetLedDriverAccessCallback);
        }

        /// <summary>
        /// Registers the receiver or source module that belongs to this transceiver.
        /// </summary>
        public void Register(CommonModule module)
        {
            if (module is Receiver.ReceiverModule)
            {
                if (m_receiverModule != null)
                {
                    // At most one receiver and one source per transceiver; a second registration
                    // throws rather than replacing the first.
                    throw new Exception("Only one receiver can be registered");
                }
                m_receiverModule = (Receiver.ReceiverModule)module;
                return;
            }
            if (module is ISource)
            {
                if (m_sourceModule != null)
                {
                    throw new Exception("Only one source can be registered");
                }
                // Anything that is an ISource must also be a Source.SourceModule, or this cast
                // throws InvalidCastException.
                m_sourceModule = (Source.SourceModule)module;
                return;
            }
            throw new Exception("Only receiver or source can be registered.");
        }

        public void RegisterSubModule(RFIO_SubModule rfioSubModule)
        {
            mRFIOSubModule = rfioSubModule;
        }

        public void RegisterSubModule(PowerSupplySubModule psSubModule)
        {
            mPsSubModule = psSubModule;
        }

        internal RFIO_SubModule GetRfioModule(CommonModule module)
        {
            // Only the module instances registered here, compared by reference, may reach the
            // shared submodules.
            if (module == SourceModule || module == ReceiverModule)
            {
                return mRFIOSubModule;
            }
            throw new Exception("This module is not registered to the Transceiver.");
        }

        internal PowerSupplySubModule GetPsModule(CommonModule module)
        {
            if (module == SourceModule || module == ReceiverModule)
            {
                return mPsSubModule;
            }
            throw new Exception("This module is not registered to the Transceiver.");
        }

        #region Self Test/Calibration
        public string SelfTestLog
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Accessor for the selftest logging service IO.
        /// </summary>
        public void StartSelfTestLog(string fileName)
        {
            if (mSelfTestWrapper == null)
            {
                CreateSelfTestHarness();
            }
            else
            {
                try
                {
                    // Reinstalls the self-test listener in case an alignment run replaced it; any
                    // failure here is ignored.
                    System.Diagnostics.Trace.Listeners.Clear();
                    Agilent.CalTest.ModuleCommon.IConfigurationService configService = (mSelfTestWrapper.Module.GetService(typeof(Agilent.CalTest.ModuleCommon.IConfigurationService)) as Agilent.CalTest.ModuleCommon.IConfigurationService);
                    System.Diagnostics.Trace.Listeners.Add(new LoggerTraceListener(this.mSelfTestLoggingService, configService));
                }
                catch { }
            }
            this.mSelfTestLoggingService.OpenFile(fileName);
        }

        /// <summary>
        /// Accessor for the selftest logging service IO.
        /// </summary>
        public void CloseSelfTestLog(string fileName)
        {
            this.mSelfTestLoggingService.CloseFile(fileName);
        }


        /// <summary>
        /// This method executes a selftest operation.
        /// </summary>
        public bool RunSelfTest(int operationNumber)
        {
            if (mSelfTestWrapper == null)
            {
                CreateSelfTestHarness();
            }

            // Operations 0 (source) and 1 (receiver) go to the modular core and never use the
            // CalTest harness.
            if (operationNumber == 0 || operationNumber == 1)
            {
                return RunModularCoreSelfTest(operationNumber); //Run modular core test
            }

            // Harness creation swallows all exceptions, so the wrapper may still be null here and
            // the operation reports failure.
            if (mSelfTestWrapper == null)
            {
                return false;
            }

            return mSelfTestWrapper.PerformOperation(operationNumber, null) == 0;
        }

        /// <summary>
        /// This method executes the common alignment process from inside AlignMgr.cs.
        /// This method should not be called by a driver user.  Use the AlignMgr instead.
        /// </summary>
        internal CalTestStatusEnum RunCalibrationAlignment(AlignMgr exec, BaseCal calObject, int operationNumber)
        {
            if (mCalTestWrapper == null)
            {
                CreateCalTestHarness();
            }

            // Same as for self test: a failed late-bound load leaves the wrapper null, reported as
            // Error.
            if (mCalTestWrapper == null)
            {
                return CalTestStatusEnum.Error;
            }

            //Add any listeners to trace statements so the cal module logging service can capture status.
            System.Diagnostics.Trace.Listeners.Clear();
            Agilent.CalTest.ModuleCommon.IConfigurationService configService = (mCalTestWrapper.Module.GetService(typeof(Agilent.CalTest.ModuleCommon.IConfigurationService)) as Agilent.CalTest.ModuleCommon.IConfigurationService);
            // Trace listeners are process-wide. Clearing them here and in StartSelfTestLog means
            // only the log service of the most recent run receives trace output.
            System.Diagnostics.Trace.Listeners.Add(new LoggerTraceListener(this.mAlignmentLoggingService, configService));
            // Set before PerformOperation so the logging service can report against this manager
            // and cal object during the run.
            this.mAlignmentLoggingService.AlignMgrExec = exec;
            this.mAlignmentLoggingService.CurrentCalObject = calObject;

            return mCalTestWrapper.PerformOperation(operationNumber, null);
        }

        /// <summary>
        /// Calls the modular core RunSelfTest method.   This method takes the
        /// return value of the modular core RunSelfTest and translates it into
        /// a boolean value.
        /// </summary>
        private bool RunModularCoreSelfTest(int operationNumber)
        {
            int code = 0;
            string message = "";
            string log = "";

            if (operationNumber == 0) //Source
            {
                m_sourceModule.SelfTest(out code, out message); //Call the modular core selftest
                log = m_sourceModule.SelfTestManager.GetLog(); //Get the selftest log from the modular core
            }
            else if (operationNumber == 1) //Receiver
            {
                m_receiverModule.SelfTest(out code, out message); //Call the modular core selftest
                log = m_receiverModule.SelfTestManager.GetLog(); //Get the selftest log from the modular core
            }

            this.mSelfTestLoggingService.OpenLog();
            this.mSelfTestLoggingService.WriteLog(string.Format("Performing Operation {0}\n", operationNumber));
            this.mSelfTestLoggingService.WriteLog(string.Format("Test Name: {0} Versions\n", (operationNumber == 0) ? "Source" : "Receiver"));
            this.mSelfTestLoggingService.WriteLog("Instrument FW Rev: \n");
            this.mSelfTestLoggingService.WriteLog("\n");
            this.mSelfTestLoggingService.WriteLog("\n");
            WriteSelfTestMessageToLogFile(log); //Copy what the modular core wrote to the log to the cal test log
            this.mSelfTestLoggingService.CloseLog();

            //Return true if the code is zero.  Translate the modular core's selftest code into
            //a boolean value here.
            if (code == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the log produced by the modular core selftest.  This method
        /// specifically looks for lines with cal data in it.
        /// 
        /// Once it has identified a cal data line, it adds it to the CalTest log file.
        /// </summary>
        private void WriteSelfTestMessageToLogFile(string log)
        {
            // The first line is taken as a header and skipped. Each following line is
            // comma-separated and needs at least nine fields: 2, 4, 8, 6 and 7 are written, and
            // field 0 equal to "0" means PASS.
            log = log.Replace("\r\n", "\n");
            string[] lines = log.Split(new char[] { '\n' });
            if (lines.Length <= 1)
            {
                return;
            }
            try
            {
                // A line with fewer than nine fields throws, and the empty catch then ends the
                // whole loop. A trailing empty line after the last newline ends it this way.
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] elements = lines[i].Split(new char[] { ',' });
                    bool pass = true;
                    if (elements[0] != 0.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        pass = false;
                    }

                    string line = String.Format("{0}-{1} {2} {3} {4} {5}\n", 
                        elements[2],
                        elements[4],
                        elements[8], //Revision
                        elements[6], //Measured
                        elements[7], //Requirement / Raw TestType
                        pass ? "PASS" : "FAIL");
                    this.mSelfTestLoggingService.WriteLog(line);
                }
            }
            catch { }
        }
        #endregion

        /* Create a self test harness that configures the necessary services and test module that
         * should be used during self test.  Also a special IO service and wrapper is created to
         * provide more flexibility than the general IO and wrapper.
         */
        private void CreateSelfTestHarness()
        {
            try
            {
                // Create any services that the test module might need ...
                CalTestModuleWrapper.Services.SequenceService seqService = new CalTestModuleWrapper.Services.SequenceService();
                CalTestModuleWrapper.Services.EquipmentService equipService = new CalTestModuleWrapper.Services.EquipmentService();

                // Logs go to the instrument directory when it exists, otherwise next to the
                // executing assembly.
                if (Directory.Exists(InternalInstrumentDirectory))
                {
                    mSelfTestLoggingService.WorkingDirectory = InternalInstrumentDirectory;
                }
                else
                {
                    mSelfTestLoggingService.WorkingDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                }
                mSelfTestLoggingService.SerialNumberString = SerialNumber;
                mSelfTestLoggingService.TrxGenericName = TrxGenericName;

                // Loaded by assembly and type name at run time; Unwrap turns the returned
                // ObjectHandle into the module instance.
                CalTest.Common.BaseTypes.TmrCalTestModule module = (CalTest.Common.BaseTypes.TmrCalTestModule)Activator.CreateInstance(
                    "Agilent.CalTest.Modules.M9430xSelfTest",
                    "Agilent.CalTest.Modules.M9430xSelfTest.M9430xSelfTestModule").Unwrap();

                // The wrapper is assigned before the services are added, so an exception after
                // this point leaves a non-null wrapper.
                mSelfTestWrapper = new CalTestModuleWrapper.Wrapper((Agilent.CalTest.ModuleCommon.CalTestModule)module);
                Agilent.CalTest.ModuleCommon.IConfigurationService configService
                    = ((Agilent.CalTest.ModuleCommon.CalTestModule)module).GetService(typeof(Agilent.CalTest.ModuleCommon.IConfigurationService)) as Agilent.CalTest.ModuleCommon.IConfigurationService;

                // set configserivce 'LogVerbosity' to "Info" level 
                string strTargetVerbosity = "Info";
                configService.SetFlag("LogVerbosity", strTargetVerbosity);

                // Add any required services ...
                ((Agilent.CalTest.ModuleCommon.CalTestModule)module).Add(seqService);
                ((Agilent.CalTest.ModuleCommon.CalTestModule)module).Add(mSelfTestLoggingService);
                ((Agilent.CalTest.ModuleCommon.CalTestModule)module).Add(equipService);
                ((Agilent.CalTest.ModuleCommon.CalTestModule)module).Add(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers.TRxFactoryDriver.GetInstance(this));
            }
            catch { }
        }

        /// <summary>
        /// Creates the Calibration (Alignment) test harness.
        /// </summary>
        private void CreateCalTestHarness()
        {
            try
            {
                // All cal test modules are 'loosely' coupled and must be called using late binding 
                CalTest.Common.BaseTypes.TmrCalTestModule module = (CalTest.Common.BaseTypes.TmrCalTestModule)Activator.CreateInstance("Agilent.CalTest.Modules.M9430xCalibration", "Agilent.CalTest.Modules.M9430xCalibration.M9430xCalibrationModule").Unwrap();
                mCalTestWrapper = new CalTestModuleWrapper.Wrapper(module);
                Agilent.CalTest.ModuleCommon.IConfigurationService configService = module.GetService(typeof(Agilent.CalTest.ModuleCommon.IConfigurationService)) as Agilent.CalTest.ModuleCommon.IConfigurationService;

                // set configserivce 'LogVerbosity' to "Info" level
                string strTargetVerbosity = "Info";
                configService.SetFlag("LogVerbosity", strTargetVerbosity);

                // Create any services that the test module might need ...
                CalTestModuleWrapper.Services.SequenceService seqService = new CalTestModuleWrapper.Services.SequenceService();
                CalTestModuleWrapper.Services.EquipmentService equipService = new CalTestModuleWrapper.Services.EquipmentService();

                // Add any required services ...
                module.Add(seqService);
                // The logging service must be added for the module's log output to reach
                // mAlignmentLoggingService.
                module.Add(mAlignmentLoggingService); // must set up log sink
                module.Add(equipService);
                module.Add(Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers.TRxFactoryDriver.GetInstance(this));             
            }
            catch { }
        }

        public Agilent.ModularInstruments.ISecureSettings SecureSettings
        {
            // Reads through the receiver, so this and every secure-settings member below throw if
            // no receiver is registered.
            get { return m_receiverModule.SecureSettings; }
        }

        public ICalibration GetCalibrationObject()
        {
            // Created once, and only after both modules are registered; until then null is
            // returned.
            if (m_calibration == null && ReceiverModule != null && SourceModule!=null)
            {
                m_calibration = new Calibration((Receiver.ReceiverModule)ReceiverModule, (Source.SourceModule)SourceModule);
            }
            return m_calibration;
        }

        #region ITVxModule Members

        public Agilent.ModularInstruments.Receiver.IReceiver ReceiverModule
        {
            get { return m_receiverModule; }
        }

        public Agilent.ModularInstruments.Source.ISource SourceModule
        {
            get { return m_sourceModule; }
        }

        public void SetLedForDriverAccess()
        {
            // A Thread can be started only once, so the flag limits the LED blink to the first
            // call for this instance.
            if (!mThreadStarted)
            {
                mSetLedDriverThread.Start();
                mThreadStarted = true;
            }
        }

        #endregion

        #region IInstrument Members

        public bool IsSimulated
        {
            get;
            set;
        }

        public string SerialNumber
        {
            get
            {
                if (m_receiverModule != null)
                {
                    return m_receiverModule.SecureSettings.SerialNumber;
                }
                else
                {
                    // Default reported while no receiver is registered.
                    return "US00000000";
                }
            }
        }

        public bool SerialNumberValid
        {
            get
            {
                if (m_receiverModule != null)
                {
                    return m_receiverModule.SecureSettings.SerialNumberValid;
                }
                else
                {
                    return false;
                }
            }
        }

        public string ModelNumber
        {
            get
            {
                // For M943x, the model is M9430A; if it has 4 full-duplex RF ports, it is M9431A.
                if (TrxGenericName == "M943x")
                {
                    // An M943x with four full-duplex RF ports reports M9431A; without a receiver
                    // it reports M9430A.
                    return (m_receiverModule != null && m_receiverModule.RFIO.Has4FullDuplexPorts) ?
                          "M9431A": "M9430A";
                }
                else
                {
                    return TrxGenericName;
                }
            }
        }

        public string LicenseModelName
        {
            get 
            {
                var secure = SecureSettings as TransceiverSecureSettings;
                if (secure != null)
                {
                    return secure.LicenseModelName; 
                }
                return ("");
            }
        }

        public string FirmwareRevision
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string InstrumentCapability
        {
            get
            {
                return "<InstrumentCapability>"
                      + " <General>"
                      +  " <Supported>"
                      +   " <Interface>IInstrument</Interface>"
                      +   " <Interface>ITransceiver</Interface>"
                      +   " <Interface>IReceiver</Interface>"
                      +   " <Interface>ISource</Interface>"
                      +  " </Supported>"
                      + " </General>"
                      +"</InstrumentCapability>";
            }
        }

        public string IdentificationInformation
        {
            get { return "TODO"; }
        }

        public void Close()
        {
            // The monitor is stopped first because its callbacks query the receiver and source
            // that are closed below.
            ShutdownTemperatureMonitor();

            //Dispose singleton instance.
            Agilent.MimeVia.ModuleDriver.TRxModule.Cal.FactoryDrivers.TRxFactoryDriver.DisposeInstance(this);

            // Each field is set to null after closing, so a later Close skips what is already
            // closed.
            if (mRFIOSubModule != null)
            {
                mRFIOSubModule.Close();
                mRFIOSubModule = null;
            }
            if (mPsSubModule != null)
            {
                mPsSubModule.Close();
                mPsSubModule = null;
            }
            if (m_receiverModule != null)
            {
                // m_calledFromTransceiver is true only while the module's Close runs from here and
                // is cleared right after.
                m_receiverModule.m_calledFromTransceiver = true;
                m_receiverModule.Close();
                m_receiverModule.m_calledFromTransceiver = false;
                m_receiverModule = null;
            }
            if (m_sourceModule != null)
            {
                m_sourceModule.m_calledFromTransceiver = true;
                m_sourceModule.Close();
                m_sourceModule.m_calledFromTransceiver = false;
                m_sourceModule = null;
            }
        }


        public void ShutdownTemperatureMonitor()
        {
            if (mTempMon != null)
            {
                mTempMon.Shutdown();
                mTempMon = null;
            }
        }

        #endregion
        #region Supported Trx modules
        public static List<ModuleType> SupportedTRxModule = new List<ModuleType>
        {
            new ModuleType
            {
                TrxGenericName = "M943x",
                SourceDeviceID = ModuleNameDeviceID.M943x_Source,
                ReceiverDeviceID = ModuleNameDeviceID.M943x_Receiver,
                CanUseBackplaneReference = false
            },
            new ModuleType
            {
                TrxGenericName = "M9420A",
                SourceDeviceID = ModuleNameDeviceID.M9420A_Source,
                ReceiverDeviceID = ModuleNameDeviceID.M9420A_Receiver,
                CanUseBackplaneReference = true
            },
            new ModuleType
            {
                TrxGenericName = "M9421A",
                SourceDeviceID = ModuleNameDeviceID.M9421A_Source,
                ReceiverDeviceID = ModuleNameDeviceID.M9421A_Receiver,
                CanUseBackplaneReference = true
            }
        };

       public static List<string> SupportedSourceGenericName
        {
            get
            {
                List<string> list = new List<string>();
                foreach (ModuleType moduleType in SupportedTRxModule)
                {
                    list.Add(moduleType.SourceGenericName);
                }
                return list;
            }
        }

        public static List<string> SupportedReceiverGenericName
        {
            get
            {
                List<string> list = new List<string>();
                foreach (ModuleType moduleType in SupportedTRxModule)
                {
                    list.Add(moduleType.ReceiverGenericName);
                }
                return list;
            }
        }

        /// <summary>
        /// These are static, so the detected module type is shared by every Transceiver in the
        /// process.
        /// </summary>
        public static string TrxGenericName { get; internal set; }

        public static string SourceGenericName { get; internal set; }

        public static string ReceiverGenericName { get; internal set; }

        public static int HardwareIDForRFIO { get; internal set; }

        public static bool CanUseBackplaneReference { get; internal set; }

        public static string InternalFileRootDirectory
        {
            get
            {
                if (TrxGenericName == "M943x")
                {
                    return ("E:\\");
                }
                else
                {
                    return ("C:\\");
                }
            }
        }

        public static string InternalFileRootFolder
        {
            get
            {
                if (TrxGenericName == "M943x")
                {
                    return ("Agilent");
                }
                else
                {
                    return ("Keysight\\X-Series Instrument");
                }
            }
        }

        public static string InternalInstrumentDirectory
        {
            get
            {
                if (TrxGenericName == "M943x")
                {
                    // For M943x this gives "E:\Agilent\X-Series Instrument\"; for other models,
                    // "C:\ProgramData\Keysight\X-Series Instrument\".
                    return (InternalFileRootDirectory + InternalFileRootFolder + "\\X-Series Instrument\\");
                }
                else
                {
                    return (InternalFileRootDirectory + "ProgramData\\" + InternalFileRootFolder + "\\");
                }
            }
        }
        #endregion

        #region ISubInstrument Members

        public string GetModules()
        {
            return ReceiverGenericName + "," + SourceGenericName;
        }

        public IModule GetModule(string Name)
        {
            if (Name == ReceiverGenericName)
            {
                return this.m_receiverModule;
            }
            else if (Name == SourceGenericName)
            {
                return this.m_sourceModule;
            }
            else
            {
                return null;
            }
        }

        public IModuleService GetModuleService(string Name)
        {
            // An unknown name gives a null module, and reading Service then throws
            // NullReferenceException.
            IModule module = this.GetModule(Name);
            IModuleService moduleService = module.Service;
            return moduleService;
        }

        #endregion
        #region ICommon Members

        public IInstrumentService InstrumentService
        {
            get { throw new NotImplementedException(); }
        }

        public void Initialize()
        {
            // Each stage runs for the receiver and then the source before the next stage starts;
            // both modules must already be registered.
            this.m_receiverModule.FinishConstruction();
            this.m_sourceModule.FinishConstruction();

            this.m_receiverModule.InitializeCarrierBoard();
            this.m_sourceModule.InitializeCarrierBoard();

            this.m_receiverModule.InitializePluginBoards();
            this.m_sourceModule.InitializePluginBoards();

            this.m_receiverModule.SyncPropertiesWithSubModules();
            this.m_sourceModule.SyncPropertiesWithSubModules();

            // query the temperature and set it down in the calibration updater
            // so that the values taken on the first calibration at initialization 
            // are saved with the proper temperature
            this.m_receiverModule.RFIO.TemperatureQ(10);

            // Apply the current settings now that the hardware is enabled and 
            // properly initialized.  Setting the receiver first because the source
            // may perform resets, which will force the receiver to become compliant
            // again.
            this.m_receiverModule.Apply();
            // The receiver is applied before the source because the source may perform resets that
            // force the receiver to become compliant again.
            this.m_sourceModule.Apply();

            // Start temperature monitoring.
            ShutdownTemperatureMonitor();
            // Any previous monitor is shut down first so only one monitor and its subscriptions
            // exist per instance.
            mTempMon = new TemperatureMonitor(TemperatureQuery);
            // The Monitor subscription starts at 20000 ms; TemperatureReport later switches it
            // between 10000 and 60000 ms as stability changes.
            mLogTempSub = mTempMon.Subscribe(5, null, 20000, TemperatureReport, false);


            // The `as` cast yields null unless the receiver's secure settings are
            // TransceiverSecureSettings, and the next line would then throw.
            TransceiverSecureSettings trSecure = SecureSettings as TransceiverSecureSettings;
            this.m_MaxBwReported = trSecure.MaxBwReported;
            // Replaces the default limits (10e6 bandwidth, 10e6..380e6 frequency) and fills both
            // range arrays, which stay null until this runs.
            trSecure.MaxFreqeuncyRelative(ref this.m_MaxFreqReported,ref this.m_MinFreqReported,ref m_FrequencyRangesReported,ref m_FrequencyRangesEnforcedLimit);

        }

        public void Reset()
        {
            //Clear any software latch locks
            foreach (string latchName in this.m_receiverModule.Service.GetSoftwareLatchNames().Split(new char[] { ',' }))
            {
                // The latch list is comma-separated; empty entries, including the single entry
                // from an empty list, are skipped.
                if (!string.IsNullOrEmpty(latchName))
                {
                    this.m_receiverModule.Service.SetSoftwareLatchLockStatus(latchName, false);
                }
            }
            // Latch locks are released before each module's Reset. The receiver is reset and
            // reapplied before the source for the same reason as in Initialize.
            this.m_receiverModule.Reset();

            //Clear any software latch lockes
            foreach (string latchName in this.m_sourceModule.Service.GetSoftwareLatchNames().Split(new char[] { ',' }))
            {
                if (!string.IsNullOrEmpty(latchName))
                {
                    this.m_sourceModule.Service.SetSoftwareLatchLockStatus(latchName, false);
                }
            }
            this.m_sourceModule.Reset();

            //Apply the current settings now that the hardware is enabled and 
            //properly initialized.  Setting the receiver first because the source
            //may perform resets, which will force the receiver to become compliant
            //again.
            this.Apply();            
        }

        internal void OptimizeForIM3(bool im3)
        {
            this.m_receiverModule.OptimizeForIM3(im3);
        }

        public void RestoreDefaultProperties()
        {
            this.m_receiverModule.RestoreDefaultProperties();
            this.m_sourceModule.RestoreDefaultProperties();
        }

        public void Apply()
        {
            this.m_receiverModule.Apply();
            this.m_sourceModule.Apply();
        }


        /// <summary>
        /// This function wraps the InitHardware function of the core modules,
        /// enabling us to specifically set up certain things after the extref
        /// got recovered.
        /// </summary>
        public void InitHardwareAfterExtRefRecover()
        {
            // Lock until this function finishes running.
            lock (mRefRecoverLock)
            {
                // The lock serialises concurrent recover calls; the receiver is always
                // reinitialised before the source.
                this.m_receiverModule.InitHardwareAfterExtRefRecover();
                this.m_sourceModule.InitHardwareAfterExtRefRecover();
            }
        }

        public bool ExtRefMissingFlag
        {
            get { return mExtRefMissingFlag; }
            set { mExtRefMissingFlag = value; }
        }

        public bool CheckExtRefABusStatus()
        {
            return m_receiverModule.CheckExtRefABusStatus();
        }

        #endregion

        #region // Implement IInstrument

        public void ErrorQuery(out int Code, out string Message)
        {
            Code = 0;
            Message = "";
        }

        public void SelfTest(out int Code, out string Message)
        {
            int rcode, scode, fcode;
            string rmessage, smessage, fmessage;
            m_receiverModule.SelfTest(out rcode, out rmessage);
            if (rcode == 0)
                rmessage = "";
            else
                rmessage = "Receiver Internal Test:\n\n" + rmessage;

            m_sourceModule.SelfTest(out scode, out smessage);
            if (scode == 0)
                smessage = "";
            else
                smessage = "\n\nSource Internal Test:\n\n" + smessage;

            // fmessage is empty when the ABus test passes or is not run for this model.
            RunOFABusSelfTest(out fcode, out fmessage);

            Message = rmessage + smessage + fmessage;
            // A non-zero receiver code takes precedence over the source code, and a failed ABus
            // test (-100) overrides both. For example, receiver 0, source 3, ABus 0 gives 3; any
            // ABus failure gives -100.
            Code = (rcode == 0) ? scode : rcode;
            Code = (fcode == 0) ? Code : fcode;
        }

        private void RunOFABusSelfTest(out int code, out string message)
        {
            code = 0;
            message = "";

            try
            {
                // The logging service gathers error text only while this flag is set, and it is
                // cleared on both the success and the exception paths.
                mSelfTestLoggingService.LogErrorMessage = true;

                // The operation depends on the model: 100 for M9421A, and 2100 for M9420A and the
                // M943 family (ModelNumber reports M9430A or M9431A). Other models run nothing and
                // pass.
                if (ModelNumber.Equals("M9421A") && !RunSelfTest(100))  //Operation # 100 = M9421A ABus Phase Noise          
                {
                    code = -100;
                    message = mSelfTestLoggingService.GetErrorMessage();
                    if (message == "")  // In case, we could not get the message from the logging service by accident.
                    {
                        message = "Unable to run ABus SelfTest";
                    }
                }
                else if (ModelNumber.Equals("M9420A") && !RunSelfTest(2100)) //Operation # 2100 = M9420A ABus & Phase Noise
                {
                    code = -100;
                    message = mSelfTestLoggingService.GetErrorMessage();
                    if (message == "")  // In case, we could not get the message from the logging service by accident.
                    {
                        message = "Unable to run ABus SelfTest";
                    }
                }
                else if (this.ModelNumber.StartsWith("M943") && !RunSelfTest(2100)) 
                {
                    code = -100;
                    message = mSelfTestLoggingService.GetErrorMessage();
                    if (message == "")  // In case, we could not get the message from the logging service by accident.
                    {
                        message = "Unable to run ABus SelfTest";
                    }
                }

                mSelfTestLoggingService.LogErrorMessage = false;
            }
            catch (Exception ex)
            {
                mSelfTestLoggingService.LogErrorMessage = false;
                code = -100;
                message = "Unable to run ABus SelfTest: " + ex.Message;
            }
        }

        #endregion // end IInstrument

        #region // Implement ITransceiver
        public string Options
        {
            get
            {
                string returnString = "";
                try
                {
                    // Any failure here, including a null cast result, is rethrown as a plain
                    // Exception with the original message appended.
                    TransceiverSecureSettings trxSecure = SecureSettings as TransceiverSecureSettings;
                    StringBuilder builder = new StringBuilder();
                    builder.Append(trxSecure.OptionSummary);

                    // The separator is added only when OptionSummary is non-empty, so the result
                    // never starts with a comma.
                    if (builder.Length > 0)
                    {
                        builder.Append(",");
                    }

                    // The first matching model wins, checked in this order; a name matching none
                    // gets "MSS".
                    if (trxSecure.LicenseModelName.Contains("M9420A")) //If M9420A
                    {
                        builder.Append("MSS,BTS");
                    }
                    else if (trxSecure.LicenseModelName.Contains("M9421A")) //If M9421A
                    {
                        builder.Append("MSS,BTS");
                    }
                    else if (trxSecure.LicenseModelName.Contains("M944"))
                    {
                        builder.Append("BTS");
                    }
                    else
                    {
                        builder.Append("MSS");
                    }

                    returnString = builder.ToString();
                }
                catch (Exception ex)
                {
                    throw new Exception("Transceiver Options Failure:" + ex.Message);
                }
                return returnString;
            }
        }

        public IStatusEvents StatusEvents
        {
            get { return null; }
        }

        #endregion

        #region // Implement IInstrumentValidate

        public void Validate()
        {
            return;
        }

        public bool NeedValidate
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region event

        public event HardwareEventHandler HardwareEvent;

        public void HardwareEventHandler(IModule module, IHardwareEventArgs args)
        {
        }
        #endregion

        #region //ITransceiver update the SwOption (LimtCfgger)
        public void UpdateSwOptions(string[] options)
        {
            // Exact, case-sensitive match on the "CAL" element; any other option list leaves the
            // limits untouched.
            if (options != null && options.Contains("CAL"))
            {
                TransceiverSecureSettings trSecure = SecureSettings as TransceiverSecureSettings;
                lock (new object()) //Lot the changing for power calibated progress
                {
                    // The expression evaluates to true for either prior value, so this always sets
                    // OpenCapablityForCal to true.
                    trSecure.OpenCapablityForCal = !trSecure.OpenCapablityForCal || trSecure.OpenCapablityForCal; //to refresh MaxFreq BW
                    m_MaxBwReported = trSecure.MaxBwReported;
                    // The limits are reread after the capability change so MaxBW, MaxFreq, MinFreq
                    // and the ranges reflect it.
                    trSecure.MaxFreqeuncyRelative(ref m_MaxFreqReported, ref m_MinFreqReported, ref m_FrequencyRangesReported, ref m_FrequencyRangesEnforcedLimit);
                    //Create Modulation catalogs for specific SW options.
                    this.m_sourceModule.CreateModulationCatalog();
                }
            }
        }

        #endregion

        #region //ITransceiver Check the Trx Current settings of frequency and bandwidth against SdR/Limit and hardware option
        public bool CheckFrequency(double cf)
        {
            // Before Initialize, or with no ranges, every frequency is rejected.
            if (this.m_FrequencyRangesEnforcedLimit == null)
                return false;
            bool flag = false;
            foreach (Tuple<double, double> t in this.m_FrequencyRangesEnforcedLimit)
            {
                // Ranges must be sorted by ascending start: the search stops at the first range
                // starting above cf. With ranges (10e6,380e6) and (400e6,500e6), 390e6 returns
                // false and 450e6 returns true.
                if (cf < t.Item1)
                    break;
                // Both range ends are inclusive.
                flag = (cf <= t.Item2);
                if (flag)
                    break;
            }
            return flag;
        }

        public bool CheckBandwith(double bw)
        {
            // Inclusive limit; it is 10e6 until Initialize or UpdateSwOptions reads the licensed
            // value.
            return bw <= m_MaxBwReported;
        }

        public bool CheckFreqAndBandwith(double cf, double bw)
        {
            return CheckFrequency(cf) && CheckBandwith(bw);
        }

        public double MaxBW
        {
            get { return m_MaxBwReported; }
        }

        public double MaxFreq
        {
            get { return m_MaxFreqReported; }
        }

        public double MinFreq
        {
            get { return m_MinFreqReported; }
        }

        /// <summary>
        /// Max port power in 50 ohms dBm.  Return 0 if port hasn't enough power capability at all.  Return -1 if port doesn't exist
        /// </summary>
        public double MaxPortPower(Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio.RFIOPort port)
        {
            TransceiverSecureSettings trSecure = SecureSettings as TransceiverSecureSettings;
            return trSecure.MaxPortPower(port);
        }

        /// <summary>
        /// Returns the reported frequency ranges, or null if there are fewer ranges than requested.
        /// </summary>
        /// <returns></returns>
        public double[][] GetAllowedFreqRanges(bool onlyMutliRanges)
        {
            if (this.m_FrequencyRangesReported == null)
                return null;

            int rangeCnt = m_FrequencyRangesReported.Length;
            // Multi-range callers get null unless at least two ranges exist; otherwise one range
            // is enough.
            int nrs = onlyMutliRanges ? 2 : 1;
            if (rangeCnt < nrs)
                return null;

            double[][] frqRanges = new double[rangeCnt][];
            for (int cnt = 0; cnt < rangeCnt; cnt++)
            {
                frqRanges[cnt] = new double[] { m_FrequencyRangesReported[cnt].Item1, m_FrequencyRangesReported[cnt].Item2 };
            }
            return frqRanges;
        }
        #endregion

        #region //IInstrument License State
        public string HostId
        {
            get 
            {
                string result = string.Empty;
                if( this.m_receiverModule != null )
                {
                    result = this.m_receiverModule.HostId;
                }
                return result;
            }
        }

        public string CoreReplacementLicenses(string model)
        {
            string result = string.Empty;
            if (this.m_receiverModule != null)
            {
                result = this.m_receiverModule.CoreReplacementLicenses;
            }
            return result;
        }

        public string UpgradeLicenses(string model)
        {
            string result = string.Empty;
            if (this.m_receiverModule != null)
            {
                result = this.m_receiverModule.UpgradeLicenses;
            }
            return result;
        }

        public string ModuleAssignments(string model)
        {
            string result = string.Empty;
            if (this.m_receiverModule != null)
            {
                result = this.m_receiverModule.ModuleAssignments;
            }
            return result;
        }

        public void RestartLicensingService(string model)
        {
            m_receiverModule.RestartLicenseConnection();
            m_sourceModule.RestartLicenseConnection();
        }

        public string InstalledLicenses
        {
            get
            {
                string result = string.Empty;
                if (this.m_receiverModule != null)
                {
                    result = this.m_receiverModule.InstalledLicenses;
                }
                return result;
            }           
        }
        #endregion

        #region //IInstrument SecureWrite
        /// <summary>
        /// Sets the pending serial number; the licensing service handles writing it to flash.
        /// </summary>
        public void WriteSerialNumberToFlash(string model, string serialNumber)
        {
            this.SecureSettings.PendingSerialNumber = serialNumber;
        }

        /// <summary>
        /// Reads the serial number to the internal flash.
        /// </summary>
        public string ReadSerialNumberFromFlash(string model)
        {
            //Since the origin of transceiver's instrument serial number is the hardware 
            //it does not need to be read from flash since it is read from the flash when power is turned on.
            return this.SecureSettings.SerialNumber;
        }

        /// <summary>
        /// Validate a replacement license for a failed board.
        /// </summary>
        public bool ValidateCoreReplacementLicense(string feature, string serialNumber, string replacementId)
        {
            return this.m_receiverModule.ValidateCoreReplacementLicense(feature, serialNumber, replacementId);
        }

        /// <summary>
        /// Reads the manufacturing number from the secure settings.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string ReadManufacturingNumberFromFlash(string model)
        {
            return this.SecureSettings.ManufacturingNumber;
        }

        /// <summary>
        /// Removes replacement Core license
        /// </summary>
        public bool RemoveSerialNumberFromFlash(string model, string serialNumber, string oldSerialNumber)
        {
            return this.m_receiverModule.RemoveCoreReplacementLicense(null, serialNumber, oldSerialNumber);
        }


        #endregion

        #region //IInstrument SecureErase
        /// <summary>
        /// Adds an option to the internal storage of the instrument.
        /// </summary>
        public void AddOption(string model, string options)
        {
            this.SecureSettings.AddOption(options);
        }
        public string GetSeed(string model)
        {
            string result = string.Empty;
            if (this.m_receiverModule != null)
            {
                result = this.m_receiverModule.GetSeed(0);
            }
            return result;
        }

        /// <summary>
        /// Clears all flash options and serial numbers
        /// </summary>
        protected void ClearFlash(string model)
        {
            this.SecureSettings.Clear();
        }

        /// <summary>
        /// Writes the secure settings to permanent memory.
        /// </summary>
        protected void WriteFlash(string model, string authorization)
        {
            this.SecureSettings.Write(global::Agilent.ModularInstruments.SecureWriteType.FlashBackup, authorization); 
        }
        #endregion

        #region //IInstrument License and Option
        public string ReadOption(string model)
        {
            return this.SecureSettings.OptionSummary;
        }

        /// <summary>
        /// Removes a license from the instrument
        /// </summary>
        public bool RemoveOptionLicense(string moduleName, string feature, string serialNum)
        {
            return this.m_receiverModule.RemoveUpgradeLicense(feature, serialNum);
        }

        /// <summary>
        /// Verifies if a license is valid.
        /// </summary>
        public bool VerifyOptionLicense(string moduleName, string feature)
        {
            return this.SecureSettings.VerifyCapability(feature);
        }

        /// <summary>
        /// Removes capailities by resetting the secure settings.
        /// </summary>
        public bool OptionReset()
        {
            return this.m_receiverModule.OptionReset();
        }
        #endregion

        #region //Temperature

        /// <summary>
        /// These arrays are indexed by TemperaturePoint Source through WDIF_Feldspar (0..4);
        /// Monitor has no slot.
        /// </summary>
        private double[] mLastTemp = new double[5];
        private int[] mChangeRate = new int[5];
        private bool[] mIsStable = new bool[5];
        private const double FAST_MONITOR_PERIOD = 10;
        private const double SLOW_MONITOR_PERIOD = 60;
        private const int STABLE_RATE = 3;
        private const int UNSTABLE_RATE = 5;
        /// <summary>
        /// Equals the number of sensors that feed mStableTemps (Source, Receiver, RFIO), so
        /// "stable" means all three are stable at once.
        /// </summary>
        private const int STABLE_COUNT = 3;
        private TemperatureMonitor mTempMon;
        private TemperatureSubscription mSourceTempSub;
        private TemperatureSubscription mReceiverTempSub;
        private TemperatureSubscription mRfioTempSub;
        private TemperatureSubscription mLogTempSub;
        private enum TemperaturePoint
        {
            Source = 0,
            Receiver = 1,
            RFIO = 2,
            BBG_Feldspar = 3,
            WDIF_Feldspar = 4,
            Monitor = 5,
        }
        System.IO.TextWriter mLogTemp;
        int mSampleNumber;
        int mStableTemps=0;

        /// <summary>
        /// Called by the temperature monitor at the rate it is defined.
        /// when it detects the trigger condition (temperature is unstable based on STABLE_RATE and UNSTABLE_RATE constants)
        /// it will reset the queue and adjust the temperature if necessary.
        /// </summary>
        void TemperatureReport(TemperatureSubscription sub)
        {
            // The per-sensor subscriptions also call back here; only the Monitor subscription
            // drives the stability test and logging.
            if (sub.TempId != (int)TemperaturePoint.Monitor)
                return;

            // main sub ID must happen first, but the main monitor sub always sort itself above any of the
            // temperature sensor based subscriptions.

            // stability test...
            bool oldStableState = mStableTemps == STABLE_COUNT;
            // These fresh reads update mStableTemps, so the state captured just before them is
            // compared with the state after them.
            double source_temperature = TemperatureQuery((int)TemperaturePoint.Source, false);
            double receiver_temperature = TemperatureQuery((int)TemperaturePoint.Receiver, false);
            double rfio_temperature = TemperatureQuery((int)TemperaturePoint.RFIO, false);
            if (mTemperatureMonitorLog)
            {
                if (mLogTemp == null)
                {
                    string suffix = String.Format("_{0}_{1}", m_sourceModule.PxiSessionBAR0.SlotNumber, m_sourceModule.TransceiverModule.SerialNumber);
                    OpenTemperatureLog(suffix);
                }
                DateTime now = DateTime.Now;
                // Twelve fields in the same order as the header written by OpenTemperatureLog;
                // keep the two in step.
                mLogTemp.WriteLine(string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}",
                    ++mSampleNumber,
                    now.ToString("MM/dd/yyyy"), now.ToString("HH:mm:ss"),
                    source_temperature, mChangeRate[(int)TemperaturePoint.Source],
                    receiver_temperature, mChangeRate[(int)TemperaturePoint.Receiver],
                    rfio_temperature, mChangeRate[(int)TemperaturePoint.RFIO],
                    TemperatureQuery((int)TemperaturePoint.BBG_Feldspar, false),
                    TemperatureQuery((int)TemperaturePoint.WDIF_Feldspar, false),
                    mStableTemps));
                mLogTemp.Flush();
            }
            //Establish new Temperature cache time in the receiver module.

            bool isStable = (mStableTemps == STABLE_COUNT);
            // The receiver is told the combined stability on every Monitor report, not only when
            // it changes.
            m_receiverModule.TempStable = isStable;

            //If temperature stable state has changed, re-center the window
            //Stability test can be moved to the specific temperature sensor, but
            //a new state needs to be defined that is based on any of the primary sensors becoming unstable...
            if (oldStableState != isStable)
            {
                //STABLE POLL PERIOD 60 Sec.
                if (isStable)
                {
                    // On becoming stable, the log subscription slows to 60000 ms, and each sensor
                    // gets its own subscription with the poll array and that same period.
                    int stablePollPeriod = (int)(SLOW_MONITOR_PERIOD * 1000);
                    mLogTempSub.SamplePeriod = stablePollPeriod;
                    double[] poll = new double[] { UNSTABLE_RATE, FAST_MONITOR_PERIOD, 15, 0 };
                    mSourceTempSub = mTempMon.Subscribe((int)TemperaturePoint.Source, poll, stablePollPeriod, TemperatureReport, true);
                    mReceiverTempSub = mTempMon.Subscribe((int)TemperaturePoint.Receiver, poll, stablePollPeriod, TemperatureReport, true);
                    mRfioTempSub = mTempMon.Subscribe((int)TemperaturePoint.RFIO, poll, stablePollPeriod, TemperatureReport, true);
                    // Only the receiver subscription's window is recentred, on the temperature
                    // held by the receiver's RF response calibration.
                    mReceiverTempSub.RecenterWindow(m_receiverModule.ReceiverCalibrationModel.RfResponseDynamic.Temperature);
                }
                else
                {
                    //UNSTABLE POLL PERIOD 10 SEC
                    mTempMon.Unsubscribe(mSourceTempSub);
                    mTempMon.Unsubscribe(mReceiverTempSub);
                    mTempMon.Unsubscribe(mRfioTempSub);
                    // On becoming unstable, the per-sensor subscriptions are dropped and the log
                    // subscription returns to 10000 ms.
                    int unstablePollPeriod = (int)(FAST_MONITOR_PERIOD * 1000);
                    mLogTempSub.SamplePeriod = unstablePollPeriod;
                }

            }
        }

        /// <summary>
        /// Creates the log file for the temperature monitor. The file will be CSV and the name will be "TempLog" + suffix + timestamp + ".csv".
        /// The file will be stored in .\TestData.
        /// </summary>
        /// <param name="suffix">Suffix for temperature log file</param>
        void OpenTemperatureLog(string suffix)
        {
            if (!mTemperatureMonitorLog)  // master level enable
                return;

            // The file name carries the suffix and a month-day_hour-minute-second stamp, so each
            // open creates a new file, which StreamWriter overwrites if it already exists.
            string name = String.Format(@"TestData\TempLog{0}{1}.csv", suffix, DateTime.Now.ToString("_MMdd_HHmmss"));
            //log it in driver package folder
            if (Directory.Exists(InternalInstrumentDirectory + @"AlignDataStorage"))
            {
                // Preference order: AlignDataStorage under the instrument directory, then the
                // common application data folder, then c:\, each with a TestData subfolder.
                name = Path.Combine(InternalInstrumentDirectory + @"AlignDataStorage\", name);
            }
            else //PXI only machines don't have access to external disks, so you need to log it in nearby location.
            {
                string internalAppsLogDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"Keysight\X-Series Instrument\");

                if (!Directory.Exists(internalAppsLogDirectory))
                {
                    internalAppsLogDirectory = @"c:\" ;
                }
                name = Path.Combine(internalAppsLogDirectory, name);
            }

            // The TestData directory is created on demand; the file name itself never contains a
            // backslash.
            string dirPath = name.Substring(0, name.LastIndexOf("\\"));
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            mLogTemp = new StreamWriter(name);
            mLogTemp.WriteLine("Sample, Date, Time, Source, Source Stability, Receiver, Receiver Stability, RFIO, RFIO Stability, BBG Feldspar, WDIF Feldspar, Stable Count, ");
        }

        /// <summary>
        /// This function is called by the temperature monitor. This will convert the temperature query to the same system that cachedtemperature and teh sleep period are derived from.
        /// Also calculates the change rate at each call to be used to calculate the stability.
        /// </summary>
        /// <param name="tempId">Temperature ID of the temperature point</param>
        /// <param name="useTempCache">Flag on whether we use cache or not?</param>
        /// <returns>temperature data</returns>
        double TemperatureQuery(int tempId, bool useTempCache)
        {
            // Monitor is not a sensor and is index 5, one past the end of mLastTemp and
            // mChangeRate, so it must return before any array access.
            if (tempId == (int)TemperaturePoint.Monitor)
                return 0;

            RecordingStatus recordingState = RecordingStatus.Inactive;
            switch ((TemperaturePoint)tempId)
            {
                case TemperaturePoint.Source:
                    recordingState = m_sourceModule.RecordingControl.Status;
                    break;
                case TemperaturePoint.Receiver:
                    recordingState = m_receiverModule.RecordingControl.Status;
                    break;
                case TemperaturePoint.RFIO:
                    recordingState = m_receiverModule.RecordingControl.Status;
                    break;
            }
            bool isRecording = recordingState == RecordingStatus.Recording || recordingState == RecordingStatus.Paused;

            // A cached or recording read returns the last stored value without recomputing the
            // change rate, so stability only moves on fresh reads.
            bool useCachedTemp = useTempCache || isRecording;
            if (useCachedTemp)
                return mLastTemp[tempId];

            double currentNew = 0;
            bool normTemp = false;
            switch ((TemperaturePoint)tempId)
            {
                case TemperaturePoint.Source:
                    currentNew = m_sourceModule.TemperatureQ(10);
                    normTemp = true;
                    break;
                case TemperaturePoint.Receiver:
                    currentNew = m_receiverModule.TemperatureQ(10);
                    normTemp = true;
                    break;
                case TemperaturePoint.RFIO:
                    currentNew = m_receiverModule.RFIO.TemperatureQ(10);
                    normTemp = true;
                    break;
                case TemperaturePoint.BBG_Feldspar:
                    currentNew = m_sourceModule.BBG.Temperature;
                    break;
                case TemperaturePoint.WDIF_Feldspar:
                    currentNew = m_receiverModule.Digitizer.Temperature;
                    break;
                default:
                    return 0;
            }

            // The Feldspar temperatures are stored for caching but never feed the stability count.
            if (!normTemp)
            {
                mLastTemp[tempId] = currentNew;
                return currentNew;
            }
            // calc new "stability" factors
            double sampledt_sec = mLogTempSub.SamplePeriod / 1000.0;  // temp subscription period in sec

            // the effective rate in C sampled over FAST_MONITOR_PERIOD*SLOW_MONITOR_PERIOD seconds taken at sampledt_sec.
            int rate = (int)((Math.Round(Math.Abs(currentNew - mLastTemp[tempId]) * (FAST_MONITOR_PERIOD * SLOW_MONITOR_PERIOD)) / sampledt_sec));

            // only want accuracy in order to determine stable or unstable, reporting anything above UNSTABLE_RATE is not needed
            // and the max value is 10.
            mChangeRate[tempId] = Math.Min(rate, 10);

            // The rate above scales the absolute change since the last reading by
            // FAST_MONITOR_PERIOD*SLOW_MONITOR_PERIOD (600), rounds it, divides by the log
            // subscription period in seconds, truncates to int and caps it at 10. For example, a
            // 0.05 C change over a 20 s period gives round(30)/20 = 1.5, so 1, which counts as
            // stable. A 0.2 C change over 10 s gives 120/10 = 12, capped to 10, which counts as
            // unstable. A rate of exactly 4 lies between STABLE_RATE and UNSTABLE_RATE and leaves
            // the sensor's state as it was.
            if (mChangeRate[tempId] <= STABLE_RATE)  // C/min
            {
                // mStableTemps is changed only when a sensor's mIsStable flips, so it counts the
                // stable sensors among Source, Receiver and RFIO and stays within 0..3.
                if (!mIsStable[tempId])
                {
                    mIsStable[tempId] = true;
                    mStableTemps++;
                }
            }
            else if (mChangeRate[tempId] >= UNSTABLE_RATE) // C/min
            {
                // A sensor starts out not stable, so its first unstable reading does not decrement
                // the count. That first reading is compared against the initial 0 in mLastTemp.
                if (mIsStable[tempId])
                    mStableTemps--;
                mIsStable[tempId] = false;
            }

            mLastTemp[tempId] = currentNew;

            return currentNew;

        }

        #endregion

        #region RF Flatness Test
        private Object mLoggingFileLock = new Object();

        public bool RfFlatnessTest(
            double startFreq, double stopFreq, double freqStep,
            double startLevel, double stopLevel, double levelStep, double levelMargin, 
            bool holdRx, ref bool abortPending,
            out double[,] levels, out double[,] absErrors, out double[,] relErrors, 
            RfFlatSourceSetupDelegate setupSource, RfFlatGetMaxPowerDelegate getMaxPower,
            RfFlatProgressDelegate setProgress, object progressArg,
            RfFlatStatusDelegate setStatus, object statusArg)
        {
            // A zero step would make the point count divide by zero and the sweep never advance.
            if (freqStep == 0 || levelStep == 0)
            {
                throw new Exception("Frequency or level step cannot be zero");
            }
            else if ((startFreq <= stopFreq) == (freqStep < 0) || (startLevel <= stopLevel) == (levelStep < 0))
            {
                throw new Exception("Invalid frequency or level step");
            }

            if (setupSource == null)
            {
                setupSource = new RfFlatSourceSetupDelegate(m_sourceModule.TestSetupSource);
            }
            if (getMaxPower == null)
            {
                getMaxPower = new RfFlatGetMaxPowerDelegate(m_receiverModule.TestGetMaxPower);
            }

            int loopProgress    = 0;
            double loopLevel    = startLevel;
            

            // report initial progress
            if (setProgress != null)
            {
                setProgress(progressArg, loopProgress);
            }

            int arraylen_F = 0;
            int arraylen_P = 0;
            // Point count is the whole number of steps plus one. For example, 100 to 200 with step
            // 25 gives 5 points. With step 30 it gives (int)3.33 + 1 = 4 points ending at 190, so
            // stop is reached only when the span divides evenly by the step.
            arraylen_F = (int)((stopFreq - startFreq) / freqStep) + 1;
            arraylen_P = (int)((stopLevel - startLevel) / levelStep) + 1;
            // Frequencies are handled in MHz here and multiplied by 1e6 when passed to the
            // callbacks.
            double holdFreq = (startFreq + stopFreq) / 2;

            levels      = new double[arraylen_P, arraylen_F];
            absErrors   = new double[arraylen_P, arraylen_F];
            relErrors   = new double[arraylen_P, arraylen_F];

            // NaN marks "no usable previous level at this frequency", which makes the first
            // relative error at each frequency 0.
            double[] lastLevels = (new double[arraylen_F]).Select(p => double.NaN).ToArray();

            // sweep the power level
            for (int powerCnt = 0; powerCnt < arraylen_P; powerCnt++)
            {
                // The source power is set once per level, and only the frequency changes in the
                // inner loop.
                if (setStatus != null) setStatus(statusArg, String.Format("Testing level={0}dBm", loopLevel));

                // set the source to initial power for this power level
                setupSource(false, 0, true, loopLevel);

                double loopFreq         = startFreq;
                // sweep the frequency for this power level
                for (int freqCnt = 0; freqCnt < arraylen_F; freqCnt++)
                {
                    // abortPending is passed by ref, so a change to the caller's variable is seen
                    // here. On abort the out arrays are returned partly filled and false is
                    // returned.
                    if (abortPending) 
                        return false;

                    // set the source frequency
                    setupSource(true, loopFreq * 1e6, false, 0);

                    // get the power
                    double level    = 0.0;
                    bool overload;
                    // With holdRx, the receiver stays at the midpoint of the sweep and uses a
                    // 200e6 sample rate. Otherwise it follows the source frequency at 10e6.
                    double meterFreq            = holdRx ? holdFreq : loopFreq;
                    double meterSampleRate      = holdRx ? 200e6 : 10e6;
                    // The expected power passed to the meter is the programmed level plus
                    // levelMargin.
                    level                       = getMaxPower(meterFreq * 1e6, loopLevel + levelMargin, meterSampleRate, out overload);
                    levels[powerCnt, freqCnt]   = level;

                    // calculate errors
                    if (overload)
                    {
                        // An overloaded point keeps absErrors and relErrors at 0 but still records
                        // the level. Clearing lastLevels makes the next level's relative error at
                        // this frequency 0.
                        lastLevels[freqCnt] = Double.NaN;
                    }
                    else
                    {
                        absErrors[powerCnt, freqCnt]    = level - loopLevel;
                        if (!Double.IsNaN(lastLevels[freqCnt]))
                        {
                            // Relative error is the measured step minus the programmed step. For
                            // example, going from -10.2 to -5.1 dBm with levelStep 5 gives 0.1.
                            relErrors[powerCnt, freqCnt] = level - lastLevels[freqCnt] - levelStep;
                        } else {
                            relErrors[powerCnt, freqCnt] = 0;
                        }
                        lastLevels[freqCnt] = level;
                    }

                    // increment to the next frequency/level combination
                    loopProgress+= 1;

                    // report progress
                    if (setProgress != null) setProgress(progressArg, loopProgress);

                    // update loop variables for next iteration
                    loopFreq    = loopFreq + freqStep;
                }
                // Progress goes from 0 up to arraylen_P*arraylen_F after the last point.
                loopLevel  = loopLevel + levelStep;
            }

            // success
            return true;
        }
        #endregion

        #region Special APIs only for GPS-A

        /// <summary>
        /// GPS-A special modeling ... New HW with New LO and New IF.   
        /// </summary>
        public bool IsGPSASupport
        {
            get { return m_receiverModule.DownConverter.HWDownConverter.IsGPSASurpported; }
        }
        #endregion

        #region Logging & Benchtop Methods

        /// <summary>
        /// Writes a message into the logging file in the TestData folder.
        /// </summary>
        /// <param name="message"></param>
        public void AddLogIntoFile(string message)
        {
            // The lock serialises appends from this instance only.
            lock (mLoggingFileLock)
            {
                try
                {
                    // The path is relative to the executing assembly's folder, for example
                    // "TestData\US00000000_Slot5_LogInfo.txt" with the default serial and slot 5.
                    string logPath = String.Format(@"TestData\{0}_Slot{1}_LogInfo.txt",
                    SerialNumber, m_sourceModule.Slot);

                    string executingPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                    logPath = Path.Combine(executingPath, logPath);
                    string dirPath = logPath.Substring(0, logPath.LastIndexOf("\\"));
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    // The file is opened in append mode and closed after each message; any I/O
                    // failure is ignored.
                    using (TextWriter tw = new StreamWriter(logPath, true))
                    {
                        tw.WriteLine(string.Format("{0} : {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), message));
                    }
                }
                catch { }
            }
        }

        #endregion


    }
}
