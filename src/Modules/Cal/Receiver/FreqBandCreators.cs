/*
 * Declares the two steps for building a frequency band list. The first creates band configurations
 * from an array of receiver band settings, and the second turns that list into a
 * FrequencyBandList, so the first step's output type is the second step's input.
 */
using System.Collections.Generic;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver
{
    #region Nominal IFeGain Application Classes (start)
    #region Algorithms

    #region IFreqBandConfigureCreator
    internal interface IFreqBandConfigureCreator
    {
        List<FreqBandListBandConfiguration> Create(ReceiverBandSettings[] filters);
    }
    #endregion

    #region IFreqBandListCreator
    internal interface IFreqBandListCreator
    {
        FrequencyBandList Create(List<FreqBandListBandConfiguration> configures);
    }
    #endregion
    #endregion

    #endregion
}
