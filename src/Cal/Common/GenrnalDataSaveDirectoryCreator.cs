/*
 * Supplies a data-save folder name, computed once on the first read of Directory and then cached.
 */
using System;
using System.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// Abstraction class to reduce coupling of data accessing agents to specific tooling.
    /// </summary>
    public class GenrnalDataSaveDirectoryCreator : IDataSaveDirectoryCreator
    {        

        #region IDataSaveDirectoryCreator
        private string mDirectory=string.Empty;        
        public string Directory 
        {
            
            get
            {
                if (mDirectory == String.Empty)
                {
                    // CreatDirectory only returns the relative name TestData; no folder is created
                    // here.
                    mDirectory = CreatDirectory();
                }

                return mDirectory;
            }
        }

        public string CreatDirectory()
        {            
            return @"TestData";
        }
         #endregion

    }
}
