/*
 * Packs a DateTime into a double, with yyyymmdd in the integer part and hhmmss as six fractional
 * digits. It also unpacks such a double, clamping each field into DateTime's ranges.
 */
using System;
using Agilent.ModularInstruments.Core.DspLib;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    internal static class DateUtil
    {
        internal static double DateToDouble(DateTime time)
        {
            return time.Year * 10000 + time.Month * 100 + time.Day + time.Hour / 100d + time.Minute / 10000d + time.Second / 1000000d;
        }

        internal static DateTime DoubleToDateTime(double value)
        {
            // The sign is dropped and the value goes through decimal before the fractional digits
            // are taken; those digits are truncated, not rounded.
            decimal t_value = (decimal)Math.Abs(value);
            //Time 转换
            int lYear = (int)t_value;
            int lDec = (int)((t_value - lYear) * 1000000);
            int lY = lYear / 10000; lYear -= lY * 10000;
            int lM = lYear / 100; lYear -= lM * 100;
            int lD = lYear;
            int lH = lDec / 10000; int ltemp = lDec - lH * 10000;
            int lMn = ltemp / 100;
            int lS = ltemp - lMn * 100;

            if (lY < 1) lY = 1;
            if (lY > 9999) lY = 9999;
            if (lM < 1) lM = 1;
            if (lM > 12) lM = 12;
            if (lD < 1) lD = 1;
            // The day is clamped to 31 whatever the month, so a day past the end of its month
            // still makes the DateTime constructor throw ArgumentOutOfRangeException.
            if (lD > 31) lD = 31;
            if (lH > 23) lH = 23;
            if (lMn > 59) lMn = 59;
            if (lS > 59) lS = 59;
            return new DateTime(lY, lM, lD, lH, lMn, lS);
        }
        
    }
}
