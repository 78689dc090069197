/*
 * Reads minimum FPGA version strings for four components from a CSV found through
 * ReadFromFileOrEmbeddedResource. Instance builds one reader on its first call and returns it
 * afterwards, so later trxConfig values are ignored. Parse keeps the second field of each row
 * whose first field is BBG, WDIF, Downconverter or Modulator. A later row with the same key
 * overwrites an earlier one, other rows are skipped, and a key with no row leaves its property
 * null.
 */
using System.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Common
{
    /// <summary>
    /// Gets minimum FPGA versions
    /// </summary>
    public class FpgaMinimumVersionReader
    {
        public const string FileName = "MinimumFpgaVersions.csv";
        private static FpgaMinimumVersionReader m_Instance;
        private FpgaMinimumVersionReader(TRxConfig trxConfig)
        {
            using (Stream stream = TRxModuleUtility.ReadFromFileOrEmbeddedResource(FileName, trxConfig))
            {
                Parse(stream);
            }
        }

        public static FpgaMinimumVersionReader Instance(TRxConfig trxConfig)
        {
            if (m_Instance == null)
            {
                m_Instance = new FpgaMinimumVersionReader(trxConfig);
            }
            return m_Instance;
        }

        public string BBG_MinimumVersion { get; private set; }

        public string WDIF_MinimumVersion { get; private set; }

        public string Downconverter_MinimumVersion { get; private set; }

        public string Modulator_MinimumVersion { get; private set; }

        private void Parse(Stream stream)
        {
            CsvReader csvRdr = new CsvReader(stream, 5);
            while (csvRdr.Read() != 0)
            {
                string[] fields = csvRdr.GetPopulatedFields(); //Get fields for the current row
                if (fields[0] == "BBG")
                {
                    BBG_MinimumVersion = fields[1];
                }
                else if (fields[0] == "WDIF")
                {
                    WDIF_MinimumVersion = fields[1];
                }
                else if (fields[0] == "Downconverter")
                {
                    Downconverter_MinimumVersion = fields[1];
                }
                else if (fields[0] == "Modulator")
                {
                    Modulator_MinimumVersion = fields[1];
                }
            }
        }

    }
}
