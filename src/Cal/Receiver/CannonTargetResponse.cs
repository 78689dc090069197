/*
 * Maps an IF frequency and an output filter to a bandwidth name, then turns that name into the
 * matching Cannon target response creator. DefaultFilterName returns Default, which
 * CreateTargetResponse sends to the 170 MHz creator.
 */
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
    using ModularInstruments;
    using System;

    [Serializable]
    internal class CannonTargetResponse : TargetResponse
    {
        protected override string DefaultFilterName
        {
            get
            {
                return "Default";
            }
        }

        internal override string GetIFFilterName(IfFrequencies iffreq, IfOutputFilters ifFilter)
        {
            // The 82 and 164 MHz filters give 80MHz and 160MHz; every other filter, including 41
            // and 21 MHz, gives 40MHz. At XOverMinus7p5 the 41 and 21 MHz filters get the Verse
            // prefix, so filter21MHz there yields Verse40MHz.
            string bandwidth = (ifFilter == IfOutputFilters.filter82MHz) ? "80MHz" : ((ifFilter == IfOutputFilters.filter164MHz) ? "160MHz" : "40MHz");
            if ((iffreq == IfFrequencies.XOverMinus7p5) && ((ifFilter == IfOutputFilters.filter41MHz) || (ifFilter == IfOutputFilters.filter21MHz)))
            {
                bandwidth = string.Format("Verse{0}", bandwidth);
            }
            return bandwidth;
        }

        /// <summary>
        /// Default, default and 170MHz all select the 170 MHz creator, and a name that matches none
        /// of the seven strings returns null.
        /// </summary>
        protected override TargetResponseCreatorBase CreateTargetResponse(string bandwidth, int size)
        {
            TargetResponseCreatorBase base2 = null;
            if (bandwidth == "160MHz")
            {
                return new CannonMake160MHztargetResponse(size);
            }
            if (bandwidth == "80MHz")
            {
                return new CannonMake80MHztargetResponse(size);
            }
            if (bandwidth == "40MHz")
            {
                return new CannonMake40MHztargetResponse(size);
            }
            if (bandwidth == "Verse40MHz")
            {
                return new CannonMake40MHztargetResponse325(size);
            }
            if (bandwidth == "Default")
            {
                return new CannonMake170MHztargetResponse(size);
            }
            if (bandwidth == "default")
            {
                return new CannonMake170MHztargetResponse(size);
            }
            if (bandwidth == "170MHz")
            {
                return new CannonMake170MHztargetResponse(size);
            }
            return base2;
        }
    }
}
