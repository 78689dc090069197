/*
 * Holds fixed firmware revision strings and two read-only records describing license bundles.
 * PhysicalLicenseBundleEntryInfo pairs a name with a version and a firmware version.
 * YLicenseInfoEntry groups a name, version and description with an array of those entries,
 * returning the same array reference it was given. Both records set their fields only in the
 * constructor, which overwrites the field initializers.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Source.Modulation
{
    internal static class FwRev
    {
        /// <summary>
        /// Cannon2 and Cannon2_5 hold the same revision; these fields are static but not readonly,
        /// so they can be reassigned.
        /// </summary>
        public static string Cannon2 = "M.18.25";
        public static string Cannon2_5 = "M.18.25";
        public static string Cannon2_6 = "M.18.30";
        public static string XA19 = "M.19.00";
    }
    internal class PhysicalLicenseBundleEntryInfo
    {
        string mName = "";
        string mVersion = "1.0";
        string mFwVersion = "";
        public PhysicalLicenseBundleEntryInfo(string name, string version, string FwVersion)
        {
            mName = name;
            mVersion = version;
            mFwVersion = FwVersion;
        }
        public string Name { get { return mName; } }
        public string Version { get { return mVersion; } }
        public string FwVersion { get { return mFwVersion; } }
    }
    /// <summary>
    /// Defines licenses bundles but contains some internal information that shouldn't be public.
    /// </summary>
    internal class YLicenseInfoEntry
    {
        PhysicalLicenseBundleEntryInfo[] mWaveformLicense;
        string mName = "";
        string mVersion = "1.0";
        string mDescription = "";
        public YLicenseInfoEntry(string name, string version, string description, PhysicalLicenseBundleEntryInfo[] waveformLicense)
        {
            mName = name;
            mVersion = version;
            mDescription = description;
            mWaveformLicense = waveformLicense;
        }
        public string Name { get { return mName; } }
        public string Version { get { return mVersion; } }
        public string Description { get { return mDescription; } }
        public PhysicalLicenseBundleEntryInfo[] WaveformLicense { get { return mWaveformLicense; } }
    }
}
