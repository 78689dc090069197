// Stand-in for Agilent.BasebandStudio.AgtWfmPkgLib2 (the waveform-package library: waveform header and IQ file).
//
// Layout of its own (all integers little-endian unless said otherwise):
//   header bytes  : UTF-8 text, one "Name=Value" line per field (the fields of WaveformHeader); a .HEADER file holds
//                   exactly these bytes.
//   waveform file : the 8 ASCII bytes "WFMPKG2\n", an int32 header byte count, the header bytes, an int64 sample
//                   count N, N IQ samples of 4 bytes (I then Q, each a big-endian int16), then N marker bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Agilent.BasebandStudio.AgtWfmPkgLib2
{
    /// <summary>The header of a waveform: play-back settings and licensing.</summary>
    public class WaveformHeader
    {
        #region Fields
        /// <summary>Sample rate in Sa/s.</summary>
        public double Platform_SampleRate { get; set; }
        /// <summary>RMS level of the IQ data (full scale 1).</summary>
        public double Platform_RMS { get; set; }
        /// <summary>Run-time scaling in percent.</summary>
        public double Platform_RuntimeScaling { get; set; } = 100;
        /// <summary>Marker routed to the RF pulse (0: none, 1-4).</summary>
        public byte Platform_PulseRouting { get; set; }
        /// <summary>Marker routed to the ALC hold (0: none, 1-4).</summary>
        public byte Platform_AlcHoldRouting { get; set; }
        /// <summary>Marker polarity bits.</summary>
        public ushort Platform_MarkerPolarity { get; set; }
        /// <summary>Licence option the waveform needs (0: none).</summary>
        public uint Base_RequiredOption { get; set; }
        /// <summary>The waveform's unique id.</summary>
        public uint Base_UniqueWaveformId { get; set; }
        /// <summary>Licence specification text (empty: none).</summary>
        public string License_Specification { get; set; } = "";
        #endregion

        /// <summary>The header as bytes (see the layout at the top of this file); setting it reads the fields back.</summary>
        public byte[] Header
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var p in GetType().GetProperties())
                    if (p.Name != nameof(Header))
                        sb.Append(p.Name).Append('=').Append(Convert.ToString(p.GetValue(this), CultureInfo.InvariantCulture)).Append('\n');
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
            set
            {
                foreach (string line in Encoding.UTF8.GetString(value).Split('\n'))
                {
                    int eq = line.IndexOf('=');
                    var p = eq > 0 ? GetType().GetProperty(line.Substring(0, eq).Trim()) : null;
                    if (p != null && p.Name != nameof(Header))
                        p.SetValue(this, Convert.ChangeType(line.Substring(eq + 1).TrimEnd('\r'), p.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }
    }

    /// <summary>A waveform package: a header, IQ samples and markers, read from or written to a file.</summary>
    public class WaveformPkg2
    {
        static readonly byte[] Magic = Encoding.ASCII.GetBytes("WFMPKG2\n");

        #region Fields
        WaveformHeader mHeader = new WaveformHeader();
        byte[] mIq = new byte[0];
        byte[] mMarkers = new byte[0];
        #endregion

        /// <summary>A new, empty package.</summary>
        public static WaveformPkg2 CreateInstance() { return new WaveformPkg2(); }

        /// <summary>The package's header.</summary>
        public WaveformHeader GetWaveformHeader() { return mHeader; }

        /// <summary>Number of IQ samples.</summary>
        public ulong DataLength { get { return (ulong)mMarkers.Length; } }

        /// <summary>The IQ data: 4 bytes a sample, I then Q, each a big-endian int16.</summary>
        public byte[] IqData { get { return mIq; } }

        /// <summary>One marker byte a sample.</summary>
        public byte[] Markers { get { return mMarkers; } }

        /// <summary>Sets the IQ samples (interleaved I, Q) and their markers (null: all zero).</summary>
        public void SetData(short[] iq, byte[] markers)
        {
            int n = iq.Length / 2;
            mIq = new byte[4 * n];
            for (int i = 0; i < 2 * n; i++) { mIq[2 * i] = (byte)(iq[i] >> 8); mIq[2 * i + 1] = (byte)iq[i]; }
            mMarkers = new byte[n];
            if (markers != null) Array.Copy(markers, mMarkers, Math.Min(n, markers.Length));
        }

        /// <summary>Reads a waveform file written by Save.</summary>
        public void Open(string fileName)
        {
            using (var r = new BinaryReader(File.OpenRead(fileName)))
            {
                byte[] magic = r.ReadBytes(Magic.Length);
                if (magic.Length != Magic.Length || Encoding.ASCII.GetString(magic) != Encoding.ASCII.GetString(Magic))
                    throw new InvalidDataException("Not a waveform package file: " + fileName);
                mHeader = new WaveformHeader { Header = r.ReadBytes(r.ReadInt32()) };
                long n = r.ReadInt64();
                mIq = r.ReadBytes(checked((int)(4 * n)));
                mMarkers = r.ReadBytes((int)n);
                if (mMarkers.Length != n) throw new EndOfStreamException("Waveform package file is truncated: " + fileName);
            }
        }

        /// <summary>Writes the package to a file.</summary>
        public void Save(string fileName)
        {
            using (var w = new BinaryWriter(File.Create(fileName)))
            {
                byte[] header = mHeader.Header;
                w.Write(Magic);
                w.Write(header.Length);
                w.Write(header);
                w.Write((long)mMarkers.Length);
                w.Write(mIq);
                w.Write(mMarkers);
            }
        }
    }
}

