/*
 * Checks and reports the IF attenuation limitation table produced by an IFATTTruncateAnlaycis.
 * FormatToString and Validate both call Process on that processor first if its Limitation is still
 * null, so either can be called first. Limitation is indexed by band and then by IF attenuation
 * index. Each entry holds three values: one is checked against the upper limit, one against the
 * lower limit, and one by magnitude against the delta limit. Validate reads the three limit
 * properties as they stand when it is called, and they default to zero.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using System;
    using System.Text;
    using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

    internal class IFATTLimitationChecker : IDataToBeSave
    {
        private IFATTTruncateAnlaycis mdataProcessor = null;

        internal double UpLevelLimits
        {
            get;
            set;
        }

        internal double DownLevelLimits
        {
            get;
            set;
        }

        internal double DeltaLimits
        {
            get;
            set;
        }

        internal string Message
        {
            get;
            private set;
        }

        internal IFATTLimitationChecker(IFATTTruncateAnlaycis dataProcessor)
        {
            mdataProcessor = dataProcessor;
        }

        #region IDataToBeSave Members

        public string FormatToString()
        {
            if (mdataProcessor.Limitation == null)
            {
                mdataProcessor.Process();
            }
            // Counts every entry plus one per band, so two bands of three entries give 8. This
            // only seeds the builder's capacity, which grows as text is appended.
            int estiCapicity = 0;
            for (int band = 0; band < mdataProcessor.Limitation.Length; band++)
            {
                for (int ifatt = 0; ifatt < mdataProcessor.Limitation[band].Length; ifatt++)
                {
                    estiCapicity++;
                }
                estiCapicity++;
            }

            StringBuilder builder = new StringBuilder(estiCapicity);
            for (int band = 0; band < mdataProcessor.Limitation.Length; band++)
            {
                for (int ifatt = 0; ifatt < mdataProcessor.Limitation[band].Length; ifatt++)
                {
                    // Writes one line per entry: the band, the IF attenuation index, then the
                    // three values to four decimals, separated by commas.
                    builder.AppendLine(string.Format("{0},{1},{2:F4}, {3:F4}, {4:F4}", band, ifatt,
                        mdataProcessor.Limitation[band][ifatt][0], mdataProcessor.Limitation[band][ifatt][1],
                        mdataProcessor.Limitation[band][ifatt][2]));
                }
            }

            // Message keeps the text from the latest call.
            Message = builder.ToString();
            return Message;
        }

        internal void Validate()
        {
            if (mdataProcessor.Limitation == null)
            {
                mdataProcessor.Process();
            }

            for (int band = 0; band < mdataProcessor.Limitation.Length; band++)
            {
                for (int ifatt = 0; ifatt < mdataProcessor.Limitation[band].Length; ifatt++)
                {
                    // The first entry whose first value exceeds UpLevelLimits, whose second is
                    // below DownLevelLimits, or whose third exceeds DeltaLimits in magnitude ends
                    // the check with an exception that names its band, index and values.
                    if (mdataProcessor.Limitation[band][ifatt][0] > UpLevelLimits ||
                        mdataProcessor.Limitation[band][ifatt][1] < DownLevelLimits ||
                        Math.Abs(mdataProcessor.Limitation[band][ifatt][2]) > DeltaLimits)
                    {
                        throw new Exception(string.Format("Limits checking fail! @ {0}, {1}, {2}, {3}, {4}," , band, ifatt,
                            mdataProcessor.Limitation[band][ifatt][0], mdataProcessor.Limitation[band][ifatt][1],
                            mdataProcessor.Limitation[band][ifatt][2]));
                    }
                }
            }
        }

        public string FilePath
        {
            get
            {
                // The path reported for saving is the processor's Sufix value.
                return mdataProcessor.Sufix;
            }            
        }
        #endregion
    }
}
