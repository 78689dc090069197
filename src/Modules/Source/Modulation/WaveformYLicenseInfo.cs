using System;
using System.Collections.Generic;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Source.Modulation
{
    /// <summary>
    /// Table of Y licenses for one license model. Each entry pairs a Y license name, version and
    /// description with the bundle of physical licenses it covers. The table is filled once, in the
    /// constructor, and only read after that.
    /// </summary>
    class WaveformYLicenseInfo
    {
        /// <summary>
        /// Every bundle entry and every Y license below uses this version, so GetYLicenses finds
        /// entries only for a version equal to this one.
        /// </summary>
        public static readonly string Version_1_000 = "1.000";

        /// <summary>
        /// Entries stay in the order they were registered. Duplicate Y license names or duplicate
        /// bundles are not checked for.
        /// </summary>
        private List<YLicenseInfoEntry> mYLicenseInfoList;
        /// <summary>
        /// Set by the first GetInstance call and never replaced or cleared afterwards.
        /// </summary>
        private static WaveformYLicenseInfo m_Instance = null;

        /// <summary>
        /// Private, so GetInstance is the only way to build the table.
        /// </summary>
        private WaveformYLicenseInfo(string licenseModelName)
        {
            // The list must exist before the table is generated, because the generate method
            // appends to it. Moving this line after the call would throw NullReferenceException on
            // the first add.
            mYLicenseInfoList = new List<YLicenseInfoEntry>();

            // The table is filled only for M9421A, in any letter case. Any other model name leaves
            // it empty, so every lookup returns an empty list. A null name throws
            // NullReferenceException from this Equals call.
            if (licenseModelName.Equals("M9421A", StringComparison.InvariantCultureIgnoreCase))
            {
                GenerateSupportedYLicenseList_M9421A();
            }
        }

        /// <summary>
        /// Appends one Y license entry with no duplicate check. Each call below passes its own
        /// freshly built array, even where the contents match another bundle, so editing one
        /// bundle's array never changes another's.
        /// </summary>
        private void AddBundleWithStdOpts(string YLicenseName, string version, string description, PhysicalLicenseBundleEntryInfo[] waveformLicense)
        {
            mYLicenseInfoList.Add(new YLicenseInfoEntry(YLicenseName, version, description, waveformLicense));
        }

        /// <summary>
        /// Only the first call's licenseModelName takes effect. Later calls return the same
        /// instance whatever name they pass, so a later call with a different model does not
        /// rebuild the table.
        /// </summary>
        public static WaveformYLicenseInfo GetInstance(string licenseModelName)
        {
            if (m_Instance == null)
            {
                // Construction finishes, including the whole table, before the instance is
                // published here.
                m_Instance = new WaveformYLicenseInfo(licenseModelName);
            }
            return m_Instance;
        }

        /// <summary>
        /// Returns every Y license whose bundle contains a physical license with this name and
        /// version. The FwRev stored on each bundle entry plays no part in the match. One component
        /// usually maps to several Y licenses. For example, "N7602B-9FP" with "1.000" returns
        /// Y9071B-2, Y9071B-3, Y9071C-2 and Y9071C-3, in that order.
        /// </summary>
        public List<YLicenseInfoEntry> GetYLicenses(string waveformLicenseName, string version)
        {
            if (m_Instance == null || mYLicenseInfoList == null)
            {
                return null;
            }

            // A new list on every call, so callers may modify it without touching the table. When
            // no bundle matches, the result is empty rather than null.
            List<YLicenseInfoEntry> yLicenseEntries = new List<YLicenseInfoEntry>();
            // Result order follows registration order in the generate method, with B entries ahead
            // of their C twins where they were added first.
            foreach (YLicenseInfoEntry yLicenseEntry in mYLicenseInfoList)
            {
                foreach (PhysicalLicenseBundleEntryInfo waveformLicense in yLicenseEntry.WaveformLicense)
                {
                    // Name and version must both be equal. Unlike the model-name check, no
                    // case-insensitive comparison is asked for here, and the version must be
                    // passed in the same form as Version_1_000.
                    if (waveformLicense.Name.Equals(waveformLicenseName) && waveformLicense.Version.Equals(version))
                    {
                        yLicenseEntries.Add(yLicenseEntry);
                        // Stops scanning this bundle after the first hit. A Y license is therefore
                        // added at most once, even if its bundle listed the same component twice.
                        break;
                    }
                }
            }
            return yLicenseEntries;
        }

        /// <summary>
        /// Registration order here is the order lookups return results in. Most families are
        /// registered twice, once under a B name and once under a C name with an identical bundle.
        /// A lookup by a shared component therefore returns both.
        /// </summary>
        private void GenerateSupportedYLicenseList_M9421A()
        {
            ///////////////////////////////////////////////////////////////////////////////
            // GSM/EDGE
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] GSM_EDGE_Waveform_2 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7602B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7602B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-FFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-QFP", Version_1_000, FwRev.Cannon2_5),

                new PhysicalLicenseBundleEntryInfo("N7602B-U01", Version_1_000, FwRev.Cannon2_5)
            };
            // Y9071B-2 and Y9071B-3 have identical bundles, so a lookup by any N7602B name here
            // cannot tell them apart.
            AddBundleWithStdOpts("Y9071B-2", Version_1_000, "GSM/EDGE Measurement Application", GSM_EDGE_Waveform_2);

            ///////////////////////////////////////////////////////////////////////////////
            // EDGE Evolution
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] EDGE_Evolution_Waveform_3 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7602B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7602B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-FFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-QFP", Version_1_000, FwRev.Cannon2_5),

                new PhysicalLicenseBundleEntryInfo("N7602B-U01", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9071B-3", Version_1_000, "EDGE Evolution Measurement Application", EDGE_Evolution_Waveform_3);

            ///////////////////////////////////////////////////////////////////////////////
            // GSM/EDGE
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] GSM_EDGE_Waveform_2_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7602B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7602B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-FFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-QFP", Version_1_000, FwRev.Cannon2_5),

                new PhysicalLicenseBundleEntryInfo("N7602B-U01", Version_1_000, FwRev.Cannon2_5)
            };
            // Same bundle as Y9071B-2, registered under the C name. It is kept as a separate
            // array, so a change meant for both has to be made in both places.
            AddBundleWithStdOpts("Y9071C-2", Version_1_000, "GSM/EDGE Measurement Application", GSM_EDGE_Waveform_2_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // EDGE Evolution
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] EDGE_Evolution_Waveform_3_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7602B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7602B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-FFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7602B-QFP", Version_1_000, FwRev.Cannon2_5),

                new PhysicalLicenseBundleEntryInfo("N7602B-U01", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9071C-3", Version_1_000, "EDGE Evolution Measurement Application", EDGE_Evolution_Waveform_3_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // cdma2000
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] cdma2000_Waveform =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7601B-9FP", Version_1_000, FwRev.Cannon2_5),

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7601B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7601B-QFP", Version_1_000, FwRev.Cannon2_5),

                new PhysicalLicenseBundleEntryInfo("N7601B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7601B-U02", Version_1_000, FwRev.Cannon2_5)
            };
            // The N7601B-9FP name also appears in the two CDMA1xEVDO bundles further down. A
            // lookup by "N7601B-9FP" therefore returns both cdma2000 entries and both EVDO
            // entries, four in all.
            AddBundleWithStdOpts("Y9072B-2", Version_1_000, "cdma2000 Measurement Application", cdma2000_Waveform);

            ///////////////////////////////////////////////////////////////////////////////
            // cdma2000
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] cdma2000_Waveform_2 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7601B-9FP", Version_1_000, FwRev.Cannon2_5),

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7601B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7601B-QFP", Version_1_000, FwRev.Cannon2_5),

                new PhysicalLicenseBundleEntryInfo("N7601B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7601B-U02", Version_1_000, FwRev.Cannon2_5)
            };
            // C twin of Y9072B-2, with an identical bundle.
            AddBundleWithStdOpts("Y9072C-2", Version_1_000, "cdma2000 Measurement Application", cdma2000_Waveform_2);

            /////////////////////////////////////////////////////////////////////////////////
            //// 3GPP FDD v2 (W-CDMA/HSDPA)
            /////////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WCDMA_HSDPA_Waveform_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7600B-9FP", Version_1_000, FwRev.Cannon2_5),  // auto

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7600B-EFP", Version_1_000, FwRev.Cannon2_5),  // i_od
                new PhysicalLicenseBundleEntryInfo("N7600B-FFP", Version_1_000, FwRev.Cannon2_5),  // q_od
                new PhysicalLicenseBundleEntryInfo("N7600B-QFP", Version_1_000, FwRev.Cannon2_5),  // i_ltc_q13atc

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7600B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U02", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U03", Version_1_000, FwRev.Cannon2_5)
            };
            // All six N7600B Y licenses (B-1, B-2, B-3 and the C versions) carry the same seven
            // components. A lookup by "N7600B-9FP" returns all six.
            AddBundleWithStdOpts("Y9073B-1", Version_1_000, "W-CDMA Measurement Application", WCDMA_HSDPA_Waveform_1);

            ///////////////////////////////////////////////////////////////////////////////
            // 3GPP FDD v2 (W-CDMA/HSDPA)
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WCDMA_HSDPA_Waveform_1_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7600B-9FP", Version_1_000, FwRev.Cannon2_5),  // auto

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7600B-EFP", Version_1_000, FwRev.Cannon2_5),  // i_od
                new PhysicalLicenseBundleEntryInfo("N7600B-FFP", Version_1_000, FwRev.Cannon2_5),  // q_od
                new PhysicalLicenseBundleEntryInfo("N7600B-QFP", Version_1_000, FwRev.Cannon2_5),  // i_ltc_q13atc

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7600B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U02", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U03", Version_1_000, FwRev.Cannon2_5)
            };
            // Same component list as Y9073B-1. Only the Y name and description differ.
            AddBundleWithStdOpts("Y9073B-2", Version_1_000, "HSDPA/HSUPA Measurement Application", WCDMA_HSDPA_Waveform_1_1);

            ///////////////////////////////////////////////////////////////////////////////
            // 3GPP FDD v3 (HSPA)
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] HSPA_Waveform_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7600B-9FP", Version_1_000, FwRev.Cannon2_5),  // auto

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7600B-EFP", Version_1_000, FwRev.Cannon2_5),  // i_od
                new PhysicalLicenseBundleEntryInfo("N7600B-FFP", Version_1_000, FwRev.Cannon2_5),  // q_od
                new PhysicalLicenseBundleEntryInfo("N7600B-QFP", Version_1_000, FwRev.Cannon2_5),  // i_ltc_q13atc

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7600B-U01", Version_1_000, FwRev.Cannon2_5),  // N7600B_1_q13atc, N7600B_1_q13atc_tx
                new PhysicalLicenseBundleEntryInfo("N7600B-U02", Version_1_000, FwRev.Cannon2_5),  // N7600B_1_q13atc_tx
                new PhysicalLicenseBundleEntryInfo("N7600B-U03", Version_1_000, FwRev.Cannon2_5)   // N7600B_1_q13atc
            };
            // Same components as the other N7600B bundles. The trailing comments differ, but the
            // matched data does not.
            AddBundleWithStdOpts("Y9073B-3", Version_1_000, "HSPA+ Measurement Application", HSPA_Waveform_1);

            ///////////////////////////////////////////////////////////////////////////////
            // 3GPP FDD v2 (W-CDMA/HSDPA)
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WCDMA_HSDPA_Waveform_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7600B-9FP", Version_1_000, FwRev.Cannon2_5),  // auto

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7600B-EFP", Version_1_000, FwRev.Cannon2_5),  // i_od
                new PhysicalLicenseBundleEntryInfo("N7600B-FFP", Version_1_000, FwRev.Cannon2_5),  // q_od
                new PhysicalLicenseBundleEntryInfo("N7600B-QFP", Version_1_000, FwRev.Cannon2_5),  // i_ltc_q13atc

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7600B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U02", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U03", Version_1_000, FwRev.Cannon2_5)
            };
            // C twin of Y9073B-1.
            AddBundleWithStdOpts("Y9073C-1", Version_1_000, "W-CDMA Measurement Application", WCDMA_HSDPA_Waveform_1_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // 3GPP FDD v2 (W-CDMA/HSDPA)
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WCDMA_HSDPA_Waveform_1_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7600B-9FP", Version_1_000, FwRev.Cannon2_5),  // auto

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7600B-EFP", Version_1_000, FwRev.Cannon2_5),  // i_od
                new PhysicalLicenseBundleEntryInfo("N7600B-FFP", Version_1_000, FwRev.Cannon2_5),  // q_od
                new PhysicalLicenseBundleEntryInfo("N7600B-QFP", Version_1_000, FwRev.Cannon2_5),  // i_ltc_q13atc

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7600B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U02", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7600B-U03", Version_1_000, FwRev.Cannon2_5)
            };
            // C twin of Y9073B-2.
            AddBundleWithStdOpts("Y9073C-2", Version_1_000, "HSDPA/HSUPA Measurement Application", WCDMA_HSDPA_Waveform_1_1_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // 3GPP FDD v3 (HSPA)
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] HSPA_Waveform_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo("N7600B-9FP", Version_1_000, FwRev.Cannon2_5),  // auto

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7600B-EFP", Version_1_000, FwRev.Cannon2_5),  // i_od
                new PhysicalLicenseBundleEntryInfo("N7600B-FFP", Version_1_000, FwRev.Cannon2_5),  // q_od
                new PhysicalLicenseBundleEntryInfo("N7600B-QFP", Version_1_000, FwRev.Cannon2_5),  // i_ltc_q13atc

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7600B-U01", Version_1_000, FwRev.Cannon2_5),  // N7600B_1_q13atc, N7600B_1_q13atc_tx
                new PhysicalLicenseBundleEntryInfo("N7600B-U02", Version_1_000, FwRev.Cannon2_5),  // N7600B_1_q13atc_tx
                new PhysicalLicenseBundleEntryInfo("N7600B-U03", Version_1_000, FwRev.Cannon2_5)   // N7600B_1_q13atc
            };
            // C twin of Y9073B-3.
            AddBundleWithStdOpts("Y9073C-3", Version_1_000, "HSPA+ Measurement Application", HSPA_Waveform_1_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // 802.16
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WiMAX_Waveform =
            {
                new PhysicalLicenseBundleEntryInfo( "N7615B-9FP", Version_1_000, FwRev.Cannon2_5 ),            // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7615B-EFP", Version_1_000, FwRev.Cannon2_5 ),            // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7615B-QFP", Version_1_000, FwRev.Cannon2_5 ),            // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7615B-RFP", Version_1_000, FwRev.Cannon2_5 ),
            };
            // Registered only under a C name. No B entry exists for this family, so a lookup by
            // any N7615B name returns just Y9075C-2.
            AddBundleWithStdOpts("Y9075C-2", Version_1_000, "802.16 OFDMA Measurement Application", WiMAX_Waveform);

            ///////////////////////////////////////////////////////////////////////////////
            // cdma1xEV-DO Release 0
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] cdma1xEVDO_Rel_0 =
            {
                new PhysicalLicenseBundleEntryInfo( "N7601B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7601B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-FFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7601B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-RFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7603B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-SFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7603B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-U01", Version_1_000, FwRev.Cannon2_5 ),         // Y7604B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-U02", Version_1_000, FwRev.Cannon2_5 ),         // Y7604B (& YFM35BXXX0I0) on A7800
            };
            // Shares N7601B-9FP, N7601B-U01 and N7601B-U02 with the cdma2000 bundles. Those three
            // names therefore also return the cdma2000 entries.
            AddBundleWithStdOpts("Y9076B-1", Version_1_000, "CDMA1xEVDO Measurement Application", cdma1xEVDO_Rel_0);

            // Separate array with the same contents as the bundle above, used for the C name.
            PhysicalLicenseBundleEntryInfo[] cdma1xEVDO_Rel_0_2nd =
            {
                new PhysicalLicenseBundleEntryInfo( "N7601B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7601B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-FFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7601B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-RFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7603B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-SFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7603B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-U01", Version_1_000, FwRev.Cannon2_5 ),         // Y7604B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7601B-U02", Version_1_000, FwRev.Cannon2_5 ),         // Y7604B (& YFM35BXXX0I0) on A7800
            };
            // C twin of Y9076B-1.
            AddBundleWithStdOpts("Y9076C-1", Version_1_000, "CDMA1xEVDO Measurement Application", cdma1xEVDO_Rel_0_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // WLAN
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_1 =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-EFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7702B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-QFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
            };
            // N7617B-9FP appears in nine WLAN bundles (B-2, B-3, B-4, B-6, B-8 and C-2, C-3, C-4,
            // C-6). A lookup by that name returns all nine. Y9077C-8 lacks it.
            AddBundleWithStdOpts("Y9077B-2", Version_1_000, "WLAN 802.11a/b/g Measurement Application", WLAN_Orig_1);

            // Shares N7617B-FFP, HFP, RFP and SFP only with its C twin, Y9077C-3.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_3 =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-FFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7615B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-HFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7615B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-RFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-SFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7702B on A7800
            };
            AddBundleWithStdOpts("Y9077B-3", Version_1_000, "WLAN 802.11n Measurement Application", WLAN_Orig_3);

            // N7617B-U01 and U02 also appear in Y9077B-8 below, so lookups by them return 802.11ac
            // and 802.11ax entries together.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_4 =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-GFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7615B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-TFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-U01", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B, Y7702B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-U02", Version_1_000, FwRev.Cannon2_5 )          // Y7615B on A7800
            };
            AddBundleWithStdOpts("Y9077B-4", Version_1_000, "WLAN 802.11ac Measurement Application", WLAN_Orig_4);

            // N7617B-JFP and UFP appear only here and in the C twin.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_6 =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-JFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-UFP", Version_1_000, FwRev.Cannon2_5 )          // Y7700B on A7800
            };
            AddBundleWithStdOpts("Y9077B-6", Version_1_000, "WLAN 802.11ah Measurement Application", WLAN_Orig_6);

            // The only B bundle built on XA19 instead of Cannon2_5. It also holds an N9077B name,
            // which no other bundle carries, so "N9077B-8FP" finds only Y9077B-8. The FwRev values
            // do not take part in matching.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_8 =
            {
                new PhysicalLicenseBundleEntryInfo( "N9077B-8FP", Version_1_000, FwRev.XA19 ),              // 2 pair MIMO DPoo
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.XA19 ),              // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-VFP", Version_1_000, FwRev.XA19 ),              // Y7700B (& YFM35BOOT0I5) on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-U01", Version_1_000, FwRev.XA19 ),              // fake U100
                new PhysicalLicenseBundleEntryInfo( "N7617B-U02", Version_1_000, FwRev.XA19 )                // fake U200
            };
            AddBundleWithStdOpts("Y9077B-8", Version_1_000, "WLAN 802.11ax Measurement Application", WLAN_Orig_8);

            // A single-component bundle. Only a lookup by "N9077B-MFP" finds this entry.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_M =
            {
                new PhysicalLicenseBundleEntryInfo( "N9077B-MFP", Version_1_000, FwRev.XA19 )               /* 2 pair MIMO DP201 required */
            };
            AddBundleWithStdOpts("Y9077B-M", Version_1_000, "WLAN 802.11ax OFDMA Measurement", WLAN_Orig_M);

            // A single-component bundle, found only by "N9077B-AFP".
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_A =
            {
                new PhysicalLicenseBundleEntryInfo( "N9077B-AFP", Version_1_000, FwRev.XA19 )
            };
            AddBundleWithStdOpts("Y9077B-A", Version_1_000, "WLAN Minor Enhancements", WLAN_Orig_A);

            // C twin of Y9077B-2.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_2_2nd =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-EFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7702B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-QFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
            };
            AddBundleWithStdOpts("Y9077C-2", Version_1_000, "WLAN 802.11a/b/g Measurement Application", WLAN_Orig_2_2nd);

            // C twin of Y9077B-3.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_3_2nd =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-FFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7615B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-HFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7615B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-RFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-SFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7702B on A7800
            };
            AddBundleWithStdOpts("Y9077C-3", Version_1_000, "WLAN 802.11n Measurement Application", WLAN_Orig_3_2nd);

            // C twin of Y9077B-4.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_4_2nd =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-GFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7615B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-TFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-U01", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B, Y7702B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-U02", Version_1_000, FwRev.Cannon2_5 )          // Y7615B on A7800
            };
            AddBundleWithStdOpts("Y9077C-4", Version_1_000, "WLAN 802.11ac Measurement Application", WLAN_Orig_4_2nd);

            // C twin of Y9077B-6.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_6_2nd =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-9FP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-JFP", Version_1_000, FwRev.Cannon2_5 ),         // Y7700B on A7800
                new PhysicalLicenseBundleEntryInfo( "N7617B-UFP", Version_1_000, FwRev.Cannon2_5 )          // Y7700B on A7800
            };
            AddBundleWithStdOpts("Y9077C-6", Version_1_000, "WLAN 802.11ah Measurement Application", WLAN_Orig_6_2nd);

            // Unlike Y9077B-8, this C entry holds only N7617B-VFP, tagged Cannon2_6 where the B
            // bundle tags it XA19. Because matching ignores FwRev, a lookup by "N7617B-VFP"
            // returns Y9077B-8, Y9077C-8 and Y9077C-M together.
            PhysicalLicenseBundleEntryInfo[] WLAN_Orig_8_2nd =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-VFP", Version_1_000, FwRev.Cannon2_6 )          // Y7700B (& YFM35BOOT0I5) on A7800
            };
            AddBundleWithStdOpts("Y9077C-8", Version_1_000, "WLAN 802.11ax Measurement Application", WLAN_Orig_8_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // WLAN 802.11ac 1024 QAM Measurements
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WLAN_H =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-U03", Version_1_000, FwRev.Cannon2_6 ),         // ~ Y7615B fw code incl (bundle fw rev code same as 7700B)
            };
            // N7617B-U03 appears only in this bundle, so a lookup by it returns just Y9077C-H. It
            // has no B counterpart.
            AddBundleWithStdOpts("Y9077C-H", Version_1_000, "WLAN 802.11ac 1024 QAM Measurements", WLAN_H);

            ///////////////////////////////////////////////////////////////////////////////
            // WLAN 802.11ax OFDMA
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] WLAN_M =
            {
                new PhysicalLicenseBundleEntryInfo( "N7617B-VFP", Version_1_000, FwRev.Cannon2_6 )          // Y7700B (& YFM35BOOT0I5) on A7800
            };
            // Holds the same single component as Y9077C-8. Every lookup that finds one of them
            // also finds the other.
            AddBundleWithStdOpts("Y9077C-M", Version_1_000, "WLAN 802.11ax OFDMA Measurement", WLAN_M);


            ///////////////////////////////////////////////////////////////////////////////
            // TD-SCDMA, branched from 09060A
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] TD_SCDMA_Wav_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7612B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to the one in 09062, gives the unique ID
                new PhysicalLicenseBundleEntryInfo( "N7612B-EFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-QFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U01", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U02", Version_1_000, FwRev.Cannon2_5 )
            };
            // Y9079B-1 and Y9079B-2 carry identical N7612B bundles, and so do their C twins. A
            // lookup by any of these names returns all four.
            AddBundleWithStdOpts("Y9079B-1", Version_1_000, "TD-SCDMA Measurement Application", TD_SCDMA_Wav_1);

            // Same contents as the bundle above, in a separate array.
            PhysicalLicenseBundleEntryInfo[] TD_SCDMA_Wav_1_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7612B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to the one in 09062, gives the unique ID
                new PhysicalLicenseBundleEntryInfo( "N7612B-EFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-QFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U01", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U02", Version_1_000, FwRev.Cannon2_5 )
            };
            AddBundleWithStdOpts("Y9079B-2", Version_1_000, "TD-SCDMA Measurements with HSDPA/8PSK", TD_SCDMA_Wav_1_1);

            ///////////////////////////////////////////////////////////////////////////////
            // TD-SCDMA, branched from 09060A
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] TD_SCDMA_Wav_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7612B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to the one in 09062, gives the unique ID
                new PhysicalLicenseBundleEntryInfo( "N7612B-EFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-QFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U01", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U02", Version_1_000, FwRev.Cannon2_5 )
            };
            // C twin of Y9079B-1.
            AddBundleWithStdOpts("Y9079C-1", Version_1_000, "TD-SCDMA Measurement Application", TD_SCDMA_Wav_1_2nd);

            // C twin of Y9079B-2.
            PhysicalLicenseBundleEntryInfo[] TD_SCDMA_Wav_1_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7612B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to the one in 09062, gives the unique ID
                new PhysicalLicenseBundleEntryInfo( "N7612B-EFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-QFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U01", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7612B-U02", Version_1_000, FwRev.Cannon2_5 )
            };
            AddBundleWithStdOpts("Y9079C-2", Version_1_000, "TD-SCDMA Measurements with HSDPA/8PSK", TD_SCDMA_Wav_1_1_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // 3GPP FDD (LTE), branched from 09060A
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] LTE_FDD_Waveform_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7624B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to one in 09063A, gives unique ID ...
                new PhysicalLicenseBundleEntryInfo( "N7624B-HFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-SFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license
                new PhysicalLicenseBundleEntryInfo("N7624B-U01", Version_1_000, FwRev.Cannon2_5),  // container, firmware on dpoo
                new PhysicalLicenseBundleEntryInfo("N7624B-U02", Version_1_000, FwRev.Cannon2_5),  // physical L2 PWG
                new PhysicalLicenseBundleEntryInfo("N7624B-U03", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7624B-U04", Version_1_000, FwRev.Cannon2_5)
            };
            // The three FDD bundles grow in steps. The -1 bundle lacks JFP and TFP. The -3 bundle
            // adds NFP and U05 but leaves out SFP and TFP. So a lookup by "N7624B-SFP" returns -1
            // and -2, but not -3.
            AddBundleWithStdOpts("Y9080B-1", Version_1_000, "LTE Measurement Application", LTE_FDD_Waveform_1);

            // Adds JFP and TFP over the -1 bundle. Those two names match only -2 here and in its C
            // twin.
            PhysicalLicenseBundleEntryInfo[] LTE_FDD_Waveform_1_2 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7624B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these are hardwired in to gives the unique ID (and might be in our ptr ??) ...
                new PhysicalLicenseBundleEntryInfo( "N7624B-HFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-JFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-SFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-TFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7624B-U01", Version_1_000, FwRev.Cannon2_5),  // container, firmware on dpoo
                new PhysicalLicenseBundleEntryInfo("N7624B-U02", Version_1_000, FwRev.Cannon2_5),  // phycical L2 PWG
                new PhysicalLicenseBundleEntryInfo("N7624B-U03", Version_1_000, FwRev.Cannon2_5),  // E12920A_CS_LPM
                new PhysicalLicenseBundleEntryInfo("N7624B-U04", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9080B-2", Version_1_000, "LTE-Adv FDD Measurement Application", LTE_FDD_Waveform_1_2);

            // N7624B-NFP is the one entry in this bundle tagged XA19. Its neighbours are
            // Cannon2_5. It also differs from the C twin, which keeps SFP and TFP that this bundle
            // lacks.
            PhysicalLicenseBundleEntryInfo[] LTE_FDD_Waveform_1_3 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7624B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these are hardwired in to gives the unique ID (and might be in our ptr ??) ...
                new PhysicalLicenseBundleEntryInfo( "N7624B-HFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-JFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-NFP", Version_1_000, FwRev.XA19 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7624B-U01", Version_1_000, FwRev.Cannon2_5),  // container, firmware on dpoo
                new PhysicalLicenseBundleEntryInfo("N7624B-U02", Version_1_000, FwRev.Cannon2_5),  // physical L2 PWG
                new PhysicalLicenseBundleEntryInfo("N7624B-U03", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7624B-U04", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7624B-U05", Version_1_000, FwRev.Cannon2_5)
            };
            // N7624B-U05 is also listed in both LTE-Adv TDD bundles. A lookup by "N7624B-U05"
            // returns Y9080B-3, Y9080C-3, Y9082B-2 and Y9082C-2.
            AddBundleWithStdOpts("Y9080B-3", Version_1_000, "NB-IoT and eMTC Measurements", LTE_FDD_Waveform_1_3);

            // C twin of Y9080B-1.
            PhysicalLicenseBundleEntryInfo[] LTE_FDD_Waveform_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7624B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to one in 09063A, gives unique ID ...
                new PhysicalLicenseBundleEntryInfo( "N7624B-HFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-SFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license
                new PhysicalLicenseBundleEntryInfo("N7624B-U01", Version_1_000, FwRev.Cannon2_5),  // container, firmware on dpoo
                new PhysicalLicenseBundleEntryInfo("N7624B-U02", Version_1_000, FwRev.Cannon2_5),  // physical L2 PWG
                new PhysicalLicenseBundleEntryInfo("N7624B-U03", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7624B-U04", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9080C-1", Version_1_000, "LTE Measurement Application", LTE_FDD_Waveform_1_2nd);

            // C twin of Y9080B-2.
            PhysicalLicenseBundleEntryInfo[] LTE_FDD_Waveform_1_2_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7624B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these are hardwired in to gives the unique ID (and might be in our ptr ??) ...
                new PhysicalLicenseBundleEntryInfo( "N7624B-HFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-JFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-SFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-TFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7624B-U01", Version_1_000, FwRev.Cannon2_5),  // container, firmware on dpoo
                new PhysicalLicenseBundleEntryInfo("N7624B-U02", Version_1_000, FwRev.Cannon2_5),  // phycical L2 PWG
                new PhysicalLicenseBundleEntryInfo("N7624B-U03", Version_1_000, FwRev.Cannon2_5),  // E12920A_CS_LPM
                new PhysicalLicenseBundleEntryInfo("N7624B-U04", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9080C-2", Version_1_000, "LTE-Adv FDD Measurement Application", LTE_FDD_Waveform_1_2_2nd);

            // Not an exact twin of Y9080B-3. This C bundle also lists N7624B-SFP and TFP, so
            // lookups by those names find Y9080C-3 but not Y9080B-3.
            PhysicalLicenseBundleEntryInfo[] LTE_FDD_Waveform_1_3_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7624B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these are hardwired in to gives the unique ID (and might be in our ptr ??) ...
                new PhysicalLicenseBundleEntryInfo( "N7624B-HFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-JFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-NFP", Version_1_000, FwRev.XA19 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-SFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7624B-TFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7624B-U01", Version_1_000, FwRev.Cannon2_5),  // container, firmware on dpoo
                new PhysicalLicenseBundleEntryInfo("N7624B-U02", Version_1_000, FwRev.Cannon2_5),  // physical L2 PWG
                new PhysicalLicenseBundleEntryInfo("N7624B-U03", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7624B-U04", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7624B-U05", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9080C-3", Version_1_000, "NB-IoT and eMTC Measurements", LTE_FDD_Waveform_1_3_2nd);

            ///////////////////////////////////////////////////////////////////////////////
            // Bluetooth
            ///////////////////////////////////////////////////////////////////////////////
            PhysicalLicenseBundleEntryInfo[] Bluetooth_Waveform_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7606B-9FP", Version_1_000, FwRev.Cannon2_5 ),  // u3001 on dpoo

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7606B-QFP", Version_1_000, FwRev.Cannon2_5),  // groups generate the bluetooth waveforms
                new PhysicalLicenseBundleEntryInfo("N7606B-RFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7606B-SFP", Version_1_000, FwRev.Cannon2_5),

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7606B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7606B-U02", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7606B-U03", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9081B-2", Version_1_000, "Bluetooth Measurement Application", Bluetooth_Waveform_1);

            // C twin of Y9081B-2.
            PhysicalLicenseBundleEntryInfo[] Bluetooth_Waveform_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7606B-9FP", Version_1_000, FwRev.Cannon2_5 ),  // u3001 on dpoo

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7606B-QFP", Version_1_000, FwRev.Cannon2_5),  // groups generate the bluetooth waveforms
                new PhysicalLicenseBundleEntryInfo("N7606B-RFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7606B-SFP", Version_1_000, FwRev.Cannon2_5),

                /// these ones control (hardwired in?) to give random number sequence
                new PhysicalLicenseBundleEntryInfo("N7606B-U01", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7606B-U02", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7606B-U03", Version_1_000, FwRev.Cannon2_5)
            };
            AddBundleWithStdOpts("Y9081C-2", Version_1_000, "Bluetooth Measurement Application", Bluetooth_Waveform_1_2nd);

            // The -1 TDD bundle lacks JFP, TFP and the N7624B entry that the -2 bundle carries.
            PhysicalLicenseBundleEntryInfo[] LTE_TDD_Waveform_1 =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7625B-9FP", Version_1_000, FwRev.Cannon2_5 ),  

                /// alias to the ones in 09063A, give the unique ID
                new PhysicalLicenseBundleEntryInfo( "N7625B-EFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7625B-QFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7625B-U01", Version_1_000, FwRev.Cannon2_5)   // *N7625B_LPM_NP, container
            };
            AddBundleWithStdOpts("Y9082B-1", Version_1_000, "LTE-TDD Measurement Application", LTE_TDD_Waveform_1);

            // The N7624B entry sits inside this N7625B bundle. Lookups by that FDD name therefore
            // also return this TDD entry and its C twin.
            PhysicalLicenseBundleEntryInfo[] LTE_TDD_Waveform_1_2 =
            {
                new PhysicalLicenseBundleEntryInfo("N7624B-U05", Version_1_000, FwRev.Cannon2_5),  // dpoo-hosted container

                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7625B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7625B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7625B-JFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7625B-QFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7625B-TFP", Version_1_000, FwRev.Cannon2_5),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7625B-U01", Version_1_000, FwRev.Cannon2_5)   // lpm content
            };
            AddBundleWithStdOpts("Y9082B-2", Version_1_000, "LTE-Adv TDD Measurement Application", LTE_TDD_Waveform_1_2);

            // C twin of Y9082B-1.
            PhysicalLicenseBundleEntryInfo[] LTE_TDD_Waveform_1_2nd =
            {
                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7625B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// alias to the ones in 09063A, give the unique ID
                new PhysicalLicenseBundleEntryInfo( "N7625B-EFP", Version_1_000, FwRev.Cannon2_5 ),
                new PhysicalLicenseBundleEntryInfo( "N7625B-QFP", Version_1_000, FwRev.Cannon2_5 ),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7625B-U01", Version_1_000, FwRev.Cannon2_5)   // *N7625B_LPM_NP, container
            };
            AddBundleWithStdOpts("Y9082C-1", Version_1_000, "LTE-TDD Measurement Application", LTE_TDD_Waveform_1_2nd);

            // C twin of Y9082B-2, including the N7624B-U05 entry.
            PhysicalLicenseBundleEntryInfo[] LTE_TDD_Waveform_1_2_2nd =
            {
                new PhysicalLicenseBundleEntryInfo("N7624B-U05", Version_1_000, FwRev.Cannon2_5),  // dpoo-hosted container

                /// this is on the bare unit
                new PhysicalLicenseBundleEntryInfo( "N7625B-9FP", Version_1_000, FwRev.Cannon2_5 ),

                /// these ones are hardwired in to give the unique ID the people are promised ...
                new PhysicalLicenseBundleEntryInfo("N7625B-EFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7625B-JFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7625B-QFP", Version_1_000, FwRev.Cannon2_5),
                new PhysicalLicenseBundleEntryInfo("N7625B-TFP", Version_1_000, FwRev.Cannon2_5),

                /// keys that come with the unit bare, can be enabled on the instrument via license key
                new PhysicalLicenseBundleEntryInfo("N7625B-U01", Version_1_000, FwRev.Cannon2_5)   // lpm content
            };
            AddBundleWithStdOpts("Y9082C-2", Version_1_000, "LTE-Adv TDD Measurement Application", LTE_TDD_Waveform_1_2_2nd);

        }
    } 
}
