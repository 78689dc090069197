using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    /// <summary>
    /// The receiver IF filter the IQ map alignment captures through, narrowest to widest
    /// (the receiver's IfFilter value).
    /// </summary>
    public enum IF_Filter
    {
        /// <summary>
        /// Members carry the IfOutputFilters values, so an int cast gives the receiver filter
        /// setting directly.
        /// </summary>
        BW50MHZ = (int)IfOutputFilters.OutputBW40,
        BW100MHZ = (int)IfOutputFilters.OutputBw80,
        BW200MHZ = (int)IfOutputFilters.OutputBw160
    }

    /// <summary>
    /// The factory run of the IQ map alignment, as its ValidationMode: TYP aligns (no validation),
    /// FAC validates over the large frequency step, GRD validates against the guaranteed (tighter) limits.
    /// </summary>
    public enum FactoryValidationType
    {
        /// <summary>
        /// Members carry the ValidationModes values; FAC maps to Complete and GRD to Quick.
        /// </summary>
        TYP = (int)ValidationModes.None,
        FAC = (int)ValidationModes.Complete,
        GRD = (int)ValidationModes.Quick
    }
}
