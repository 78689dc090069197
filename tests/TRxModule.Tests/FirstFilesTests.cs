using System;
using System.IO;
using Agilent.MimeVia.ModuleDriver.TRxModule.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.ModularInstruments.Core.License;
using Agilent.ModularInstruments.Source;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>Rules of the files that stand on their own: waveform licences, IQ files, fixture loss.</summary>
    public class FirstFilesTests
    {
        [Fact]
        public void WaveformLicenseRefusesALicensedWaveformWithoutLicence()
        {
            var license = new WaveformLicense(LicenseProxy.GetInstance(), "M9420A");
            Assert.False(license.EvaluateLicense("N7600B-9FP"));
            Assert.True(WaveformLicense.IsKnownOption("N7600B-9FP"));
        }

        [Fact]
        public void BinaryIQReaderReadsBackBigEndianDoublesWithMarkers()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var w = new BinaryWriter(File.Create(path)))
                {
                    foreach (var (i, q, m) in new[] { (0.5, -0.25, (byte)1), (1.0, 0.0, (byte)0) })
                    {
                        w.Write(BigEndian(i));
                        w.Write(BigEndian(q));
                        w.Write(m);
                    }
                }
                using (var reader = new BinaryIQReader(BinaryFileFormats.InterleavedDoublePlusMarkers, path))
                {
                    Assert.Equal(2u, reader.SamplesRemaining);
                    reader.ReadBlock(out double[] iq, out byte[] markers, out int read);
                    Assert.Equal(2, read);
                    Assert.Equal(new[] { 0.5, -0.25, 1.0, 0.0 }, iq);
                    Assert.Equal(new byte[] { 1, 0 }, markers);
                    Assert.True(reader.EndOfData);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FixtureLossInterpolatesBetweenPointsAndSumsEnabledTables()
        {
            var losses = new FixtureLossCollection { Enabled = true };
            losses.SetTable("cable", new[] { 1e9, 2e9 }, new[] { 1.0, 3.0 });
            losses.SetTable("pad", new[] { 1e9 }, new[] { 0.5 });
            Assert.True(losses.GetOffset(1.5e9, out double offset));
            Assert.Equal(2.5, offset, 9);
            losses.Disable("pad");
            losses.GetOffset(3e9, out offset);
            Assert.Equal(3.0, offset, 9);
        }

        private static byte[] BigEndian(double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
