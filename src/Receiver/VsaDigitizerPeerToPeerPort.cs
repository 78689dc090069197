using Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer;


namespace Agilent.MimeVia.ModuleDriver.TRxModule.Receiver
{
    /// <summary>
    /// This class adds additional arguments to the Prepare function and makes additional checks.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class VsaDigitizerPeerToPeerPort : IPeerToPeerPort
    {
        private readonly ReceiverModule mReceiver;
        private readonly IPeerToPeerPort mDigitizerPort;

        /// <summary>
        /// Wraps a digitizer port. Every member except Prepare is passed straight to the wrapped
        /// port. Prepare goes to the receiver with digitizer-specific arguments.
        /// </summary>
        public VsaDigitizerPeerToPeerPort(ReceiverModule driver, IPeerToPeerPort digitizerPort)
        {
            // Both arguments are required. A null raises the same COM error code, with a message
            // naming the missing one.
            if (driver == null)
                throw new ComErrorException(unchecked((int)0x80044008), "Driver cannot be null.");

            mReceiver = driver;

            if (digitizerPort == null)
                throw new ComErrorException(unchecked((int)0x80044008), "Digitizer port cannot be null.");

            mDigitizerPort = digitizerPort;
        }

        #region IPeerToPeerPort

        /// <summary>
        /// Identifiers and state are read live from the wrapped port and never cached here.
        /// </summary>
        public int PortID
        {
            get { return mDigitizerPort.PortID; }
        }

        public PeerToPeerPortRoleEnum Role
        {
            get
            {
                return mDigitizerPort.Role;
            }
            set
            {
                mDigitizerPort.Role = value;
            }
        }

        public int VisaSessionID
        {
            get { return mDigitizerPort.VisaSessionID; }
        }

        public int JobID
        {
            get { return mDigitizerPort.JobID; }
        }

        public bool IsFifo
        {
            get { return mDigitizerPort.IsFifo; }
        }

        /// <summary>
        /// Prepares the digitizer to transfer data to the controller
        /// </summary>
        /// <param name="args">Arguments for data capture</param>
        public void Prepare(IPeerToPeerArgs args)
        {
            // Only PeerToPeerDigitizerArgs are accepted. Any other IPeerToPeerArgs, or null, is
            // rejected as an incorrect argument type.
            var args2 = args as PeerToPeerDigitizerArgs;
            if (args2 == null)
                throw new ComErrorException(unchecked((int)0x80044002), "Incorrect argument type.");

            // The receiver does the preparation, so the wrapped port's own Prepare is never
            // called.
            mReceiver.PrepareDigitizer(args2);
        }

        /// <summary>
        /// Starts the data transfer asynchronously
        /// </summary>
        /// <param name="peerVisaSessionId">Session ID of the controller</param>
        /// <param name="peerSpace">The memory space of the controller</param>
        /// <param name="peerOffset">The memory offset in the controller's memory to store the data</param>
        /// <param name="length">Length of data to be stored in controller</param>
        /// <param name="jobId">Unique ID to identify transfer request</param>
        public void StartAsync(int peerVisaSessionId, short peerSpace,
            ulong peerOffset, long length, out int jobId)
        {
             // The job id comes back from the wrapped port unchanged.
             mDigitizerPort.StartAsync(peerVisaSessionId, peerSpace,
                peerOffset, length, out jobId);
        }

        /// <summary>
        /// Wait for digitizer data transfer to stop
        /// </summary>
        /// <param name="timeoutMs">duration to wait for the task to complete</param>
        /// <returns> Returns true if the task completed successfully otherwise returns false. </returns>
        public bool Wait(int timeoutMs)
        {
            return mDigitizerPort.Wait(timeoutMs);
        }

        /// <summary>
        /// Stops any current data transfers.
        /// </summary>
        public void Stop()
        {
            mDigitizerPort.Stop();
        }


        #endregion
    }
}
