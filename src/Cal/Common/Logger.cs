/*
 * Collects log lines in memory and writes them to a file through TextDataSaver when asked. SaveLog
 * ignores the save result, and Clear empties the buffer without replacing it.
 */
using System.Text;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    internal class Logger
    {
        StringBuilder loghandler;

        internal Logger()
        {
            if (loghandler != null)
                loghandler.Clear();
            loghandler = new StringBuilder();
        }

        internal void logAdd(string message)
        {
            loghandler.AppendLine(message);     
        }

        internal void SaveLog(string filename)
        {
            TextDataSaver saver = new TextDataSaver();
            // A failure to open the file propagates out of TextDataSaver.Save.
            saver.Save(filename, loghandler.ToString());
        }

        public void Clear()
        {
            if (loghandler != null)
                loghandler.Clear();
        }
    }
}
