/*
 * Keeps the calibration model collection passed in at construction and a settable storage-location
 * choice, and can mark every model in that collection as selected, or clear that mark, in one
 * pass.
 */
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    public class CalDataManager
    {
        CalModelCollection mCalModelCollection;

        internal CalDataManager(CalModelCollection collection)
        {
            mCalModelCollection = collection;
        }

        #region Properties
        public CalStorageLocations CalStorage { get; set; }
        #endregion

        private void SelectAllModels()
        {
            foreach (BaseCal model in mCalModelCollection)
                model.Selected = true;
        }

        private void DeselectAllModels()
        {
            foreach (BaseCal model in mCalModelCollection)
                model.Selected = false;
        }
    }
}
