/*
 * Rebuilds front-end gain points above the normal bands when only one extra band section follows
 * them. Prepare cuts ReferenceList at 0, NORMAL_END_BAND and LAST_BAND, and stores the GetDiffer
 * result of the upper section against the normal section. Handle adds that result to each port's
 * normal-band points with operation.plus and replaces the upper bands of every state in
 * _needHandleState. It then copies points into the remaining states from the state StateReflect
 * picks. Prepare must run before Handle, because Handle reads _gpsaDiffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.Receiver {
    internal class FeGainDataComputationGPSA : FeGainDataComputationBase {
        /// <summary>
        /// The defaults 12 and 20 are always overwritten by the constructor; NORMAL_END_BAND takes
        /// the gpsaband argument.
        /// </summary>
        private int NORMAL_END_BAND = 12;
        private Dictionary<string, List<Point>> _gpsaDiffer;
        private int LAST_BAND = 20;

        internal FeGainDataComputationGPSA(int gpsaband, int total) {
            NORMAL_END_BAND = gpsaband;
            LAST_BAND = total;
        }

        protected override void Prepare() {
            Dictionary<string, List<Point>> normalRefList = null;
            // Here the normal section is always built, whatever the bound, so GetDiffer always
            // gets the result of this call as its second argument.
            normalRefList = GetReferenceList(ReferenceList, 0, NORMAL_END_BAND);
            if (SaveFile) {
                Save("ref_normal", normalRefList);
            }
            Dictionary<string, List<Point>> gpsaRefList = GetReferenceList(ReferenceList, NORMAL_END_BAND, LAST_BAND);
            if (SaveFile) {
                Save("ref_gpsa", gpsaRefList);
            }
            _gpsaDiffer = GetDiffer(gpsaRefList, normalRefList);

            if (SaveFile) {
                Save("dif_gpsa", _gpsaDiffer);
            }
        }

        public override List<FEGain> Handle(List<FEGain> fegainList) {
            // The input is returned as is when its highest band is below NORMAL_END_BAND minus
            // one; with 12, a maximum band of 10 returns and 11 goes on. Empty point lists make
            // Max throw.
            if (fegainList.Max(em => em.PointList.Max(el => el.band)) < NORMAL_END_BAND - 1) {
                return fegainList;
            }
            List<FEGain> ret = CloneList(fegainList, true);
            Dictionary<string, List<Point>> portList = GetPortListFromFeGain(ret, 0, NORMAL_END_BAND);
            if (SaveFile) {
                Save(FileName + "_port_normal", portList);
            }

            Dictionary<string, List<Point>> portList_gpsa = new Dictionary<string, List<Point>>();
            // A _handlingState row is used only when its port key (column 0) is in portList and
            // its reference key (column 1) is in _gpsaDiffer.
            for (int i = 0; i < _handlingState.GetLength(0); i++) {
                if (portList.ContainsKey(_handlingState[i, 0]) && _gpsaDiffer.ContainsKey(_handlingState[i, 1])) {
                    portList_gpsa[_handlingState[i, 0]] = ComputeWholeList(_gpsaDiffer[_handlingState[i, 1]], portList[_handlingState[i, 0]], operation.plus);
                }
            }
            if (SaveFile) {
                Save(FileName + "_port_nf", portList_gpsa);
            }
            if (SaveFile) {
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(null, FileName + "_port_original", ret, "RfResponseCal", FileName);
            }
            foreach (string state in _needHandleState) {
                bool onOff;
                int index = RfResponseUtility.FeGainStateToIndex(RxFeGainStateUtil.ToIntFeGainState(state, out onOff), onOff);
                // Only a GPSA result is needed here; a state that has none keeps its cloned
                // points.
                if (index < ret.Count && portList_gpsa.ContainsKey(state)) {
                    if (ret[index].PointList.Any(em => em.band >= NORMAL_END_BAND)) {
                        // All points from NORMAL_END_BAND upward are removed, so the appended GPSA
                        // points follow the normal points with no older high-band values left.
                        ret[index].PointList.RemoveAll(em => em.band >= NORMAL_END_BAND);
                    }
                    ret[index].PointList.AddRange(portList_gpsa[state]);
                }
            }
            if (SaveFile) {
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(null, FileName + "_port_after", ret, "RfResponseCal", FileName);
            }

            // Every state outside _needHandleState is cleared and refilled with a copy of the
            // state StateReflect(i) returns, taken after the handled states are already rebuilt.
            for (int i = 0; i < ret.Count; i++) {
                string state = RfResponseUtility.FeGainIndexToStringState(i);
                if (!_needHandleState.Contains(state)) {
                    int anotherIndex = StateReflect(i);
                    ret[i].PointList.Clear();
                    ret[i].PointList.AddRange(CloneList(ret[anotherIndex].PointList));
                }
            }
            if (SaveFile) {
                ListFeGainSaveUtil.WriteFeGainStateDataToCSV(null, FileName + "_port_final", ret, "RfResponseCal", FileName);
            }
            return ret;
        }
        /// <summary>
        /// Bands 0-11 map to themselves and bands 12-19 map in order to 0, 1, 2, 4, 5, 7, 9 and 10;
        /// any other band gives -1. These labels are fixed and do not follow the constructor
        /// bounds.
        /// </summary>
        protected override int BandReflect(int bandin) {
            int ret = -1;
            switch (bandin) {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                    ret = bandin;
                    break;
                case 12:
                    ret = 0;
                    break;
                case 13:
                    ret = 1;
                    break;
                case 14:
                    ret = 2;
                    break;
                case 15:
                    ret = 4;
                    break;
                case 16:
                    ret = 5;
                    break;
                case 17:
                    ret = 7;
                    break;
                case 18:
                    ret = 9;
                    break;
                case 19:
                    ret = 10;
                    break;
                default:
                    ret = -1;
                    break;
            }
            return ret;
        }
    }
}
