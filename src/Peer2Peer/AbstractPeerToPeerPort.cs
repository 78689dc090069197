/*
 * Runs a peer-to-peer transfer port over a VISA session: it stores the session, address space and
 * offset, and starts or stops a peer move through ISessionPeerToPeer. Only master ports start
 * transfers, and the role decides which side is source and which is destination. JobID keeps the
 * job from the last StartAsync, which Stop terminates.
 */
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    internal abstract class AbstractPeerToPeerPort : IPeerToPeerPort
    {
        const int INVALID_JOB_ID = -1;
        private readonly ISessionPeerToPeer mPeerToPeerSession;
        private readonly short mSpace;
        private readonly ulong mOffset;

        /// <summary>
        /// A null session gives VisaSessionID 0 and skips all session calls; JobID starts at -1
        /// until StartAsync runs.
        /// </summary>
        protected AbstractPeerToPeerPort(VisaSession session, short space, ulong offset, int portId)
        {
            mSpace = space;
            mOffset = offset;
            mPeerToPeerSession = session;
            PortID = portId;
            VisaSessionID = session == null ? 0 : session.SessionID;
            JobID = INVALID_JOB_ID;
        }

        public abstract void Prepare(IPeerToPeerArgs args);

        public int PortID { get; protected set; }

        public virtual PeerToPeerPortRoleEnum Role { get; set; }

        public int VisaSessionID { get; protected set; }

        public int JobID { get; private set; }

        public bool IsFifo => false;

        /// <summary>
        /// A MasterProducer moves from this port's space and offset to the peer's, and a
        /// MasterConsumer moves the other way; the move is always issued on this port's own session
        /// ID. Without a session no move happens and JobID becomes 0.
        /// </summary>
        public virtual void StartAsync(int peerVisaSessionId, short peerSpace, ulong peerOffset, long length, out int jobId)
        {
            jobId = 0;
            if (Role != PeerToPeerPortRoleEnum.MasterConsumer && Role != PeerToPeerPortRoleEnum.MasterProducer)
            {
                throw new ComErrorException((int) COMErrorCodes.E_NOTIMPL, "StartAsync must be called on a master port.");
            }
            int sourceSessionID;
            int destinationSessionID;
            short sourceSpace;
            short destinationSpace;
            ulong sourceOffset;
            ulong destinationOffset;
            if (Role == PeerToPeerPortRoleEnum.MasterProducer)
            {
                sourceSessionID = VisaSessionID;
                sourceSpace = mSpace;
                sourceOffset = mOffset;
                destinationSessionID = peerVisaSessionId;
                destinationSpace = peerSpace;
                destinationOffset = peerOffset;
            }
            else
            {
                sourceSessionID = peerVisaSessionId;
                sourceSpace = peerSpace;
                sourceOffset = peerOffset;
                destinationSessionID = VisaSessionID;
                destinationSpace = mSpace;
                destinationOffset = mOffset;
            }

            if (mPeerToPeerSession != null)
            {
                if (length <= 0)
                    length = 1;
                int visaError = mPeerToPeerSession.MoveToPeerAsync(VisaSessionID, sourceSessionID, sourceSpace, sourceOffset, destinationSessionID,
                    destinationSpace, destinationOffset, length, out jobId);
                ProcessVisaError(visaError);
            }

            JobID = jobId;
        }

        /// <summary>
        /// Reports completion at once without checking the job; derived ports may override.
        /// </summary>
        public virtual bool Wait(int timeoutMs)
        {
            return true;
        }

        /// <summary>
        /// Terminates the job from the last StartAsync; before any start that ID is -1.
        /// </summary>
        public virtual void Stop()
        {
            if (mPeerToPeerSession != null)
            {
                int visaError = mPeerToPeerSession.Terminate(VisaSessionID, 0, JobID);
                ProcessVisaError(visaError);
            }
        }

        /// <summary>
        /// VISA uses negative status codes for errors, so only those throw; {0:X} prints the two's
        /// complement form, e.g. -1 as FFFFFFFF.
        /// </summary>
        private void ProcessVisaError(int error)
        {
            if (mPeerToPeerSession != null && error < 0)
            {
                string newError = string.Format("Error Code =0x{0:X} Error Description = {1}", error,
                    mPeerToPeerSession.LastErrorDescription(VisaSessionID));
                throw new ComErrorException((int)COMErrorCodes.E_UNEXPECTED, newError);
            }
        }
    }
}
