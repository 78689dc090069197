namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    /// <summary>
    /// Positions of the modules in the resources handed to the IF response alignment.
    /// </summary>
    public enum eAlignresources
    {
        /// <summary>
        /// Both alignments read resources[0] as the receiver module and resources[1] as the source
        /// module.
        /// </summary>
        Receiver = 0,
        Source = 1
    }

    /// <summary>
    /// Rows of the IF response correction: the polynomial coefficients of the A and B paths'
    /// real and imaginary parts (row 4 holds the phase ramp).
    /// </summary>
    public enum eCalTable
    {
        Areal = 0,
        Aimag = 1,
        Breal = 2,
        Bimag = 3
    }
}
