/*
 * Builds a data-save path string by joining a root folder, a module name, a Tx or Rx marker, an
 * alignment name, a middle name, and optional time and temperature parts. The base class exposes
 * each part as a settable property and builds the string on the first read of Directory, then
 * caches it. The derived class sets every part from a transceiver's serial number and board
 * revisions in its constructor. Set the properties before the first read of Directory, because
 * later changes are ignored once a non-empty path is cached.
 */
using System;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    [CLSCompliant(false)]
    public class GenrnalAlignmentDataSaveDirectoryCreator:IDataSaveDirectoryCreator
    {
        #region Properties
        public string RootFolerName { get; set; }
        /// <summary>
        /// Module's Name
        /// </summary>
        public string MoudleName { get; set; }
        /// <summary>
        /// Caltyation/CheckCarrirLeakage etc
        /// </summary>
        public string AlignmentName { get; set; }
        /// <summary>
        /// Single/Cont etc
        /// </summary>
        public string MidlleName { get; set; }
        
        public bool IsSource { get; set; }
        public bool WithTimeInforOnFolerName { get; set; }
        public bool WithTemperatureOnFolerName { get; set; }
        public double Temperature { get; set; }

        /// <summary>
        /// Cached result of CreatDirectory; an empty value means it has not been computed yet.
        /// </summary>
        string mDirectory=string.Empty;

        public string Directory
        {
            get
            {
                // An empty result (no root folder) is not cached, so the path is rebuilt on each
                // read until RootFolerName is set. Once a path is cached, its timestamp part stays
                // fixed for the object's lifetime.
                if (mDirectory == string.Empty)
                    mDirectory = CreatDirectory();
                return mDirectory;
            }
        }
        #endregion

        public GenrnalAlignmentDataSaveDirectoryCreator()
        {
            RootFolerName = string.Empty;
        }

        /// <summary>
        /// Example trace: root "TestData\\", module "M1", IsSource true, alignment "Cal", middle
        /// "Single", time off, temperature on at 25 gives "TestData\\M1\\TxCal\\Single_25.00Deg".
        /// The Tx/Rx marker is joined directly to the alignment name.
        /// </summary>
        public string CreatDirectory()
        {
            string directory=string.Empty;
            // Without a root, nothing else is appended and an empty string is returned.
            if (RootFolerName == string.Empty)
                return directory;

            directory = RootFolerName;

            if (MoudleName != string.Empty)
                directory += MoudleName + "\\";

            if (IsSource)
                directory += "Tx";
            else
                directory += "Rx";
            if (AlignmentName != string.Empty)
                directory += AlignmentName + "\\";
            if (MidlleName != string.Empty)
                directory += MidlleName + "_";

            // The time part is month, day, hour, minute and second from the local clock, read when
            // the path is built.
            if (WithTimeInforOnFolerName==true)
                directory +=DateTime.Now.ToString("MMdd_HHmmss")+"_";
            // Two decimals with the current culture's separator, so 25 becomes "25.00Deg".
            if(WithTemperatureOnFolerName==true)
                directory +=this.Temperature.ToString("F2")+"Deg";

            return directory;
        }
    }

    /// <summary>
    /// A class to help create a Directory for alignment data save
    /// </summary>
    [CLSCompliant(false)]
    public class AlignmentDataSaverDirectoryCreator : GenrnalAlignmentDataSaveDirectoryCreator
    {
        /// <summary>
        /// Sets every path part from the transceiver and the arguments. The temperature part is
        /// always on, and only the time part follows withTime.
        /// </summary>
        public AlignmentDataSaverDirectoryCreator(Transceiver tranceiver,bool isSource, string alignName, string middleName, bool withTime, double temperature)
            :base()
        {
            RootFolerName = "TestData\\";
            string infor = string.Empty;

            // These direct casts throw InvalidCastException if the transceiver's modules are not
            // these concrete types.
            TRxModule.Receiver.ReceiverModule receiver = (TRxModule.Receiver.ReceiverModule)tranceiver.ReceiverModule;
            // The module name becomes "Module_<serial>_DCP<rev>__MSOP<rev>". The DCP format ends
            // in an underscore and the MSOP format starts with one, which gives the doubled
            // underscore.
            infor = "Module_"+tranceiver.SerialNumber;
            infor += string.Format("_DCP{0}_", receiver.DownConverter.BoardRevision);
            TRxModule.Source.SourceModule source = (TRxModule.Source.SourceModule)tranceiver.SourceModule;
            infor +=string.Format("_MSOP{0}", source.Modulator.BoardRevision);
            MoudleName = infor;
            MidlleName = middleName;
            AlignmentName = alignName;
            WithTimeInforOnFolerName = withTime;
            WithTemperatureOnFolerName = true;
            IsSource = isSource;
            this.Temperature = temperature;
        }
    }
}
