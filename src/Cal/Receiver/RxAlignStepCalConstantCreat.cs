/*
 * Builds the fixed receiver-alignment settings: the two IF paths and three IF output filters, and
 * the LO nulling setups for normal and step-cal runs. Each Creat override fills protected arrays
 * with constant values, and the constructors only forward ifCfg to the base class. The two nulling
 * classes use the same paths, frequency sets and complex values, and differ only in the last
 * argument, -10 versus -25.
 */
using System;
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    /// <summary>
    /// Reference to RxIFPathConfigure.cs and RxIFOutputConfugure
    /// </summary>
    [SerializableAttribute]
    internal class BeagleRxAlignIFConfigure : RxAlignIFCfg
    {
        /// <summary>
        /// Fills both arrays from constants: one entry per IF path, high and low, and one per
        /// output filter.
        /// </summary>
        protected override void Creat()
        {
            // Each IF path pairs an IfFrequencies value with two numeric parameters.
            mIFPath = new IRxIFPath[]{
                new RxIFPath(IfFrequencies.HighIf,1400.0E+6,5.0E+8),
                new RxIFPath(IfFrequencies.LowIf,3.0E+8,1.5E+9)
            };
            // All three filters share 3.0E+8, and the second value halves from one filter to the
            // next: 1.6E+8, 8.0E+7, 4.0E7.
            mIFFilter = new IRxIFFilter[]{
                new RxIFOutPutFilter(IfOutputFilters.fullFilter,3.0E+8,1.6E+8),
                new RxIFOutPutFilter(IfOutputFilters.halfFilter,3.0E+8,8.0E+7),
                new RxIFOutPutFilter(IfOutputFilters.qtrFilter,3.0E+8,4.0E7)
            };
        }
    }
    /// <summary>
    /// LO Nulling Configute
    /// </summary>
    [SerializableAttribute]
    internal class BeagleRxAlignLoNullingConfigure : RxAlignLoNullingIFCfg
    {
        /// <summary>
        /// The constructor only hands ifCfg to the base class and adds no state of its own.
        /// </summary>
        internal BeagleRxAlignLoNullingConfigure(IRxIFChannels ifCfg)
            : base(ifCfg)
        {
        }
        /// <summary>
        /// Looks up the high and low IF channels through ifCfg.Get and builds one normal nulling
        /// array and one step-cal nulling array.
        /// </summary>
        protected override void Creat(IRxIFChannels ifCfg)
        {
            // A null ifCfg leaves both nulling arrays unassigned.
            if (ifCfg == null)
                return;
            /*Nulling*/
            mNulingIFPathNormal = new NullingIFPathCfg[]{
                new NullingIFPathCfg(ifCfg.Get(IfFrequencies.HighIf),new NormalFrequency(),
                            new Complex(0, 1000), new Complex(500, 0), -10),

                new NullingIFPathCfg(ifCfg.Get(IfFrequencies.LowIf),new StepCalFrequencies(),
                            new Complex(10000, 0), new Complex(1000, 0), -10)
            };
            /*Nulling For Step Cal*/
            mNulingIFPathStepCal = new NullingIFPathCfg[]{
                 new NullingIFPathCfg(ifCfg.Get(IfFrequencies.HighIf),new StepCalFrequencies(),
                            new Complex( 0, 1000), new Complex(500, 0), -10),

                 new NullingIFPathCfg(ifCfg.Get(IfFrequencies.LowIf), new StepCalFrequencies(),
                            new Complex(1000, 0), new Complex(1000, 0), -10)
            };

        }


    }
    /// <summary>
    /// LO Nulling Configute
    /// </summary>
    [SerializableAttribute]
    internal class BeagleP1RxAlignLoNullingConfigure : RxAlignLoNullingIFCfg
    {
        internal BeagleP1RxAlignLoNullingConfigure(IRxIFChannels ifCfg)
            : base(ifCfg)
        {
        }
        /// <summary>
        /// Same layout as the -10 variant: in the normal set the high IF uses NormalFrequency and
        /// the low IF uses StepCalFrequencies. The step-cal set uses StepCalFrequencies for both
        /// paths and has 1000 instead of 10000 in the low IF's first complex value.
        /// </summary>
        protected override void Creat(IRxIFChannels ifCfg)
        {
            // A null ifCfg leaves both nulling arrays unassigned.
            if (ifCfg == null)
                return;
            /*Nulling*/
            mNulingIFPathNormal = new NullingIFPathCfg[]{
                new NullingIFPathCfg(ifCfg.Get(IfFrequencies.HighIf),new NormalFrequency(),
                            new Complex(0, 1000), new Complex(500, 0), -25),

                new NullingIFPathCfg(ifCfg.Get(IfFrequencies.LowIf),new StepCalFrequencies(),
                            new Complex(10000, 0), new Complex(1000, 0), -25)
             };
            /*Nulling For Step Cal*/
            mNulingIFPathStepCal = new NullingIFPathCfg[]{
                 new NullingIFPathCfg(ifCfg.Get(IfFrequencies.HighIf),new StepCalFrequencies(),
                            new Complex( 0, 1000), new Complex(500, 0), -25),

                 new NullingIFPathCfg(ifCfg.Get(IfFrequencies.LowIf), new StepCalFrequencies(),
                            new Complex(1000, 0), new Complex(1000, 0), -25)
             };
        }
    }
}
