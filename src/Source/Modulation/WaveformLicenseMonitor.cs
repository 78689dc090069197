/*
 * Runs a background thread, started when the monitor is constructed, that watches for expired
 * waveform licenses on the given source module. Each pass refreshes all trial times in the license
 * catalog and reads the modulation catalog's earliest expiration date. If that date is already
 * past, the source is reset and an error is logged. The loop ends when the thread wrapper reports
 * exit, when either catalog is null, or when any exception escapes. Dispose asks the wrapper to
 * exit.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    using System;
    using Agilent.ModularInstruments.Core.Settings;
    using Agilent.ModularInstruments.Core.Utility;
    using Agilent.MimeVia.ModuleDriver.TRxModule;
    using System.Threading;

    public class WaveformLicenseMonitor : IDisposable
    {
        #region Fields

        readonly ThreadWrapper mMonitorThread;
        readonly SourceModule mSource;

        #endregion // Fields

        #region Constructors

        public WaveformLicenseMonitor(SourceModule source)
        {
            this.mSource = source;

            this.mMonitorThread = new ThreadWrapper(new ParameterizedThreadStart(this.LicenseMonitor));
            this.mMonitorThread.Start(this);
        }

        #endregion // Constructors

        #region Methods

        void LicenseMonitor(object args)
        {
            try
            {
                this.mSource.ErrorLog.AddInformation("Start LicenseMonitor()");
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                // The checks run each time IsExiting, given one hour in milliseconds, returns
                // false.
                while (!this.mMonitorThread.IsExiting(1000 * 60 * 60 /* One hour = 1000ms * 60s * 60m*/))
                {
                    if (this.mSource.ModulationCatalog == null
                        || this.mSource.WaveformLicenseCatalog == null)
                    {
                        this.mSource.ErrorLog.AddInformation("Session or ModulationCatalog is null!  Exiting thread.");
                        break;
                    }

                    this.mSource.WaveformLicenseCatalog.UpdateAllTrialTimes();

                    DateTime? earliestExpiration = this.mSource.ModulationCatalog.GetEarliestExpirationDate();

                    // A null date means nothing can expire, so no reset happens.
                    if (earliestExpiration != null && earliestExpiration < DateTime.Now)
                    {
                        try
                        {
                            // A failing Reset is only logged as information, and the expiration
                            // error below is still recorded.
                            this.mSource.Reset();
                        }
                        catch (Exception resetEx)
                        {
                            this.mSource.ErrorLog.AddInformation(resetEx.Message);
                        }
                        
                        this.mSource.ErrorLog.AddError("Licensing system detected expiration of a required license on the Host controller. The VSG has been Reset.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception ends the thread after its message is logged. The finally
                // block records the exit on every path.
                this.mSource.ErrorLog.AddInformation(ex.Message);
            }
            finally
            {
                this.mSource.ErrorLog.AddInformation("Exit LicenseMonitor()");
            }
        }

        #endregion // Methods

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                // Any exception from Exit is caught and discarded, so Dispose does not throw.
                this.mMonitorThread.Exit(1000);
            }
            catch
            {
            }
        }

        #endregion // IDisposable Members
    }
}
