/*
 * Single-chirp variant: chirpNumber 1 makes Setup load the 2048-sample chirp, and IfResponse keeps
 * only the even FFT bins of the measured spectrum.
 */
using Agilent.ModularInstruments.Core.DspLib;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    class IFAttAlignAlgorithmChirp:IFAttAlignAlgorithm
    {
        internal IFAttAlignAlgorithmChirp()
        { chirpNumber = 1; }
        internal override Complex[] IfResponse(ReceiverModule receiver, SourceModule rfSource, int ifAttenIndex, bool validate)
        {
            Complex[] data=GetIfResponse(receiver, rfSource, ifAttenIndex,validate);
            Complex[] response = new Complex[data.Length/2];
            int j=0;
            // Bin 0 is skipped, so a 2048-point spectrum fills 1023 of the 1024 output slots (bins
            // 2 to 2046), leaving the last slot zero.
            for(int i=0;i<data.Length;i++)
            {
                if(i%2==0 && i>0)
                {
                    response[j++]=data[i];
                }
            }
            return response;
        }    
    }
}
