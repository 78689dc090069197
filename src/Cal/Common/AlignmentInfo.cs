namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    /// <summary>
    /// The name and ID of one alignment of the calibration system.
    /// </summary>
    public class AlignmentInfo
    {
        /// <summary>
        /// The alignment's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The alignment's ID (the calibration ID).
        /// </summary>
        public int ID { get; set; }
    }
}
