using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Digitizer;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Bit fields of a board's register class land where the project's register tables put them.</summary>
    [Collection("transceiver")]
    public class RegisterTests
    {
        private readonly TransceiverFixture mFixture;

        public RegisterTests(TransceiverFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void DitherFieldsAreReadModifyWrittenAtTheTableAddress()
        {
            var dither = mFixture.Receiver.Digitizer.Reg.Dither;
            dither.Field(DitherBF.Rate).Write(0x1234);      // RegDef 65 at byte 524, rate in bits 0..15
            dither.Field(DitherBF.Enable).Write(1);         // bit 26
            int word = mFixture.ReceiverSession.Memory[524];
            Assert.Equal(0x1234, word & 0xFFFF);
            Assert.Equal(1, (word >> 26) & 1);
            dither.Field(DitherBF.Enable).Write(0);
            Assert.Equal(0x1234, mFixture.ReceiverSession.Memory[524]);
        }
    }
}
