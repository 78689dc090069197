/*
 * Declares how receiver calibration looks up IF channels, where a channel pairs an IF frequency
 * path with an IF output filter. The channel set finds paths and filters by enum or by index, maps
 * a path-filter pair to one integer index and keeps channels in a dictionary keyed by int.
 * GetCompareIndex turns an index and a receiver into another index.
 */
using System.Collections.Generic;
using Agilent.ModularInstruments;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    #region IFChannels

    public delegate int GetCompareIndex(int index, ReceiverModule receiver);

    public interface IRxIFChannels
    {
        IRxIFPath[] IFPaths { get; }
        IRxIFFilter[] IfOutfilters { get; }
        Dictionary<int, IRxIFChannel> Pathes { get; }
        int Summation { get; }
        IRxIFPath Get(IfFrequencies ifFrequency);
        IRxIFFilter Get(IfOutputFilters iffilter);
        IRxIFPath GetPath(int index);
        IRxIFFilter GetFilter(int index);
        int GetIndex(IfFrequencies ifFrequency, IfOutputFilters iffilter);
        IRxIFChannel Get(IfFrequencies ifFrequency, IfOutputFilters iffilter);
    }

    public interface IRxIFChannel
    {
        IfFrequencies IfPath { get; }
        IfOutputFilters IfFilters { get; }

    }
    public interface IRxIFPath
    {
        IfFrequencies IfPath { get; }
        double FrequencyOfIfPath { get; }
        double CenterFrequency { get; }
    }
    public interface IRxIFFilter
    {
        IfOutputFilters IfFilter { get; }
        double FilterCenterFreqeuncy { get; }
        double FilterBw { get; }

    }
    #endregion IFChannels
}
