/*
 * Builds the LO nulling settings for the three receiver IF paths, taking each path object from the
 * IRxIFChannels passed to the constructor. Creat fills two arrays, one normal and one for step
 * calibration, each holding High, Mid and Low entries in that order. Every entry pairs the path
 * with a frequency source, two complex values and -10. The complex values differ per path but
 * match between the two arrays. The arrays differ only in their High entry, which uses
 * NormalFrequency in the normal array and StepCalFrequencies in the step-cal array.
 */
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;

using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [System.Serializable]
    internal class CannonRxAlignLoNullingConfigure : RxAlignLoNullingIFCfg
    {
        /// <summary>
        /// Passes ifCfg unchanged to the base constructor; this class keeps no reference to it.
        /// </summary>
        internal CannonRxAlignLoNullingConfigure(IRxIFChannels ifCfg) : base(ifCfg)
        {

        }

        protected override void Creat(IRxIFChannels ifCfg)
        {
            // With no channel source there is nothing to look the paths up in, so this method
            // assigns neither array instead of failing on a null dereference.
            if (null == ifCfg)
            {
                return;
            }

            // The second complex value (500, 0) and the final -10 are the same in every entry. The
            // first complex value is (1000, 1000) for High, (0, 1000) for Mid and (1000, 0) for
            // Low.
            this.mNulingIFPathNormal = new NullingIFPathCfg[]
                                {
                                    new NullingIFPathCfg( 
                                                ifCfg.Get(IfFrequencies.High),
                                                new NormalFrequency(),
                                                new Complex(1000,1000),
                                                new Complex(500,0),
                                                -10),

                                    new NullingIFPathCfg(
                                                ifCfg.Get(IfFrequencies.Mid),
                                                new StepCalFrequencies(),
                                                new Complex(0,1000),
                                                new Complex(500,0),
                                                -10),

                                   new NullingIFPathCfg(
                                                ifCfg.Get(IfFrequencies.Low),
                                                new StepCalFrequencies(),
                                                new Complex(1000,0),
                                                new Complex(500,0),
                                                -10),
                                };


            // Holds the same complex values and level per path as the normal array, so edits to
            // one path's numbers usually belong in both arrays to keep them matched.
            this.mNulingIFPathStepCal = new NullingIFPathCfg[]
                                {
                                    new NullingIFPathCfg( 
                                                ifCfg.Get(IfFrequencies.High),
                                                new StepCalFrequencies(),
                                                new Complex(1000,1000),
                                                new Complex(500,0),
                                                -10),

                                    new NullingIFPathCfg(
                                                ifCfg.Get(IfFrequencies.Mid),
                                                new StepCalFrequencies(),
                                                new Complex(0,1000),
                                                new Complex(500,0),
                                                -10),

                                   new NullingIFPathCfg(
                                                ifCfg.Get(IfFrequencies.Low),
                                                new StepCalFrequencies(),
                                                new Complex(1000,0),
                                                new Complex(500,0),
                                                -10),
                                };            
        }
    }
}
