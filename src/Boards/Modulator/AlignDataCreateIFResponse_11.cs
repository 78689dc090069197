namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator
{
    /// <summary>
    /// IF-response alignment frequencies of the revision 11 modulator, which aligns from 60 MHz.
    /// </summary>
    internal class AlignDataCreateIFResponse_11 : AlignDataCreateIFRespponseBase
    {
        internal AlignDataCreateIFResponse_11(FilterSelection[] table, double[] guaranteeBands4Align)
            : base(table, guaranteeBands4Align)
        {
        }

        protected override void InitConstGurranteeBands()
        {
            // Only the alignment start frequency, 60 MHz, is set by this revision.
            ALIGN_BEGIN_FREQUENCY = 60e6;
        }
    }
}
