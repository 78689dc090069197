/*
 * Holds lookup tables that map an IF attenuation step index to a pair of pre- and post-attenuator
 * values, and back. AbstractIFAttenuator supplies a clamped forward lookup and a linear reverse
 * search over a table that each subclass fills in its constructor. IFAttP15 and IFAttP1 provide
 * different tables, while IFAttDefault uses no table and answers zero. Constructing a table
 * subclass also records its length in a static count shared by all attenuator instances.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards.DownConverter
{
    [Serializable()]
    public class IfAttenSetting
    {
        public int PreAtt;
        public int PostAtt;

        public IfAttenSetting(int pre, int post)
        {
            PreAtt = pre;
            PostAtt = post;
        }
        public IfAttenSetting(IfAttenSetting setting)
        {
            // A null source leaves both values at zero.
            if (setting != null)
            {
                PreAtt = setting.PreAtt;
                PostAtt = setting.PostAtt;
            }
        }
    }

    internal abstract class AbstractIFAttenuator
    {
        internal const int IfAttenNominalDbPerStep = 2;
        internal const int IfAttenNumberOfSettings = 17;

        internal static int TotalNumber { get { return mTotalNumber; } }
        /// <summary>
        /// Static and shared: it holds the length set by the most recent IFAttP15 or IFAttP1
        /// constructor, and IFAttDefault leaves it unchanged.
        /// </summary>
        protected static int mTotalNumber;

        protected IfAttenSetting[] mIFAttSetting; 

        internal virtual IfAttenSetting QueryIfAttenSetting(int index)
        {
            // Out-of-range indices clamp to the table ends. On the 32-entry IFAttP15 table, index
            // -3 returns (0,0) and index 40 returns entry 31, (32,32).
            if (index < 0)
                index = 0;
            else if (mIFAttSetting.Length <= index)
                index = mIFAttSetting.Length - 1;
            return mIFAttSetting[index];
        }

        internal virtual int QueryIfAttenSetting(int preatt, int postatt)
        {
            int i = 0;
            // Only the first IfAttenNumberOfSettings (17) entries are searched, and the first
            // match wins; otherwise -1. On IFAttP15, (12,22) sits at index 17 and so yields -1.
            for (; i < IfAttenNumberOfSettings; i++)
            {
                if ((mIFAttSetting[i].PreAtt == preatt) && (mIFAttSetting[i].PostAtt == postatt))
                    break;
            }

            if (i >= IfAttenNumberOfSettings)
                return -1;

            return i;
        }
    }

    internal class IFAttP15 : AbstractIFAttenuator
    {
        internal IFAttP15()
        {
            // Each step raises pre plus post by 2, as in index 6 (2,10) = 12 to index 7 (4,10) =
            // 14. The step from index 26 (22,30) to 27 (24,32) adds 4.
            mIFAttSetting = new[] { 
                new IfAttenSetting( 0, 0),      new IfAttenSetting( 0, 2),
                new IfAttenSetting( 0, 4),      new IfAttenSetting( 0, 6),
                new IfAttenSetting( 0, 8),      new IfAttenSetting( 0, 10),
                new IfAttenSetting( 2, 10),     new IfAttenSetting( 4, 10),
                new IfAttenSetting( 6, 10),     new IfAttenSetting( 8, 10),
                new IfAttenSetting( 8, 12),     new IfAttenSetting( 8, 14),
                new IfAttenSetting( 8, 16),     new IfAttenSetting(10, 16),
                new IfAttenSetting(12, 16),     new IfAttenSetting(12, 18),
                new IfAttenSetting(12, 20),     new IfAttenSetting(12, 22),
                new IfAttenSetting(12, 24),     new IfAttenSetting(14, 24),
                new IfAttenSetting(16, 24),     new IfAttenSetting(16, 26),
                new IfAttenSetting(18, 26),     new IfAttenSetting(20, 26),
                new IfAttenSetting(20, 28),     new IfAttenSetting(20, 30),
                new IfAttenSetting(22, 30),     new IfAttenSetting(24, 32),
                new IfAttenSetting(26, 32),     new IfAttenSetting(28, 32),
                new IfAttenSetting(30, 32),     new IfAttenSetting(32, 32)
            };
            mTotalNumber = mIFAttSetting.Length;
        }
    }

    internal class IFAttP1 : AbstractIFAttenuator
    {
        internal IFAttP1()
        {
            // Post stays at 10 while pre climbs by 2. The last two entries repeat (30,10), so
            // indices 15 and 16 give the same pair, and the reverse lookup returns 15.
            mIFAttSetting = new[]{
                new IfAttenSetting( 0, 10),     new IfAttenSetting( 2, 10),
                new IfAttenSetting( 4, 10),     new IfAttenSetting( 6, 10),
                new IfAttenSetting( 8, 10),     new IfAttenSetting(10, 10),
                new IfAttenSetting(12, 10),     new IfAttenSetting(14, 10),
                new IfAttenSetting(16, 10),     new IfAttenSetting(18, 10),
                new IfAttenSetting(20, 10),     new IfAttenSetting(22, 10),
                new IfAttenSetting(24, 10),     new IfAttenSetting(26, 10),
                new IfAttenSetting(28, 10),     new IfAttenSetting(30, 10),
                new IfAttenSetting(30, 10)
            };
            mTotalNumber = mIFAttSetting.Length;
        }
    }

    /// <summary>
    /// Create Default IF1 Atten object. Since it has no physical atten in signal path,
    /// only zero is needed to be issued
    /// </summary>
    internal class IFAttDefault : AbstractIFAttenuator
    {
        internal IFAttDefault()
        {
        }

        /// <summary>
        /// mIFAttSetting stays null here, so both lookups are overridden to answer without it: any
        /// index gives (0,0) and any pair gives 0.
        /// </summary>
        internal override IfAttenSetting QueryIfAttenSetting(int index)
        {
            return new IfAttenSetting(0, 0);
        }

        internal override int QueryIfAttenSetting(int preatt, int postatt)
        {            
            return 0;
        }

    }

 }
