/*
 * Holds the source selected for each of eight signal roles and tracks whether any selection
 * changed. Each setter goes through Set, which assigns the value and raises NeedApply only on a
 * real change, while Reset writes the defaults and always raises it. FeldMark1Mask turns five of
 * the roles (User0, User1, Pause, Arm and Stop) into one bit mask by calling BitFieldMap for each
 * of them.
 */
using System;
using Agilent.ModularInstruments.Core.Exceptions;
using Agilent.ModularInstruments.Core.Utility;
using Agilent.ModularInstruments.Core.Utility.Etms;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;

namespace Agilent.ModularInstruments.M9214.MoonstoneAPI
{
    public class SourceSignal
    {
        #region private members

        private SignalSources m_User0;
        private SignalSources m_User1;
        private SignalSources m_Pause;
        private SignalSources m_Stop;
        private SignalSources m_Arm;
        private SignalSources m_BurstMrk;
        private SignalSources m_ArbRestart;
        private SignalSources m_SeqAdvance;
        /// <summary>
        /// The constructor leaves this false, and every role keeps the enum's zero value until
        /// Reset or a setter runs.
        /// </summary>
        private Boolean bNeedApply;

        #endregion

        static internal void BitFieldMap(ref int mask, SignalSources valueToMap)
        {
            // A source whose integer value is above 16 or equal to 0 adds no bit, which also keeps
            // the largest shift at 1 << 16.
            if ((int)valueToMap > 16)
                return;

            if ((int)valueToMap == 0)
                return;

            // The range tests above use the original value, so only sources that passed them are
            // remapped: UserEvent moves to Off's bit position and Trigger1 to UserEvent's.
            switch (valueToMap)
            {
                case SignalSources.UserEvent:
                    valueToMap = SignalSources.Off;
                    break;
                case SignalSources.Trigger1:
                    // 1 is Muxed with InputEvent
                    valueToMap = SignalSources.UserEvent;
                    break;
            }

            // Any other source with value n in 1..16 sets bit n, for example n = 5 adds 0x20.
            // Roles that choose the same source OR into the same bit.
            mask |= 1 << ((int)valueToMap);
        }

        internal int FeldMark1Mask
        {
            get
            {
                // BurstMrk, ArbRestart and SeqAdvance are not part of this mask, and the mask is
                // rebuilt from the current selections on every read.
                int mask = 0;

                BitFieldMap(ref mask, User0);
                BitFieldMap (ref mask, User1);
                BitFieldMap (ref mask, Pause);        
                BitFieldMap (ref mask, Arm);          
                BitFieldMap (ref mask, Stop);

                return mask;
            }
        }
        
        internal SourceSignal()
        {
        }

        internal Boolean NeedApply
        {
            get
            {
                return this.bNeedApply;
            }

            set
            {
                this.bNeedApply = value;
            }
        }

        public SignalSources User0
        {
            get { return m_User0; }
            set { Set(ref m_User0, value); }
        }

        public SignalSources User1
        {
            get { return m_User1; }
            set { Set(ref m_User1, value); }
        }

        public SignalSources Pause
        {
            get { return m_Pause; }
            set { Set(ref m_Pause, value); }
        }

        public SignalSources Stop
        {
            get { return m_Stop; }
            set { Set(ref m_Stop, value); }
        }

        public SignalSources Arm
        {
            get { return m_Arm; }
            set { Set(ref m_Arm, value); }
        }

        public SignalSources BurstMrk
        {
            get { return m_BurstMrk; }
            set { Set(ref m_BurstMrk, value); }
        }

        public SignalSources ArbRestart
        {
            get { return m_ArbRestart; }
            set { Set(ref m_ArbRestart, value); }
        }

        public SignalSources SeqAdvance
        {
            get { return m_SeqAdvance; }
            set { Set(ref m_SeqAdvance, value); }
        }

        public void Reset()
        {
            m_User0 = SignalSources.Off;
            m_User1 = SignalSources.Off;
            m_Pause = SignalSources.Off;
            m_Stop = SignalSources.Off;
            m_Arm = SignalSources.SrcEnMark;
            m_BurstMrk = SignalSources.Off;
            m_ArbRestart = SignalSources.Off;
            m_SeqAdvance = SignalSources.Off;
            bNeedApply = true;
        }

        #region Private Methods

        private void Set(ref SignalSources ss, SignalSources value)
        {
            if (ss != value)
            {
                ss = value;
                bNeedApply = true;
            }
        }

        #endregion

    }
}
