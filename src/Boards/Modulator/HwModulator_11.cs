namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    /// <summary>
    /// Modulator board of hardware revision 11: the base board's filter tables, aligned from 60 MHz.
    /// </summary>
    internal class HwModulator_11 : HwModulatorBase
    {
        public HwModulator_11(ModulatorSubModule modulator)
            : base(modulator)
        {
            // The base constructor has already run, so its filter table and guarantee bands exist
            // when these creators are built from them.
            IQMapAlignDataCreator = new AlignDataCreateIQMap_11(FilterSelectionTable, GuaranteeBands4Align);
            IFResponseAlignDataCreator = new AlignDataCreateIFResponse_11(FilterSelectionTable, GuaranteeBands4Align);
        }
    }
}
