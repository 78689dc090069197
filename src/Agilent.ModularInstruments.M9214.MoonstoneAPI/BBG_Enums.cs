namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    public enum UpSampleMode
    {
        Repeat, //replicate input sample n times
        ZeroPad, //pad with zeros at n-1 locations
        /// <summary>
        /// Example with n = 3: input x becomes 3x, 0, 0.
        /// </summary>
        ZeroPadGainAdjust, //pads with zeros and increases input by n
    }
}
