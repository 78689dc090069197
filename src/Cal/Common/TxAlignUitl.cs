/*
 * Prepares a source module to play a waveform for transmit alignment. The alignBw overload first
 * band-limits the waveform for the chosen alignment bandwidth and returns the waveform actually
 * loaded. Loading scales the samples to 32-bit integer I/Q pairs and stores them in one block-RAM
 * segment played by a single sequence. It then routes the Arb to the DAC, sets trigger 3 as an
 * edge output and sets the sample rate. It cycles IQ modulation, writes the route fields, and
 * restarts the baseband generator before the final modulator register write.
 */
using System;
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.ModularInstruments.Core.Settings;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.ModularInstruments.M9214.MoonstoneAPI;
using Agilent.ModularInstruments.Core.DspLib;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public class TxAlignUitl
    {
        #region Static Method
        public static Complex[] GetEffectiveArb(Complex[] x, _AlignBW alignBw)
        {
            // The dictionary value becomes the effective bandwidth. If it is 2E8 or more,
            // GetEffectiveArb returns an unfiltered copy.
            double mERframebw = HardwareConstants.AlignBWDictionary[alignBw];
            double driverBw = 0;
            // driverBw doubles with each doubling of the alignment bandwidth. Any value not listed
            // gets 1.
            switch (alignBw)
            {
                case _AlignBW._12p5MHz:
                    driverBw = 0.0625;
                    break;
                case _AlignBW._25MHz:
                    driverBw = 0.125;
                    break;
                case _AlignBW._50MHz:
                    driverBw = 0.25;
                    break;
                case _AlignBW._100MHz:
                    driverBw = 0.5;
                    break;
                default:
                    driverBw = 1;
                    break;
            }
            // The target window uses power 10, with latency and alpha left at their defaults.
            return ChirpUtil.GetEffectiveArb(x, mERframebw, driverBw, 10);
        }
        public static Complex[] SetupForChirpMeas(
            SourceModule source,
            double arbLevel,
            bool pxa,
            double sampleRate,
            _AlignBW alignBw,
            Complex[] x)
        {
            Complex[] x3 = GetEffectiveArb(x, alignBw);
            SetupForChirpMeas(source, arbLevel, pxa, sampleRate, x3);
            return x3;
        }
        public static void SetupForChirpMeas(SourceModule source,
            double arbLevel,
            bool pxa,
            double SampleRate,
            Complex[] x)
        {
            var bbg = source.BBG;

            var mod = source.Modulator;

            //Setup Sequencing & Memory, and Digitial IF output
            var mArb = bbg.Channels[0].Arb;
            // Both lists are cleared so that only the segment and sequence added below remain.
            mArb.BlockRamSegmentList.Clear();
            mArb.SequenceList.Clear();

            // Full scale is 2^31 times arbLevel; an arbLevel of 1 or more is held to 2^31 - 1 to
            // stay within int. Example: arbLevel 0.5 maps a real part of 1 to 1073741824.
            double arbMaxOutput = (arbLevel < 1.0) ? arbLevel * Math.Pow(2, 31) : Math.Pow(2, 31) - 1;

            // 把数据分成复部和实部
            int iqLength = x.Length;
            int[] mem = new int[iqLength * 2];
            for (uint i = 0; i < iqLength; ++i)
            {
                mem[2 * (int)i] = (int)Math.Round(arbMaxOutput * x[(int)i].re);
                mem[2 * (int)i + 1] = (int)Math.Round(arbMaxOutput * x[(int)i].im);
            }

            // The segment length counts I/Q samples, not ints.
            var bram0Seg = new MemorySegment((uint)iqLength, ArbDataFormat.IQ64Bit, true);
            mArb.BlockRamSegmentList.Add(bram0Seg);
            mArb.SetMemory(bram0Seg, 0, new ArraySegment<int>(mem));

            var bram0Files = new FieldList();
            bram0Files.Add(new Field(false, ArbDataFormat.IQ64Bit, ArbDataSource.BlockRam, (uint)iqLength, 1, 0, bram0Seg));
            // A single field inside a single sequence plays the whole segment.
            mArb.SequenceList.Add(new Sequence(bram0Files, 0, 0, 1));

            //set Digital Output(For transmission fine alignment)
            bbg.Channels[0].Input = BBG_SubModule.Inputs.Arb;
            bbg.Channels[0].Output = BBG_SubModule.Outputs.Dac;

            //Setup triggers
            var trigger = source.Triggers[3];
            trigger.OutputPortSource = Agilent.ModularInstruments.Trigger.TriggerSource.ok_sw;
            trigger.Direction = Agilent.ModularInstruments.Trigger.TriggerDirection.Output;
            trigger.Mode = Agilent.ModularInstruments.Trigger.TriggerMode.Edge;
            trigger.Duration = 1e-6;
            trigger.Enabled = true;
            trigger.Apply();
            //Setup Arb
            bbg.Reg.Event.Write(~0);
            bbg.Reg.Event.Read();
            bbg.Channels[0].SampleRate = SampleRate;

            // IQ modulation is switched off and then on before Apply.
            source.IQModulationOn = false;
            source.IQModulationOn = true;
            source.Apply();
            //Configure the route
            bbg.RegFeldspar.ModeA.Field(ModeBF.ScaleMode).Value = 0;
            bbg.RegFeldspar.ModeA.Field(ModeBF.Mult2Select).Value = 2;
            bbg.RegFeldspar.ModeA.Field(ModeBF.Mult1Select).Write(1);
            bbg.Reg.Event.Read();
            bbg.Reg.Event.Write(~0);
            bbg.Reg.Event.Read();
            // The generator is stopped and restarted, then given 25 ms before the modulator's
            // RfEvent register is written.
            bbg.Stop();
            bbg.Start();
            System.Threading.Thread.Sleep(25);
            mod.Reg.RfEvent.Write(~0);
        }
        #endregion
    }
}
