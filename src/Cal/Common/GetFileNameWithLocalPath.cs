/*
 * Builds a relative file path under the folder named by DirectoryCreator, optionally stamped with
 * the current time, and makes sure that folder exists.
 */
using System;
using System.IO;
using System.Reflection;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Abstraction class to reduce coupling of data accessing agents to specific tooling.
    /// </summary>
    public class GetFileNameWithLocalPath : IGetFileNameWithLocalPath
    {
        #region IGetFileNameWithLocalPath Members

        public bool WithTimeInFileName
        {
            get;
            set;
        }


        public String DirectoryName
        {
            get;
            set;
        }

        public String SufixName
        {
            get;
            set;
        }


        public IDataSaveDirectoryCreator DirectoryCreator
        {
            get;
            set;
        }

        public string FileName(string fileName)
        {
            if (DirectoryCreator == null)
            {
                return string.Empty;
            }
            // Replaces any DirectoryName set by the caller on each call.
            DirectoryName = DirectoryCreator.Directory;

            string strLogFileName = string.Empty;

            if (WithTimeInFileName)
            {                
                // With Directory TestData, fileName log and SufixName csv, this yields
                // TestData\log_MMdd_HHmmss.csv, with the stamp filled in from local time.
                strLogFileName = string.Format(DirectoryName + @"\{0}{1}." + SufixName,
                    fileName, 
                    (DateTime.Now).ToString("_MMdd_HHmmss"));
            }
            else
            {
                strLogFileName = string.Format(DirectoryName + @"\{0}." + SufixName, fileName);
            }
            string targetPath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), strLogFileName);

            // Takes everything before the last backslash, so a fileName like run1\log also creates
            // TestData\run1. A relative path resolves against the current working directory.
            string directoryName = strLogFileName.Substring(0, strLogFileName.LastIndexOf(@"\"));
            try
            {
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }
            catch (Exception)
            {
                // An empty string means the folder could not be created; the same value is
                // returned when DirectoryCreator is null.
                return string.Empty;
            }

            return strLogFileName;

        }

        #endregion


    }
}
