/*
 * Overrides Create to set the step alignment calibration defaults: mFixAttIndex, the target
 * response, per-filter LO offsets, default pole/zero sets per IF frequency and per-channel path
 * settings. Each of the three inherited collections is filled only when it already exists, so a
 * null one is skipped without error and receives no entries. The path settings cover all nine
 * combinations of IF frequency and output filter. Narrow and Wide get the same flags at every
 * frequency, while Medium switches between Up and Down depending on frequency.
 */
using Agilent.ModularInstruments;
using Agilent.ModularInstruments.Core.DspLib;

using Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    [System.Serializable]
    internal class CannonStepAlignCalAttachConfige : StepAlignCalAttachConfig
    {
        /// <summary>
        /// Create the configure infomation
        /// </summary>
        protected override void Create()
        {

            this.mFixAttIndex = 13;
            this.mTargetRespponse = new CannonTargetResponse();

            // Only Medium gets a non-zero LO offset, -25e6; Narrow and Wide both use 0.0.
            if( null != mIFBwCfg)
            {
                mIFBwCfg[IfOutputFilters.Narrow] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0.0 };
                mIFBwCfg[IfOutputFilters.Wide] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = 0.0 };
                mIFBwCfg[IfOutputFilters.Medium] = new StepCalCfgIFBwFilterUnit { LoFrequencyOffSet = -25e6 };
            }

            if( null != mDefaultPoleZero)
            {
                // Mid and High receive identical pole/zero sets built as separate arrays, so
                // changing one does not change the other. In each set the third pole equals the
                // third zero.
                mDefaultPoleZero[IfFrequencies.Mid] = new PoleZeroData 
                {
                    Pole = new Complex[]
                    {
                        new Complex(1 , 0) ,
                        new Complex(0.997 , 0) ,
                        new Complex(0.4 , 0 )
                    },
 
                    Zero = new Complex[]
                    {
                        new Complex(0.98 , 0) , 
                        new Complex(0.9971 , 0) ,
                        new Complex(0.4 , 0 )
                    }
                };

                mDefaultPoleZero[IfFrequencies.High] = new PoleZeroData 
                {
                    Pole = new Complex[]
                    {
                        new Complex(1 , 0) ,
                        new Complex(0.997 , 0) ,
                        new Complex(0.4 , 0 )
                    },

                    Zero = new Complex[]
                    {
                        new Complex(0.98 , 0) ,
                        new Complex(0.9971 , 0) ,
                        new Complex(0.4 , 0 )
                    }
                };

                // Low matches the other two sets except that its third pole and third zero are
                // -0.4 instead of 0.4.
                mDefaultPoleZero[IfFrequencies.Low] = new PoleZeroData 
                {
                    Pole = new Complex[]
                    {
                        new Complex(1 , 0) ,
                        new Complex(0.997 , 0) ,
                        new Complex(-0.4 , 0 )
                    },

                    Zero = new Complex[]
                    {
                        new Complex(0.98 , 0) ,
                        new Complex(0.9971 , 0) ,
                        new Complex(-0.4 , 0 )
                    }
                };
            }

            // Each key is a newly created IFChannel, and reassigning the local ifpath afterwards
            // does not alter keys already stored. Every Narrow entry uses true, true and every
            // Wide entry uses false, true, both with StepCalDataName.None.
            if( null != mPathAdditiionalCfg)
            {
                IRxIFChannel ifpath = new IFChannel(IfFrequencies.High, IfOutputFilters.Narrow);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(true, true, StepCalDataName.None);

                ifpath = new IFChannel(IfFrequencies.High, IfOutputFilters.Wide);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(false, true, StepCalDataName.None);

                ifpath = new IFChannel(IfFrequencies.High, IfOutputFilters.Medium);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(false, false, StepCalDataName.Up);

                ifpath = new IFChannel(IfFrequencies.Mid, IfOutputFilters.Narrow);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(true, true , StepCalDataName.None);

                ifpath = new IFChannel(IfFrequencies.Mid, IfOutputFilters.Wide);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(false, true, StepCalDataName.None);

                ifpath = new IFChannel(IfFrequencies.Mid, IfOutputFilters.Medium);
                // Mid is the only frequency whose Medium entry uses StepCalDataName.Down; the High
                // and Low Medium entries use Up.
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(false , false, StepCalDataName.Down);

                ifpath = new IFChannel(IfFrequencies.Low, IfOutputFilters.Narrow);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(true , true, StepCalDataName.None);

                ifpath = new IFChannel(IfFrequencies.Low, IfOutputFilters.Wide);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(false, true, StepCalDataName.None);

                ifpath = new IFChannel(IfFrequencies.Low, IfOutputFilters.Medium);
                mPathAdditiionalCfg[ifpath] = new StepCalPathAdditionalCFG(false, false, StepCalDataName.Up);
            }             
        }
    }
}
