using System;
using Agilent.ModularInstruments.Core;
using Agilent.ModularInstruments.Core.DspLib;
using System.IO;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
	static class Utility
	{
		#region Helpers

		/// <summary>
		/// Index of the highest set bit: 5 gives 2 and 8 gives 3. Both 0 and 1 give 0.
		/// </summary>
		internal static int Log2Floor(uint x)
		{
			int value = 0;
			while ((x >>= 1) != 0)
			{
				++value;
			}
			return value;
		}

		/// <summary>
		/// Smallest n with 2^n &gt;= x: 5 gives 3 and 8 stays 3. An input of 0 gives 0.
		/// </summary>
		internal static int Log2Ceiling(uint x)
		{
			int value = Log2Floor(x);
			if ((1 << value) < x)
				value++;
			return value;
		}

		/// <summary>
		/// Splits x so that x = fraction * 2^exponent with |fraction| in [0.5, 1) for normal finite
		/// x. For example, 6 gives 0.75 and 3, and -6 gives -0.75 and 3. Zero gives 0 and 0.
		/// </summary>
		internal static void FractionExponent(double x, out double fraction, out int exponent)
		{
			if (x == 0)
			{
				fraction = 0;
				exponent = 0;
			}
			else
			{
				long bits = BitConverter.DoubleToInt64Bits(x);
				// Keeps the sign and mantissa bits and forces the biased exponent to 0x3fe, which
				// puts the magnitude in [0.5, 1).
				fraction = BitConverter.Int64BitsToDouble((bits & ~0x7ff0000000000000) | 0x3fe0000000000000);
				exponent = (int)((bits >> 52) & 0x7ff) - 1022;
			}
		}

		#endregion

		#region Debug

		/// <summary>
		/// Creates a .csv file of complex coefficients over time.
		/// </summary>
		/// <param name="description">
		/// The first section of the file name.
		/// </param>
		/// <param name="aCoef">
		/// Coefficients for bridge A
		/// </param>
		/// <param name="bCoef">
		/// Coefficients for bridge B
		/// </param>
		/// <param name="type">
		/// Determines which additional information should be added
		/// a Mag, MagSqr, or dB of Cycles
		/// </param>
		internal static void DumpCoefficients(string description, Complex[] aCoef, Complex[] bCoef, AmplitudeDumpType type)
		{
			var folder = @"C:\tmp";

			// check to see if the tmp directory exists, if not make it
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			// make the file name
			var time = string.Format("{0:yyyy-MM-dd_hh-mm-ss-ffff}", DateTime.Now);
			string filename = description + "-" + time + ".csv";
			var path = folder + @"\" + filename;

			// add column header
			string header = "index, Re{A}, Im{A}, Re{B}, Im{B}, ";
			switch(type)
			{
				case AmplitudeDumpType.Mag:
					header += "Mag{A}, Cycles{A}, Mag{B}, Cycles{B}";
					break;
				case AmplitudeDumpType.MagSqr:
					header += "MagSqr{A}, Cycles{A}, MagSqr{B}, Cycles{B}";
					break;
				case AmplitudeDumpType.dB:
				default:
					header += "dB{A}, Cycles{A}, dB{B}, Cycles{B}";
					break;
			}

			using (TextWriter writer = new StreamWriter(path))
			{
				writer.WriteLine(header);
				// bCoef must hold at least as many entries as aCoef.
				for (int i = 0; i < aCoef.Length; i++)
				{
					// Log is always computed because its imaginary part, the phase in cycles, is
					// written for every type. Its real part is replaced for Mag and MagSqr.
					var a = aCoef[i].Log(Complex.LogBase.dB, Complex.LogAngle.Cycles);
					var b = bCoef[i].Log(Complex.LogBase.dB, Complex.LogAngle.Cycles);
					if (type == AmplitudeDumpType.Mag)
					{
						a.re = aCoef[i].Mag();
						b.re = bCoef[i].Mag();
					}
					else if (type == AmplitudeDumpType.MagSqr)
					{
						a.re = aCoef[i].MagSqr();
						b.re = bCoef[i].MagSqr();
					}
					// no need to set dB, its stored as that already
					
					writer.WriteLine("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", i, aCoef[i].re, aCoef[i].im, bCoef[i].re, bCoef[i].im, a.re, a.im, b.re, b.im);
				}
			}
		}

		/// <summary>
		/// Creates a .csv file of Feldspar coefficients over time.
		/// </summary>
		/// <param name="description">
		/// The first section of the file name.
		/// </param>
		/// <param name="aICoef">
		/// Coefficients for bridge A
		/// </param>
		/// <param name="bICoef">
		/// Coefficients for bridge B
		/// </param>
		/// <param name="taps">
		/// The number of taps used in the filter
		/// </param>
		internal static void DumpFeldsparCoefficients(string description, int[] aICoef, int[] bICoef, int taps)
		{
			var folder = @"C:\tmp";
			// check to see if the tmp directory exists, if not make it
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			// make the file name
			var time = string.Format("{0:yyyy-MM-dd_hh-mm-ss-ffff}", DateTime.Now);
			string filename = description + "-" + time + ".csv";
			var path = folder + @"\" + filename;
			// add column header
			string header = "index, Re{A}, Im{A}, Re{B}, Im{B}, dB{A}, Cycles{A}, dB{B}, Cycles{B}";

			using (TextWriter writer = new StreamWriter(path))
			{
				writer.WriteLine(header);
				// Entries are interleaved re/im pairs, so each array needs at least 2 * taps
				// values.
				for (int i = 0; i < taps; i++)
				{
					Complex a;
					// Fixed-point values scaled by 2^20, so 0x80000 becomes 0.5.
					a.re = aICoef[i * 2] / (double)0x100000;
					a.im = aICoef[(i * 2) + 1] / (double)0x100000;

					Complex b;
					b.re = bICoef[i * 2] / (double)0x100000;
					b.im = bICoef[(i * 2) + 1] / (double)0x100000;

					var c = a.Log(Complex.LogBase.dB, Complex.LogAngle.Cycles);
					var d = b.Log(Complex.LogBase.dB, Complex.LogAngle.Cycles);

					writer.WriteLine("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", i, a.re, a.im, b.re, b.im, c.re, c.im, d.re, d.im);
				}
			}
		}

		/// <summary>
		/// Create a .csv file of filter  response frequencies vs index.
		/// </summary>
		/// <param name="response">
		/// Frequency response of the BBG's and module's combined filters.
		/// </param>
		/// <param name="description">
		/// Gets the description of the resonse's filter.
		/// </param>
		internal static void DumpFilter(string description, Complex[] response, AmplitudeDumpType type)
		{
			DumpFilter(description, response, type, true);
		}

		internal static void DumpFilter(string description, Complex[] response, AmplitudeDumpType type, bool includeTimeStamp)
		{
			var folder = @"C:\tmp";

			// check to see if the tmp directory exists, if not make it
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			// make the file name
			var time = string.Format("{0:yyyy-MM-dd_hh-mm-ss-ffff}", DateTime.Now);
			// Without the timestamp, a repeated description replaces the earlier file.
			string filename = includeTimeStamp ? description + "-" + time + ".csv" : description + ".csv";
			var path = folder + @"\" + filename;

			// add column header
			string header = "index, Re{H}, Im{H}, ";
			switch (type)
			{
				case AmplitudeDumpType.Mag:
					header += "Mag{H}, Cycles{H}";
					break;
				case AmplitudeDumpType.MagSqr:
					header += "MagSqr{H}, Cycles{H}";
					break;
				case AmplitudeDumpType.dB:
				default:
					header += "dB{H}, Cycles{H}";
					break;
			}

			using (TextWriter writer = new StreamWriter(path))
			{
				writer.WriteLine(header);
				for (int i = 0; i < response.Length; i++)
				{
					// Near-zero responses get a tiny real part so the logarithm is never taken of
					// a zero magnitude. This writes back into the caller's array.
					if (response[i].Mag() < .00000000000000000001)
						response[i].re = .00000000000000000001;
					var a = response[i].Log(Complex.LogBase.dB, Complex.LogAngle.Cycles);
					if (type == AmplitudeDumpType.Mag)
					{
						a.re = response[i].Mag();
					}
					else if (type == AmplitudeDumpType.MagSqr)
					{
						a.re = response[i].MagSqr();
					}
					// no need to set dB, its stored as that already

					writer.WriteLine("{0}, {1}, {2}, {3}, {4}", i, response[i].re, response[i].im, a.re, a.im);
				}
			}
		}

		internal enum AmplitudeDumpType
		{
			Mag,
			MagSqr,
			dB
		};

		#endregion
	}
}
