namespace Agilent.ModularInstruments.M9214.MoonstoneAPI {
    using System.Collections.Generic;
    /// <summary>A list of Field objects.</summary>
    public class FieldList:List<Field> {

        #region "Constructors"
        /// <summary>Initialize a new empty instance of the FieldList class.</summary>
        public FieldList() {
        }
        #endregion

    }
}
