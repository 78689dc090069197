using System;
using Agilent.MimeVia.ModuleDriver.TRxModule;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Opening the transceiver the way the host does, and what it reports about itself.</summary>
    [Collection("transceiver")]
    public class StartTests
    {
        private readonly TransceiverFixture mFixture;

        public StartTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void FactoryOpensTheSimulatedTransceiverWithBothModules()
        {
            Assert.True(mFixture.Transceiver.IsSimulated);
            Assert.NotNull(mFixture.Receiver);
            Assert.NotNull(mFixture.Source);
            Assert.Equal(mFixture.Transceiver.ReceiverModule, mFixture.Transceiver.GetModule(Transceiver.ReceiverGenericName));
        }

        [Fact]
        public void UnknownForceModelEndsInInvalidConfiguration()
        {
            var error = Assert.ThrowsAny<Exception>(() => new TRxModuleFactory().CreateModule(null, "M943xR", "ForceModel=M9999X", true));
            Assert.Contains("Invalid configuration", error.ToString());
        }
    }
}
