/*
 * Builds transceiver objects and standalone receiver or source modules, probing hardware through
 * VISA or using mock sessions when simulated. CreateTransceiver first parses the options into a
 * case-insensitive map and sets the static generic names on Transceiver. It then creates the
 * Transceiver and routes both modules through the private CreateModule, which reads those static
 * names to classify the resource. The names must therefore be set before CreateReceiver and
 * CreateSource run. CreateModule chooses between a real and a simulated session, validates the
 * model code against Transceiver.SupportedTRxModule, and constructs either a ReceiverModule or a
 * SourceModule.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.Module;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Utility.Log;
using Agilent.ModularInstruments.Common.IO;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments;
using System.Diagnostics;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.Linq;

namespace Agilent.MimeVia.ModuleDriver.TRxModule
{
    /// <summary>
    /// Exposed to COM, so CreateModule converts every failure into a COMException before it crosses
    /// that boundary.
    /// </summary>
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TRxModuleFactory : ITRxModuleFactory
    {
        /// <summary>
        /// Create TRxModule object
        /// </summary>
        /// <param name="receiverVisa">Receiver VISA name</param>
        /// <param name="sourceVisa">Source VISA name</param>
        /// <param name="options">options</param>
        /// <param name="simulated">true for simulated</param>
        /// <returns>TRxModule object</returns>
        public ITRxModule CreateTransceiver(
            String receiverVisa,
            String sourceVisa,
            String options,
            Boolean simulated)
        {
            // Prepare options
            var optionsMap =
                new System.Collections.Generic.Dictionary<String, String>(StringComparer.CurrentCultureIgnoreCase);
            // Options are split on commas, semicolons and spaces, then each entry on '='. For
            // example, "Initialize=false;Timeout=2000" yields two keys. An entry without '=' is
            // dropped, "a=b=c" stores "b", and a repeated key keeps its last value.
            char[] listDelims = { ',', ';', ' ' };
            char[] pairDelims = { '=' };
            // A null options string makes Split throw, which is caught here and leaves the map
            // empty.
            try
            {
                foreach (var pair in options.Split(listDelims, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    var p = pair.Split(pairDelims);
                    if (p.Length > 1)
                    {
                        optionsMap[p[0]] = p[1];
                    }
                }
            }
            catch (Exception)
            {
                // no options string provided
            }

            // if simulated test parameters are filled with first module of SupportedTRxModule
            if (simulated)
            {
                // Simulation takes its names from the first supported entry, so SupportedTRxModule
                // must be non-empty.
                Transceiver.TrxGenericName = Transceiver.SupportedTRxModule[0].TrxGenericName;
                Transceiver.ReceiverGenericName = Transceiver.SupportedTRxModule[0].ReceiverGenericName;
                Transceiver.SourceGenericName = Transceiver.SupportedTRxModule[0].SourceGenericName;
                Transceiver.CanUseBackplaneReference = Transceiver.SupportedTRxModule[0].CanUseBackplaneReference;
            }
            else
            {
                // The source address takes precedence over the receiver address, and only one of
                // them is probed to pick the module family.
                var sessionTest = new VisaSession();
                int modelCode = 0;
                ModuleType module;
                if (sourceVisa != null && sourceVisa != String.Empty)
                {
                    // The session is opened only to read the model code and is closed right away.
                    sessionTest.Open(sourceVisa, 5000, false);
                    modelCode = sessionTest.ModelCode;
                    sessionTest.Close();
                    // Find returns null when no entry has this device ID, which the check below
                    // turns into an exception.
                    module = Transceiver.SupportedTRxModule.Find(t => modelCode == (int)t.SourceDeviceID);
                }
                else if (receiverVisa != null && receiverVisa != String.Empty)
                {
                    sessionTest.Open(receiverVisa, 5000, false);
                    modelCode = sessionTest.ModelCode;
                    sessionTest.Close();
                    module = Transceiver.SupportedTRxModule.Find(t => modelCode == (int)t.ReceiverDeviceID);
                }
                else
                {
                    // Reached when both addresses are null or empty in non-simulated mode.
                    throw new Exception(string.Format("Null resource address"));
                }
                if (module != null)
                {
                    Transceiver.TrxGenericName = module.TrxGenericName;
                    Transceiver.ReceiverGenericName = module.ReceiverGenericName;
                    Transceiver.SourceGenericName = module.SourceGenericName;
                    Transceiver.CanUseBackplaneReference = module.CanUseBackplaneReference;
                }
                else
                {
                    // The message carries the model code read from hardware, so an unlisted device
                    // reports its actual code.
                    throw new Exception(string.Format("Invalid configuration (unrecognized PID {0})", modelCode));
                }
            }
            // Create Transceiver instance
            var transceiverObject = new Transceiver(simulated, optionsMap);

            // Create Front-end module
            var receiverObject = CreateReceiver(transceiverObject, receiverVisa, options, simulated);

            // Create Source module
            CreateSource(transceiverObject, sourceVisa, options, simulated);


            // Arbitrary functions call
            var initialize = true;
            // Initialization defaults to true. bool.TryParse sets the value to false on text it
            // cannot parse, so "Initialize=yes" skips initialization.
            if (optionsMap.ContainsKey("Initialize"))
                bool.TryParse(optionsMap["Initialize"], out initialize);
            // CreateModule does not initialize modules when it is given a transceiver, so this
            // call is the only initialization on the transceiver path.
            if (initialize)
                transceiverObject.Initialize();

            // Fill Hardware ID
            Transceiver.HardwareIDForRFIO = ((ReceiverModule)receiverObject).RFIO.HardwareID;
            // verify instrument
            int selftestcode = 0;
            string selftestmessage = "";
            // The self test runs after initialization, so it sees the configured hardware when
            // Initialize is true.
            transceiverObject.SelfTest(out selftestcode, out selftestmessage);
            // A nonzero self-test code is only logged as a warning on the receiver; the
            // transceiver is still returned.
            if (selftestcode != 0) (receiverObject as AbstractCoreModule).ErrorLog.AddWarning(selftestmessage);
            return transceiverObject;
        }

        /// <summary>
        /// provide self test of the module
        /// </summary>
        /// <param name="module">module under test</param>
        /// <param name="selfTestCode"> self test code to be returned</param>
        /// <param name="selfTestMessage"> self test message to be returned</param>
        public void RunSelfTest(IModule module, out Int32 selfTestCode, out string selfTestMessage)
        {
            selfTestCode = 0;
            selfTestMessage = "";
            module.SelfTest(out selfTestCode, out selfTestMessage);
            // Failures are only written to the trace output; nothing is thrown, and the caller
            // must check selfTestCode.
            if (selfTestCode != 0)
            {
                Trace.WriteLine(string.Format("Error during Self test of the module. Transceiver Module test issues : {0}", selfTestMessage));
            }
        }

        /// <summary>
        /// Get model name to display to user
        /// </summary>
        /// <param name="pid">unique adapter identifier</param>
        /// <param name="name">model name</param>
        private static String GetModelName(int pid, String name)
        {
            // A known code is shown by its enum name with underscores replaced by spaces. For
            // example, TRX10_TD10_GENERIC_RECEIVER becomes "TRX10 TD10 GENERIC RECEIVER". Any
            // other code keeps the name the device reported.
            if (Enum.IsDefined(typeof(ModuleNameDeviceID), pid))
                return Enum.ToObject(typeof(ModuleNameDeviceID), pid).ToString().Replace('_', ' ');
            return name;
        }

        private IModule CreateSource(Transceiver transceiverObject, String visa, String options, Boolean simulated)
        {
            // The generic name is passed as the resource, and CreateModule uses it only for
            // classification in simulation.
            return CreateModule(transceiverObject, visa, Transceiver.SourceGenericName, options, simulated);
        }

        private IModule CreateReceiver(Transceiver transceiverObject, String visa, String options, Boolean simulated)
        {
            return CreateModule(transceiverObject, visa, Transceiver.ReceiverGenericName, options, simulated);
        }

        /// <summary>
        /// Create Module.
        /// </summary>
        /// <param name="visa">The visa string.</param>
        /// <param name="resource">resource name</param>
        /// <param name="options">The options string.</param>
        /// <param name="simulated">if set to <c>true</c> if simulated.</param>
        /// <returns>module interface object</returns>
        public IModule CreateModule(String visa, String resource, String options, Boolean simulated)
        {
            // Passing a null transceiver makes this a standalone module: CreateModule initializes
            // it itself and, when simulated, resets the static generic names.
            return CreateModule(null, visa, resource, options, simulated);
        }

        /// <summary>
        /// The order is: decide on simulation, parse options, set the logging level, identify the
        /// model, apply ForceModel, validate, open the session, then construct the module.
        /// </summary>
        private IModule CreateModule(Transceiver transceiverObject, String visa, String resource, String options, Boolean simulated)
        {
            // A null or empty address forces simulation even when the caller asked for hardware.
            if (visa == null || visa == String.Empty)
            {
                // Simulation mode is on by default
                simulated = true;
            }

            // Any exception below, including a validation failure or a slot parse failure, is
            // rethrown as a COMException that carries only the message.
            try
            {
                // Prepare options
                var optionsMap = new System.Collections.Generic.Dictionary<String, String>(StringComparer.CurrentCultureIgnoreCase);
                char[] listDelims = { ',', ';', ' ' };
                char[] pairDelims = { '=' };
                try
                {
                    foreach (var pair in options.Split(listDelims, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        var p = pair.Split(pairDelims);
                        if (p.Length > 1)
                        {
                            optionsMap[p[0]] = p[1];
                        }
                    }
                }
                catch (Exception)
                {
                    // no options string provided
                }

                var logRoot = LogManager.RootLogger;
                // History takes precedence over LogEnabled; when neither is given, informational
                // logging is enabled.
                if (optionsMap.ContainsKey("History"))
                {
                    logRoot.LoggingLevel = Support.ParseBoolean(optionsMap["History"]) ? LogLevel.INFORMATIONAL_MESSAGE : LogLevel.MINIMUM_LOG_LEVEL;
                }
                else if (optionsMap.ContainsKey("LogEnabled"))
                {
                    logRoot.LoggingLevel = Support.ParseBoolean(optionsMap["LogEnabled"]) ? LogLevel.INFORMATIONAL_MESSAGE : LogLevel.MINIMUM_LOG_LEVEL;
                }
                else
                {
                    logRoot.LoggingLevel = LogLevel.INFORMATIONAL_MESSAGE;
                }

                // This default also applies to the hardware probe below, because the Timeout
                // option is parsed only afterwards and affects only the final session.
                int timeout = 10000;

                string itemName;
                short slotnumber;
                short modelCode;
                // Determine module type
                if (simulated)
                {
                    // A standalone simulated module starts from the first supported entry. With a
                    // transceiver, the names set by CreateTransceiver are kept.
                    if (transceiverObject == null)
                    {
                        Transceiver.TrxGenericName = Transceiver.SupportedTRxModule[0].TrxGenericName;
                        Transceiver.ReceiverGenericName = Transceiver.SupportedTRxModule[0].ReceiverGenericName;
                        Transceiver.SourceGenericName = Transceiver.SupportedTRxModule[0].SourceGenericName;
                        Transceiver.CanUseBackplaneReference = Transceiver.SupportedTRxModule[0].CanUseBackplaneReference;
                    }
                    // The receiver name is tested first, so a resource containing both names, or
                    // neither, is treated as a receiver. The slot numbers are fixed values handed
                    // to MockSession.
                    if (resource.Contains(Transceiver.ReceiverGenericName))
                    {
                        itemName = Transceiver.ReceiverGenericName;
                        slotnumber = 2;
                        modelCode = (short)ModuleNameDeviceID.TRX10_TD10_GENERIC_RECEIVER;
                    }
                    else if (resource.Contains(Transceiver.SourceGenericName))
                    {
                        itemName = Transceiver.SourceGenericName;
                        slotnumber = 4;
                        modelCode = (short)ModuleNameDeviceID.TRX10_TD10_GENERIC_SOURCE;
                    }
                    else //Default:Receiver
                    {
                        itemName = Transceiver.ReceiverGenericName;
                        slotnumber = 2;
                        modelCode = (short)ModuleNameDeviceID.TRX10_TD10_GENERIC_RECEIVER;
                    }
                }
                else
                {
                    // find out what kind of module we are dealing with...
                    var sessionTest = new VisaSession();
                    sessionTest.Open(visa, timeout, false);
                    modelCode = sessionTest.ModelCode;
                    itemName = GetModelName(modelCode, sessionTest.ModelName);
                    // A reported slot of 0 or 0xFF is replaced by the digits after "PXI" in the
                    // address, for example "PXI12::..." gives 12. An address without that pattern
                    // leaves the string unchanged, and Int16.Parse then throws.
                    slotnumber = sessionTest.SlotNumber;
                    sessionTest.Dispose();

                    // Slot number from VISA string if not return by the IVI driver
                    if (slotnumber == 0 || slotnumber == 0xFF)
                    {
                        // Extract slot number from VISA address
                        slotnumber = Int16.Parse(Regex.Replace(visa, @"PXI(\d+)::.*", "$1"));
                    }
                }

                // ForceModel overrides both the probed and the simulated identity. Across entries
                // the last match wins, and within one entry a receiver match replaces a source
                // match.
                if (optionsMap.ContainsKey("ForceModel"))
                {
                    itemName = optionsMap["ForceModel"];
                    modelCode = 0;

                    foreach (var item in Transceiver.SupportedTRxModule)
                    {
                        if (itemName == item.SourceGenericName)
                        {
                            modelCode = (short)item.SourceDeviceID;
                        }
                        if (itemName == item.ReceiverGenericName)
                        {
                            modelCode = (short)item.ReceiverDeviceID;
                        }
                    }

                    // A forced name that matches no generic name leaves the code at zero and is
                    // rejected here.
                    if (modelCode == 0)
                    {
                        throw new Exception(string.Format("Invalid configuration (unrecognized model {0})", itemName));
                    }
                }

                // This check guarantees that the selection loop below finds a match, so the module
                // is not null afterwards.
                if (Transceiver.SupportedTRxModule.Find(trx => modelCode == (int)trx.SourceDeviceID || modelCode == (int)trx.ReceiverDeviceID) == null)
                {
                    throw new Exception(string.Format("Invalid configuration (unrecognized PID {0})", modelCode));
                }

                // Check option specified session timeout
                if (optionsMap.ContainsKey("Timeout"))
                {
                    // An unparsable Timeout value is ignored and 10000 is kept.
                    try
                    {
                        timeout = Int32.Parse(optionsMap["Timeout"]);
                    }
                    catch { }
                }

                // The mock session receives the model code, a "Mock-" prefixed name and the slot,
                // so simulated modules report the identity chosen above.
                ISession session = (!simulated) ?
                    (ISession)new VisaSession() :
                    (ISession)new MockSession(modelCode, string.Format("Mock-{0}", itemName), slotnumber);

                // Open IO session and share with module
                session.Open(visa, timeout, simulated);

                IModule module = null;
                foreach (var item in Transceiver.SupportedTRxModule)
                {
                    // The first entry with a matching ID decides, and within that entry the
                    // receiver ID is checked before the source ID.
                    if (modelCode == (int)item.ReceiverDeviceID)
                    {
                        module = new ReceiverModule(transceiverObject, itemName, modelCode, session, null, optionsMap);
                        break;
                    }
                    if (modelCode == (int)item.SourceDeviceID)
                    {
                        module = new SourceModule(transceiverObject, itemName, modelCode, session, null, optionsMap);
                        break;
                    }
                }

                ////Check initialize option and initialize module
                var bInitialize = true;
                if (optionsMap.ContainsKey("Initialize"))
                    bool.TryParse(optionsMap["Initialize"], out bInitialize);

                // Modules created for a transceiver are left uninitialized here, because
                // CreateTransceiver initializes through the transceiver.
                if (bInitialize && transceiverObject == null)
                    module.Initialize();

                return module;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
    }
}
