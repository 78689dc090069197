/*
 * Records labelled timestamps and reports each label's elapsed milliseconds since the first entry.
 * Start must be called before Add or ToString, because both use the list Start creates. Start also
 * discards earlier entries and records a "start" mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    internal class DurationRecorder
    {
        List<timer> timeList;

        internal void Start()
        {
            if (timeList != null)
                timeList.Clear();
            timeList = new List<timer>();
            Add("start");
        }

        internal void Add(string infor)
        {
            timer time = new timer(infor);
            timeList.Add(time);
        }

        private class timer
        {
            public DateTime Time;
            public string Infor;
            public timer(string infor)
            {
                Time = DateTime.Now;
                Infor = infor;
            }
        }

        /// <summary>
        /// The start entry itself is not printed. With only that entry the result is empty;
        /// Add("a") 150 ms after Start gives the line "a,150".
        /// </summary>
        public override string ToString()
        {
            if (timeList.Count < 1)
                return string.Empty;
            StringBuilder str = new StringBuilder(timeList.Count * 2);
            for (int i = 1; i < timeList.Count; ++i)
                str.AppendLine(string.Format("{0},{1}", timeList[i].Infor,(timeList[i].Time-timeList[0].Time).TotalMilliseconds));

            return str.ToString();
        }
    }
}
