/*
 * Writes text, integers, doubles and complex arrays to CSV files whose names come from
 * GetFileNameWithLocalPath, with a GenrnalDataSaveDirectoryCreator and an optional timestamp. Each
 * writer builds the name from a caller header and returns false if the name is empty. It opens the
 * file outside its try block; if writing then throws, it writes the exception message into the
 * same file and returns false, otherwise it returns true. The multi-channel Save can write raw IQ
 * pairs, IQ pairs followed by dB levels, or half-swapped FFT spectra in dB. GenericaData2Saver
 * adapts a formatting delegate and its argument to IDataToBeSave.
 */
using System;
using System.IO;

using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    internal class DataSaver
    {
       
        internal bool Save(string header, string message)
        {
            return Save(header, message, true);
        }
        internal bool Save(string header, string message, bool withtime)
        {
            // Here true means success; it turns false only when writing throws.
            bool havingerr = true;
            GetFileNameWithLocalPath filenameGetor = new GetFileNameWithLocalPath()
            {
                SufixName = "csv",
                WithTimeInFileName = withtime,
                DirectoryCreator = new GenrnalDataSaveDirectoryCreator(),
            };
            string Filename = filenameGetor.FileName(header);
            if (Filename == string.Empty)
                return false;
            // A failure to create the file is thrown to the caller, not turned into false.
            using (TextWriter writer = new StreamWriter(Filename))
            {
                try
                {
                    writer.WriteLine(message);
                }
                catch (Exception ex)
                {
                    writer.WriteLine(ex.Message);
                    havingerr = false;
                }
                finally
                {
                    writer.Close();
                }
            }
            return havingerr;
        }

    }

    /// <summary>
    /// Complex Data Save in a common
    /// 
    /// </summary>
    [CLSCompliant(false)]
    public static class DataSaveUtil
    {
        /// <summary>
        /// Each call creates a fresh DataSaver; this two-argument overload adds a timestamp to the
        /// file name.
        /// </summary>
        public static bool Save(string header, string message)
        {
            DataSaver saver = new DataSaver();
            return saver.Save(header, message);
        }
        public static bool Save(string header, string message,bool withTime)
        {
            DataSaver saver = new DataSaver();
            return saver.Save(header, message,withTime);
        }

        public static bool SaveIQ(string header, Complex[] iqs)
        {
            return SaveIQ(header, iqs, true);
        }
        /// <summary>
        /// Writes one "re,im" line per sample using the current culture's number format. A null
        /// array throws inside the try, so the exception message is written to the file and false
        /// is returned.
        /// </summary>
        public static bool SaveIQ(string header, Complex[] iqs, bool withTime)
        {
            bool havingerr = true;
            GetFileNameWithLocalPath filenameGetor = new GetFileNameWithLocalPath()
            {
                SufixName = "csv",
                WithTimeInFileName = withTime,
                DirectoryCreator = new GenrnalDataSaveDirectoryCreator(),
            };
            string Filename = filenameGetor.FileName(header);
            if (Filename == string.Empty)
                return false;
            using (TextWriter writer = new StreamWriter(Filename))
            {
                try
                {
                    Complex[] Idta = (Complex[])iqs.Clone();
                    for (int i = 0; i < iqs.Length; i++)
                        writer.WriteLine(string.Format("{0},{1}", Idta[i].re, Idta[i].im));
                }
                catch (Exception ex)
                {
                    writer.WriteLine(ex.Message);
                    havingerr = false;
                }
                finally
                {
                    writer.Close();
                }
            }
            return havingerr;
        }

        /// <summary>
        /// Channels may differ in length. Line i covers only the channels that have a sample i, so
        /// shorter channels drop out and later columns shift left. Any operations value other than
        /// Ap or Spec gives the plain IQ layout.
        /// </summary>
        public static bool Save(string header, Complex[][] iqs, operations op, bool withTime)
        {
            bool havingerr = true;
            GetFileNameWithLocalPath filenameGetor = new GetFileNameWithLocalPath()
            {
                SufixName = "csv",
                WithTimeInFileName = withTime,
                DirectoryCreator = new GenrnalDataSaveDirectoryCreator(),
            };
            string Filename = filenameGetor.FileName(header);
            if (Filename == string.Empty)
                return false;
            using (TextWriter writer = new StreamWriter(Filename))
            {
                try
                {
                    Complex[][] Idta = (Complex[][])iqs.Clone();
                    // Starting at int.MinValue means an empty channel list leaves maxlen negative,
                    // so no lines are written and true is returned. A null channel throws in this
                    // loop and ends in false.
                    int maxlen = int.MinValue;
                    foreach (Complex[] dta in Idta)
                    {
                        maxlen = maxlen < dta.Length ? dta.Length : maxlen;
                    }
                    switch (op)
                    {
                        // Each line holds every channel's re,im pair, then each channel's level as
                        // 20*log10(magnitude), not normalised by length.
                        case operations.Ap:
                            for (int i = 0; i < maxlen; i++)
                            {
                                for (int j = 0; j < Idta.Length; ++j)
                                {
                                    if (i < Idta[j].Length)
                                        writer.Write(string.Format("{0},{1},", Idta[j][i].re, Idta[j][i].im));

                                }
                                for (int j = 0; j < Idta.Length; ++j)
                                {
                                    if (i < Idta[j].Length)
                                    {
                                        double Mag = Idta[j][i].Mag();
                                        // A zero magnitude becomes 1e-19, which is written as
                                        // -380.
                                        Mag = Mag == 0 ? 1E-19 : Mag;
                                        writer.Write(string.Format("{0},", 20 * Math.Log10(Mag)));
                                    }
                                }
                                writer.WriteLine();
                            }
                            break;
                        case operations.Spec:
                            // The spectra keep the input channel lengths, so maxlen still bounds
                            // them.
                            double[][] specs = ToSpec(Idta);
                            for (int i = 0; i < maxlen; i++)
                            {
                                for (int j = 0; j < specs.Length; j++)
                                {
                                    if (i < specs[j].Length)
                                        writer.Write(string.Format("{0},",specs[j][i]));
                                }
                                writer.WriteLine();
                            }
                            break;
                        default:
                            for (int i = 0; i < maxlen; i++)
                            {
                                for (int j = 0; j < Idta.Length; ++j)
                                {
                                    if (i < Idta[j].Length)
                                        writer.Write(string.Format("{0},{1},", Idta[j][i].re, Idta[j][i].im));

                                }
                                writer.WriteLine();
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    writer.WriteLine(ex.Message);
                    havingerr = false;
                }
                finally
                {
                    writer.Close();
                }
            }
            return havingerr;
        }

        /// <summary>
        /// Save ints to cvs file
        /// </summary>
        /// <param name="header">the pre Part of the file name,</param>
        /// <param name="iqs">the container which is going to be saved</param>
        /// <returns></returns>
        public static bool SaveInts(string header, int[] iqs)
        {
            bool havingerr = true;
            // The timestamp is always on for integer arrays.
            GetFileNameWithLocalPath filenameGetor = new GetFileNameWithLocalPath()
            {
                SufixName = "csv",
                WithTimeInFileName = true,
                DirectoryCreator = new GenrnalDataSaveDirectoryCreator(),
            };
            string Filename = filenameGetor.FileName(header);
            if (Filename == string.Empty)
                return false;
            using (TextWriter writer = new StreamWriter(Filename))
            {
                try
                {
                    int[] Idta = (int[])iqs.Clone();
                    for (int i = 0; i < iqs.Length; i++)
                        writer.WriteLine(string.Format("{0}", Idta[i]));
                }
                catch (Exception ex)
                {
                    writer.WriteLine(ex.Message);
                    havingerr = false;
                }
                finally
                {
                    writer.Close();
                }
            }
            return havingerr;
        }

        /// <summary>
        /// Returns null for null input. Otherwise runs the FFT on a cloned array, swaps the halves,
        /// and converts to dB relative to the length plus 13.01.
        /// </summary>
        internal static double[] ToSpec(Complex[] iq)
        {
            if (iq != null)
            {
                Complex[] t = (Complex[])iq.Clone();
                Dsp.fft(t, t.Length, 1);
                t = TransferSpectrum(t);
                double[] val = new double[t.Length];
                for (int j = 0; j < val.Length; j++)
                {
                    double Mag = t[j].Mag();
                    // A zero magnitude is floored at 1e-9 here, not the 1e-19 used elsewhere. In a
                    // 1024-point array that gives 20*log10(1e-9/1024)+13.01, about -227.2.
                    Mag = Mag == 0 ? 1E-9 : Mag;
                    val[j] = 20 * Math.Log10(Mag / val.Length) + 13.01;
                }
                return val;
            }
            return null;
        }
        /// <summary>
        /// Maps each channel through the single-array overload; a null channel gives a null entry.
        /// </summary>
        internal static double[][] ToSpec(Complex[][] iqs)
        {
            if (iqs != null)
            {
                double[][] val = new double[iqs.Length][];
                for (int i = 0; i < iqs.Length; i++)
                    val[i] = ToSpec(iqs[i]);
                return val;
            }
            return null;
        }

        /// <summary>
        /// IQ writes re,im pairs, Ap adds dB levels after the pairs, and Spec writes spectra in dB.
        /// </summary>
        public enum operations
        {
            IQ = 0,
            Ap,
            Spec,
        }

        /// <summary>
        /// 变换频谱数组，将数组的前半段和后半段调换位置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static Complex[] TransferSpectrum(Complex[] data)
        {
            // Same half swap as in the processing pipeline: [a,b,c,d] becomes [c,d,a,b].
            int M = data.Length;
            Complex[] data2 = new Complex[data.Length];
            int k = M / 2;
            for (int i = 0; i < k; i++)
                data2[k + i] = data[i];
            for (int i = k; i < M; i++)
                data2[i - k] = data[i];
            return data2;
        }

        /// <summary>
        /// One value per line in current-culture format; a null array is caught and ends in false.
        /// </summary>
        public static bool SaveDoubles(string header, double[] iqs, bool withTime)
        {
            bool havingerr = true;
            GetFileNameWithLocalPath filenameGetor = new GetFileNameWithLocalPath()
            {
                SufixName = "csv",
                WithTimeInFileName = withTime,
                DirectoryCreator = new GenrnalDataSaveDirectoryCreator(),
            };
            string Filename = filenameGetor.FileName(header);
            if (Filename == string.Empty)
                return false;
            using (TextWriter writer = new StreamWriter(Filename))
            {
                try
                {
                    double[] Idta = (double[])iqs.Clone();
                    for (int i = 0; i < iqs.Length; i++)
                        writer.WriteLine(string.Format("{0}", Idta[i]));
                }
                catch (Exception ex)
                {
                    writer.WriteLine(ex.Message);
                    havingerr = false;
                }
                finally
                {
                    writer.Close();
                }
            }
            return havingerr;
        }

        public static bool SaveDoubles(string header, double[] iqs)
        {
            return SaveDoubles(header, iqs, true);
        }
    }

    [CLSCompliant(false)]
    public class GenericaData2Saver:IDataToBeSave
    {
        /// <summary>
        /// Receives the Parameter object and returns the text to save.
        /// </summary>
        public delegate string FormatToStringDeleget(object para);
        FormatToStringDeleget toString = null;
        /// <summary>
        /// Public and mutable, so changing it between calls changes what FormatToString returns.
        /// </summary>
        public object Parameter;

        string name;

        /// <summary>
        /// The name given to the constructor, used as the relative file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return name;
            }
        }

        public string FormatToString()
        {
            // Without a delegate there is nothing to format, so an empty string is returned.
            if (toString != null)
                return toString(Parameter);
            else
                return string.Empty;
        }
        public GenericaData2Saver(string name,FormatToStringDeleget toString,object para)
        {
            this.name = name;
            this.toString = toString;
            Parameter = para;
        }
    }
}
