using System;
using System.Threading;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.Utility;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Device events reaching the driver, the analog bus conversion and the module self test.</summary>
    [Collection("transceiver")]
    public class EventsABusSelfTestTests
    {
        private readonly TransceiverFixture mFixture;

        public EventsABusSelfTestTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void SimulatedOverTemperatureAndAlarmReachTheSourceReportsUntilClose()
        {
            var transceiver = TransceiverFixture.Open("");
            var source = (SourceModule)transceiver.SourceModule;
            var simulation = (HardwareSimulation)((Agilent.ModularInstruments.Common.IO.MockSession)source.PxiSessions[0]).WriteNotify.Target;
            var overTemp = new ManualResetEventSlim();
            var alarm = new ManualResetEventSlim();
            var cleared = new ManualResetEventSlim();
            source.TemperatureOverDetectedReportHandler += (s, e) => overTemp.Set();
            source.TemperatureAlarmDetectedReportHandler += (s, e) => alarm.Set();
            source.TemperatureAlarmClearedReportHandler += (s, e) => cleared.Set();

            simulation.RaiseEvent((int)SourceEventBits.OverTemp);
            simulation.RaiseEvent((int)SourceEventBits.ALM0);
            Assert.True(overTemp.Wait(5000));
            Assert.True(alarm.Wait(5000));
            Assert.True(cleared.Wait(5000));

            transceiver.Close();
            overTemp.Reset();
            simulation.RaiseEvent((int)SourceEventBits.OverTemp);
            Assert.False(overTemp.Wait(300));
        }
    }
}
