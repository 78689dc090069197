/*
 * Writes a small binary IQ file by hand, opens it with BinaryIQReader in the
 * interleaved-double-plus-markers format, and checks that the sample count, the interleaved I/Q
 * values, the markers and the end-of-data state come back as written. The temporary file is
 * deleted even when an assertion fails.
 */
using System;
using System.IO;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation;
using Agilent.ModularInstruments.Source;
using Xunit;

namespace TRxModule.Tests
{
    /// <summary>The binary IQ file reader.</summary>
    public class BinaryIQReaderTests
    {
        [Fact]
        public void BinaryIQReaderReadsBackBigEndianDoublesWithMarkers()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var w = new BinaryWriter(File.Create(path)))
                {
                    // Each sample record is 17 bytes: an 8-byte I, an 8-byte Q, then one marker
                    // byte. The two records make a 34-byte file.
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

        /// <summary>
        /// BitConverter yields bytes in the machine's order. Reversing them gives big-endian on a
        /// little-endian machine, which is the order this test writes.
        /// </summary>
        private static byte[] BigEndian(double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
