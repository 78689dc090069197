// Stand-in for the CalTest test executive: Agilent.CalTest.* (module, services, status) and CalTestModuleWrapper.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Agilent.CalTest.ModuleCommon;
using CalTestModuleWrapper.Services;

namespace Agilent.CalTest.ModuleCommon
{
    /// <summary>Outcome of a test operation.</summary>
    public enum CalTestStatusEnum { Pass = 0, Error }

    /// <summary>Named flags of a test module's configuration.</summary>
    public interface IConfigurationService
    {
        /// <summary>Sets a flag.</summary>
        void SetFlag(string name, string value);
    }

    /// <summary>The service that tells a test module about the device under test.</summary>
    public interface IDUTInfoService
    {
        /// <summary>The DUT's serial number.</summary>
        string SerialNumber { get; }
        /// <summary>The DUT's model number.</summary>
        string ModelNumber { get; }
        /// <summary>The DUT's firmware revision.</summary>
        string FWRevision { get; }
    }

    /// <summary>
    /// A test module: holds the services added to it (plus its own configuration) and performs numbered operations.
    /// This base holds no tests, so every operation ends in Error.
    /// </summary>
    public class CalTestModule : IServiceProvider
    {
        #region Fields
        readonly List<object> mServices = new List<object>();
        readonly Configuration mConfiguration = new Configuration();
        #endregion

        /// <summary>Adds a service for the module's tests to use.</summary>
        public void Add(object service) { mServices.Add(service); }

        /// <summary>The most recently added service of the given type, the module's configuration, or null.</summary>
        public object GetService(Type serviceType)
        {
            for (int i = mServices.Count - 1; i >= 0; i--)
                if (serviceType.IsInstanceOfType(mServices[i])) return mServices[i];
            return serviceType.IsInstanceOfType(mConfiguration) ? mConfiguration : null;
        }

        /// <summary>Performs an operation; this base has none and logs that.</summary>
        public virtual CalTestStatusEnum PerformOperation(int operationNumber, object args)
        {
            (GetService(typeof(LoggingService)) as LoggingService)?.WriteLog(
                string.Format("Operation {0} is not available in {1}\n", operationNumber, GetType().FullName));
            return CalTestStatusEnum.Error;
        }

        sealed class Configuration : IConfigurationService
        {
            readonly Dictionary<string, string> mFlags = new Dictionary<string, string>();
            public void SetFlag(string name, string value) { mFlags[name] = value; }
        }
    }
}

namespace Agilent.CalTest.Common.BaseTypes
{
    /// <summary>The base of the TMR test modules that are loaded by name.</summary>
    public class TmrCalTestModule : CalTestModule { }
}

namespace Agilent.CalTest.Common.Services
{
    /// <summary>The instrument service of the test executive.</summary>
    public interface IInstrumentService { }

    /// <summary>Sends trace output to a logging service.</summary>
    public class LoggerTraceListener : TraceListener
    {
        readonly LoggingService mLog;

        /// <summary>A listener writing to log; config is the module's configuration.</summary>
        public LoggerTraceListener(LoggingService log, IConfigurationService config) { mLog = log; }

        /// <inheritdoc/>
        public override void Write(string message) { mLog.WriteLog(message); }

        /// <inheritdoc/>
        public override void WriteLine(string message) { mLog.WriteLog(message + "\n"); }
    }
}

namespace CalTestModuleWrapper
{
    /// <summary>Runs the operations of a test module, framed by its logging service.</summary>
    public class Wrapper
    {
        /// <summary>A wrapper around module.</summary>
        public Wrapper(CalTestModule module) { Module = module; }

        /// <summary>The wrapped module.</summary>
        public CalTestModule Module { get; private set; }

        /// <summary>Performs an operation of the module, logging "Performing Operation N" first.</summary>
        public CalTestStatusEnum PerformOperation(int operationNumber, object args)
        {
            var log = Module.GetService(typeof(LoggingService)) as LoggingService;
            log?.OpenLog();
            log?.WriteLog("Performing Operation " + operationNumber);
            try { return Module.PerformOperation(operationNumber, args); }
            finally { log?.CloseLog(); }
        }
    }
}

namespace CalTestModuleWrapper.Services
{
    /// <summary>The log sink of a test module; this base discards the text, derived services keep it.</summary>
    [DesignerCategory("Code")]
    public class LoggingService : Component
    {
        /// <summary>Starts a log.</summary>
        public virtual void OpenLog() { }
        /// <summary>Ends the log.</summary>
        public virtual void CloseLog() { }
        /// <summary>Writes log text.</summary>
        public virtual void WriteLog(string text) { }
        /// <summary>Starts a record.</summary>
        public virtual void OpenRecord() { }
        /// <summary>Ends the record.</summary>
        public virtual void CloseRecord() { }
        /// <summary>Writes record text.</summary>
        public virtual void WriteRecord(string text) { }
    }

    /// <summary>The sequencing service of a test module.</summary>
    public class SequenceService { }

    /// <summary>The test-equipment service of a test module.</summary>
    public class EquipmentService { }
}

