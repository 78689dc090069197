/*
 * Declares filter sharing modes and the bit-field names used for two filter mode registers and for
 * input and output filter fields.
 */
namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    /// <summary>
    /// Values are explicit and not contiguous (0, 1, 4, 5, 8), so casting a raw number outside this
    /// set gives an unnamed value.
    /// </summary>
    enum FilterShareModes
    {
        ChannelA = 0,
        Alternating = 1,
        Independent = 4,
        ChannelB = 5,
        None = 8
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    enum FilterMode1BF
    {
        /// <summary>
        /// Mode is pinned to 0 and each later field counts up by one, so a field's value is its
        /// position in the list.
        /// </summary>
        Mode = 0,
        Function,   
        FastUpdate,
        TapCount,    
        RepeatMode,   
        RepeatCount,    
        Interpolation,   
        BOut,   
        AOut,   
        Decimate,    
        Input    
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    enum FilterMode2BF
    {
        Mode = 0,   
        Function,   
        FastUpdate,
        TapCount,   
        DecimationA,   
        DecimationB,   
        SW2
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    enum InputFilterBF
    {
        Dia = 0,
        Dib,    
        Fi
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    enum OutputFilterBF
    {
        Doa = 0,
        Dob,    
        Fo,
    }
}
