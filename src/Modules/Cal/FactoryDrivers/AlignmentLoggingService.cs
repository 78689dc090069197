/*
 * Sends calibration log text to the alignment manager's data tab for the current cal object, and
 * keeps the last line containing "Fail" so callers can read it back through GetErrorMessage.
 * OpenLog clears that stored message and sets the internal counters. TurnOffLogging only makes
 * OpenLog and CloseLog return early; WriteLog forwards text either way. The record methods do
 * nothing.
 */
using System;
using System.ComponentModel;

using CalTestModuleWrapper.Services;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.FactoryDrivers
{
    [System.ComponentModel.DesignerCategory("Code")]

    public class AlignmentLoggingService : LoggingService
    {
        public AlignmentLoggingService() { }

        public bool TurnOffLogging { get; set; }
        public bool LogErrorMessage { get; set; }

        public override void OpenLog()
        {
            if (TurnOffLogging == true)
                return;
            mNewTestItemStarting = true;
            // Clearing here means GetErrorMessage reports only failures written since this
            // OpenLog.
            mErrorMessage = "";
        }

        public override void CloseLog()
        {
            if (TurnOffLogging == true)
                return;
            mSelfTestOperationNum = 0;
        }

        public override void WriteLog(string text)
        {
            StatusMessageFilterLevels msgLevelBefore = StatusMessageFilterLevels.Verbose;

            // The match is case-sensitive, so a line with only "fail" keeps Verbose and is not
            // stored.
            if (text.Contains("Fail"))
            {
                msgLevelBefore = StatusMessageFilterLevels.Off;
                // A later failing line replaces an earlier one, so only the most recent failure is
                // kept.
                mErrorMessage = text;
            }
            // AlignMgrExec must be assigned before the first WriteLog; if it is null, this call
            // throws NullReferenceException.
            AlignMgrExec.UpdateDataTab(CurrentCalObject, msgLevelBefore, new string[] { text });
        }
        public override void OpenRecord()
        {
        }
        public override void CloseRecord()
        {
        }
        public override void WriteRecord(string text)
        {
        }

        public string GetErrorMessage()
        {
            // Returns an empty string when no failing line has been written since the last
            // OpenLog.
            return mErrorMessage;
        }
        internal AlignMgr AlignMgrExec;
        internal BaseCal CurrentCalObject;

        private string mErrorMessage = "";
        private bool mNewTestItemStarting;
        private int mSelfTestOperationNum;
    }
}
