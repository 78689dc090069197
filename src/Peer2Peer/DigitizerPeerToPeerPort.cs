/*
 * Peer-to-peer port for the digitizer that can only act as a master producer, so transfers run
 * from its space to the peer.
 */
using System.Reflection;
using Agilent.ModularInstruments.Common.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [Obfuscation(Exclude = true)]
    internal class DigitizerPeerToPeerPort : AbstractPeerToPeerPort
    {
        public DigitizerPeerToPeerPort(VisaSession session, short space, ulong offset, int portId)
            : base(session, space, offset, portId)
        {
        }

        /// <summary>
        /// The getter is fixed; setting MasterProducer does nothing and any other role throws with
        /// that role's Description text.
        /// </summary>
        public override PeerToPeerPortRoleEnum Role { get => PeerToPeerPortRoleEnum.MasterProducer;
            set
            {
                if (value != PeerToPeerPortRoleEnum.MasterProducer)
                {
                    throw new ComErrorException((int)COMErrorCodes.E_NOTIMPL, string.Format("{0} is not supported.", Description.GetAttribute(value)));
                }
            }
        }

        /// <summary>
        /// Only NumBytes is reset to 0; all other fields are left as given.
        /// </summary>
        public override void Prepare(IPeerToPeerArgs args)
        {
            args.NumBytes = 0;
        }
    }
}
