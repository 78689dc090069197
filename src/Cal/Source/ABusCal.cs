namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.IO;
    using ModularInstruments.Core;
    using Common;
    using Cal.Common;
    using Boards;

    /// <summary>
    /// The whole object is written and read back by ObjectFormatter, so every serialized field
    /// becomes part of the stored cal data format.
    /// </summary>
    [Serializable]
    public class ABusCal : BaseCal
    {
        internal ABusCal()
            : base()
        {
        }

        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class ABusAlignmentOptions : AlignmentOptionsBase
        {
            internal ABusAlignmentOptions()
            {
            }
        }

        protected override void InitializeProperties()
        {
            Name = "A-Bus";
            ID = 0;
            Version = 1;
            DataSource = CalDataSources.Default;
            TimeStamp = DateTime.Now;
            DataSize = 0;
            Temperature = 0.0;
        }

        protected override void InitializeAlignmentOptions()
        {
            AlignOptions = new ABusAlignmentOptions();
        }

        /// <summary>
        /// The following objects should not be serialized.
        /// Their values must be initialized in case the object is null.
        /// For example, deserialize from an older version cal data file.
        /// </summary>
        protected override void InitializeNonSerializedObjects()
        {
            // m_dataSet is not part of the stored data; it is left null after construction and
            // after loading.
            m_dataSet = null;
        }

        /// <summary>
        /// Some object were added in the newer version and should be initialized in case they are null.
        /// For example, deserialize from an older version cal data file.
        /// </summary>
        protected override void InitializeOptionalFields()
        {
        }

        // [Serialization methods]
        internal override Byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            // ToArray returns only the bytes written, not the stream's whole internal buffer.
            ObjectFormatter.Serialize(stream, this);
            Byte[] data = stream.ToArray();
            return data;
        }

        // [Deserialization methods]
        internal static ABusCal Deserialize(Byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            // The `as` cast gives null when the data holds another type, so the next call then
            // throws instead of returning null.
            ABusCal obj = ObjectFormatter.Deserialize(stream) as ABusCal;
            obj.OnDeserialized();
            return obj;
        }

        /// <summary>
        /// Perform the alignment for the A-Bus.
        /// This function is called during runtime alignment process after the CalFactory
        /// creates the module's calibration objects.
        /// </summary>
        /// <param name="exec">alignment manager</param>
        /// <param name="resources">resources allocated for this module, for example, test modules</param>
        /// <param name="options">align options created when module is created from module factory.</param>
        /// <param name="eventArgs">align done status</param>
        [AlignmentMethod("A-Bus Alignment", AlignSequence.AlignPriority.HIGH)]
        [Obfuscation(Exclude = true)]
        public void Align(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs eventArgs)
        {
        }
    }


}
