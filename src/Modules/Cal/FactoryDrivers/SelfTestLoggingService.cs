/*
 * Turns raw self-test log text into a per-run result file and an accumulated log that is appended
 * to, and writes raw text to a separate record file. OpenFile builds the file names from the test
 * name, band suffix and serial number, so TrxGenericName, SerialNumberString and WorkingDirectory
 * must be set before it is called. OpenFile truncates the current-result file, opens the
 * accumulated log for appending, and writes a header to both. WriteLog is a small state machine.
 * After OpenLog it waits for a test-name line and skips header lines until three lines after the
 * firmware line. It then writes each result line in columns until a line starting with a line
 * break. OpenRecord, WriteRecord and CloseRecord manage the record stream on their own.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using CalTestModuleWrapper.Services;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Modules.Cal.FactoryDrivers
{
    /// <summary>
    /// With this attribute, the designer opens the class in code view.
    /// </summary>
    [DesignerCategory("Code")]
    public class SelfTestLoggingService : CalTestModuleWrapper.Services.LoggingService
    {
        #region Member data
        private System.IO.FileInfo mLogFileInfo;

        private System.IO.FileInfo mRecordFileInfo;

        private System.IO.FileInfo mAllLogFileInfo;

        private System.IO.FileStream mLogFileStream;

        private System.IO.FileStream mRecordFileStream;

        private System.IO.FileStream mScpiLogFileStream;

        private bool mLogFileOpen;

        private bool mRecordFileOpen;

        private bool mAllLogFileOpen;

        private string mLogFileName;

        private string mRecordFileName;

        private string mAllLogFileName;

        /// <summary>
        /// This placeholder serial goes into file names until SerialNumberString is set.
        /// </summary>
        private string mSerialNumberString = "US00000000";

        private string mCurrentTestName = "";

        private string mErrorMessage = "";

        /// <summary>
        /// OpenFile checks this value to choose between two naming schemes.
        /// </summary>
        public string TrxGenericName { get; set; }

        public string SerialNumberString
        {
            get { return mSerialNumberString; }
            set { mSerialNumberString = value; }
        }

        private List<string> mLogLocations = new List<string>();

        private StreamWriter mScpiLogFileWriter;

        private StreamWriter mLogFileWriter;

        private bool mWriteingFileHeader;

        /// <summary>
        /// OpenLog sets this flag, and WriteLog clears it once the test header has passed.
        /// </summary>
        private bool mNewTestItemStarting;

        /// <summary>
        /// Holds the number parsed from the latest "Performing Operation" line. A value of 10 makes
        /// WriteLog drop all text.
        /// </summary>
        private int mSelfTestOperationNum = 0;
        #endregion

        #region Constructor
        public SelfTestLoggingService()
        {
            // These default names are used when OpenFile receives an empty name.
            mLogFileName = "_CRFSSelfTestCurrentResult.txt";
            mAllLogFileName = "CRFSSelfTestLog.rtf";

            mRecordFileName = mLogFileName + "_record";
        }
        #endregion

        #region Public Method
        public bool TurnOffLogging { get; set; }
        public bool LogErrorMessage { get; set; }
        public void OpenFile(string fileName)
        {
            if (fileName != "")
            {
                string LogName = fileName;
                string BandSuffix = "";
                string[] InforSplit = fileName.Split('_');
                // The name is split only when it has exactly one underscore. "RxTest_B1" gives
                // LogName "RxTest" and BandSuffix "B1". A name with no underscore keeps an empty
                // suffix, which gives "_RxTestCurrentResult_.txt" here.
                if (InforSplit.Length == 2)
                {
                    LogName = InforSplit[0];
                    BandSuffix = InforSplit[1];
                }

                if (TrxGenericName == "M943x")
                {
                    // With serial US00000000 and "RxTest_B1", the names are
                    // "_RxTestCurrentResult_B1.txt", "_RxTestLog_US00000000_B1.rtf" and
                    // "RxTest_B1_record.txt".
                    mLogFileName = string.Format("_{0}CurrentResult_{1}.txt", LogName, BandSuffix);
                    mAllLogFileName = string.Format("_{0}Log_{1}_{2}.rtf", LogName, mSerialNumberString, BandSuffix);
                    mRecordFileName = fileName + "_record.txt";
                }
                else
                {
                    // In this scheme the serial comes last, as in
                    // "_RxTestCurrentResult_B1_US00000000.txt".
                    mLogFileName = string.Format("_{0}CurrentResult_{1}_{2}.txt", LogName, BandSuffix, mSerialNumberString);
                    mAllLogFileName = string.Format("_{0}Log_{1}_{2}.rtf", LogName, BandSuffix, mSerialNumberString);
                    mRecordFileName = string.Format("{0}_{1}_record.txt", fileName, mSerialNumberString);
                }
            }

            try
            {
                string logPath = System.IO.Path.Combine(WorkingDirectory, mLogFileName);
                mLogFileInfo = new FileInfo(logPath);
                if (!mLogFileInfo.Directory.Exists)
                    mLogFileInfo.Directory.Create();

                // FileMode.Create discards the previous run's current result.
                mLogFileStream = mLogFileInfo.Open(FileMode.Create, FileAccess.Write);
                mLogFileOpen = true;

                // The accumulated log stays open across OpenFile calls until CloseFile closes it.
                if (!mAllLogFileOpen)
                    this.OpenScpiLog();

                // If OpenScpiLog could not open the file, no stream is available for this writer.
                // The resulting exception lands in the catch below.
                mScpiLogFileWriter = new StreamWriter(mScpiLogFileStream);
                mLogFileWriter = new StreamWriter(mLogFileStream);

                this.WriteFileHeader();
            }
            catch
            {
                // Any failure closes whichever of the two files is marked open.
                this.CloseFile(mLogFileName);
            }
        }

        private void WriteFileHeader()
        {
            WriteTextToLogFiles("\r\n================================================================\r\n");
            WriteTextToLogFiles(string.Format("Test Begins at: {0}\r\n", DateTime.Now.ToString()));
        }

        public void CloseFile(string fileName)
        {
            // Closing the writer first flushes it. Closing the already-closed stream afterwards
            // has no effect.
            if (mLogFileOpen)
            {
                if (mLogFileWriter != null)
                    mLogFileWriter.Close();
                mLogFileStream.Close();
                mLogFileOpen = false;
            }

            // The accumulated log is closed too, so the next OpenFile reopens it in append mode.
            if (mAllLogFileOpen)
            {
                this.CloseScpiLog();
            }
        }

        public override void OpenLog()
        {
            if (TurnOffLogging)
                return;

            // This arms WriteLog to look for the next test header and clears the error text
            // gathered for the previous test.
            mNewTestItemStarting = true;
            mErrorMessage = "";
        }

        public override void CloseLog()
        {
            if (TurnOffLogging)
                return;

            // Resetting the operation number lets WriteLog accept text again after operation 10.
            mSelfTestOperationNum = 0;
        }

        private string FormatLogText(string text)
        {
            // The text needs at least six whitespace-separated tokens. The first n-5 tokens form
            // the name, the next four are the fields, and the last token is dropped. With a
            // trailing line break, that last token is empty. For example, "Lo Power 1.2 1.0 2.0
            // PASS\r\n" becomes "Lo Power,", "1.2,", "1.0 - 2.0," and "Pass", padded to 40, 15 and
            // 20 columns.
            string[] textSplit = Regex.Split(text, @"\s+");
            if (textSplit.Length < 6)
                return text;

            // Make format:
            // [Name] [Range]    [Value]    [Result]
            // [Name][, ][Range][, ][Value][, ][pass/fail]
            string[] formatInfos = new string[5];
            formatInfos[0] = textSplit[0];
            for (int ii = 1; ii < textSplit.Length - 5; ii++)
                formatInfos[0] += " " + textSplit[ii];

            for (int ii = 1; ii < formatInfos.Length; ii++)
                formatInfos[ii] = textSplit[textSplit.Length - 6 + ii];

            // Any text without "PASS", checked case-insensitively, becomes Fail.
            if (formatInfos[4].ToUpper().Contains("PASS"))
                formatInfos[4] = "Pass";
            else
                formatInfos[4] = "Fail";

            // When the low and high limits are equal, a single limit is shown instead of a range.
            if (formatInfos[2] == formatInfos[3])
                return string.Format("{0,-40}{1,-15}{2,-20}{3}\r\n", formatInfos[0] + ",", formatInfos[1] + ",", formatInfos[2] + ",", formatInfos[4]);
            else
                return string.Format("{0,-40}{1,-15}{2,-20}{3}\r\n", formatInfos[0] + ",", formatInfos[1] + ",", formatInfos[2] + " - " + formatInfos[3] + ",", formatInfos[4]);

        }

        public override void WriteLog(string text)
        {
            if (TurnOffLogging)
                return;

            // Text is ignored until CloseLog resets the operation number.
            if (mSelfTestOperationNum == 10)
                return;

            // This uses the condition-logging state from before the current line, and runs before
            // the line breaks are converted.
            if (LogErrorMessage)
                this.AddErrorMessage(text);

            text = text.Replace("\n", "\r\n");
            try
            {
                if (mNewTestItemStarting)
                {   // New test begins with Test Name:.
                    if (text.Contains(OPERATIONNUMBERPREFIX))
                    {
                        // Performing Operation X.
                        mSelfTestOperationNum = Convert.ToInt32(text.Substring(OPERATIONNUMBERPREFIX.Length));
                    }
                    else if (text.Contains(TESTNAMEPREFIX))
                    {
                        // text = Test Name: xxxxxx.
                        text = text.Substring(TESTNAMEPREFIX.Length);
                        // For example, "Test Name: Rx Gain\r\n" becomes "Test for RxGain:\r\n". If
                        // the text has no line break, Remove throws and the catch drops the line.
                        text = text.Replace(" ", "");
                        text = text.Remove(text.IndexOf("\r\n"));
                        text = string.Format("{0}{1}:\r\n", NEWTESTNAMEPREFIX, text);

                        WriteTextToLogFiles("-------------------------------------------------\r\n");
                        WriteTextToLogFiles(text);
                        mCurrentTestName = text;
                        // The column order matches the output of FormatLogText.
                        WriteTextToLogFiles(string.Format("{0,-40}{1,-15}{2,-20}{3}\r\n", "Name,", "MeasValue,", "ValidRange,", "Result"));
                    }
                    else
                    {   // Ignore the text of Test name: .., FW: ..., Serial:...
                        // Wait until the Condition: ... is sent.
                        if (text.Contains(FWREVPREFIX))
                            mReadFmRev = true;

                        // The count includes the firmware line itself, so the third call ends the
                        // header phase.
                        if (mReadFmRev)
                            mCountAfterFmRev++;

                        // Total 3 \r\n will be sent when the new test begins.
                        if (mCountAfterFmRev == 3)
                        {
                            mReadFmRev = false;
                            mCountAfterFmRev = 0;
                            mNewTestItemStarting = false;
                            mConditionTextLogging = true;
                        }
                    }
                    // Header-phase text other than the test name is never written.
                    return;
                }

                // "\r\n" is sent when the test for a test item is over.
                if (mConditionTextLogging)
                {
                    if (text.StartsWith("\r\n"))
                    {
                        // After this line, text is ignored until the next OpenLog.
                        mConditionTextLogging = false;
                    }
                    else
                    {   // "Name, MeasValue(xx-xx), result" 
                        // Lines with fewer than six tokens are written unchanged.
                        text = FormatLogText(text);
                        this.WriteTextToLogFiles(text);
                    }
                }
            }
            catch
            { //Eat the exception
            }
        }

        private bool mReadFmRev;
        private bool mConditionTextLogging;
        private int mCountAfterFmRev = 0;
        private const string OPERATIONNUMBERPREFIX = "Performing Operation ";
        private const string TESTNAMEPREFIX = "Test Name:";
        private const string NEWTESTNAMEPREFIX = "Test for ";
        private const string FWREVPREFIX = "Instrument FW Rev:";


        private const int NAMEWIDTH = -40;
        private const int VALUEWIDTH = -20;
        private const int RANGEWIDTH = -20;
        private const int RESULTWIDTH = -20;

        /// <summary>
        /// Only text containing "FAIL" (case-sensitive) and seen during condition logging is added.
        /// The first failure of a test starts the message with the current test-name line.
        /// </summary>
        private void AddErrorMessage(string message)
        {
            if (mConditionTextLogging && message.Contains("FAIL"))
            {
                if (mErrorMessage == "")
                    mErrorMessage = mCurrentTestName;

                // Continuing the FormatLogText example, removing spaces and splitting on commas
                // gives "LoPower", "1.2", "1.0-2.0" and the result. The message then reads
                // "LoPower failed, measure value 1.2 is out of range[1.0-2.0];".
                string[] formatInfos = this.FormatLogText(message).Replace(" ", "").Split(',');
                if (formatInfos.Length < 4)
                    return;

                mErrorMessage += string.Format("{0} failed, measure value {1} is out of range[{2}];\r\n", formatInfos[0], formatInfos[1], formatInfos[2]);
            }
        }


        private void WriteTextToLogFiles(string text)
        {
            // Writes happen only while the current-result file is open. Each write goes to both
            // files and is flushed immediately.
            if (mLogFileOpen && text.Length > 0)
            {
                mScpiLogFileWriter.Write(text);
                mScpiLogFileWriter.Flush();

                mLogFileWriter.Write(text);
                mLogFileWriter.Flush();
            }
        }

        public override void OpenRecord()
        {
            if (TurnOffLogging)
                return;

            FileMode fileMode = FileMode.Create;
            try
            {
                string recordFile = System.IO.Path.Combine(WorkingDirectory, mRecordFileName);
                mRecordFileInfo = new FileInfo(recordFile);
                // FileMode.Create overwrites the old record file. FileShare.Read lets other
                // readers open the file while it is being written.
                mRecordFileStream = mRecordFileInfo.Open(fileMode, FileAccess.Write, FileShare.Read);

                mRecordFileOpen = true;
            }
            catch
            {
                if (mRecordFileStream != null)
                    mRecordFileStream.Close();
                mRecordFileOpen = false;
            }
        }

        public override void CloseRecord()
        {
            if (TurnOffLogging)
                return;

            if (mRecordFileOpen)
            {
                mRecordFileStream.Close();
                mRecordFileOpen = false;
            }
        }

        public override void WriteRecord(string text)
        {
            if (TurnOffLogging)
                return;
            text = text.Replace("\n", "\r\n");

            try
            {
                // A new writer wraps the shared stream on each call. The writer is flushed but not
                // closed, so the stream stays open. If no stream exists, the exception is
                // swallowed.
                StreamWriter mRecordFileWriter = new StreamWriter(mRecordFileStream);
                if (mRecordFileOpen && text.Length > 0)
                {
                    mRecordFileWriter.Write(text);
                    mRecordFileWriter.Flush();
                }
            }
            catch
            { //Eat the exception
            }
        }

        /// <summary>
        /// Returns the failures gathered since the last OpenLog, or an empty string.
        /// </summary>
        public string GetErrorMessage()
        {
            return mErrorMessage;
        }
        #endregion

        #region Private Method
        private void OpenScpiLog()
        {
            // Append mode keeps the text of every earlier run in the accumulated log.
            FileMode fileMode = FileMode.Append;
            try
            {
                string logFile = System.IO.Path.Combine(WorkingDirectory, mAllLogFileName);
                mAllLogFileInfo = new FileInfo(logFile);
                mScpiLogFileStream = mAllLogFileInfo.Open(fileMode, FileAccess.Write);

                mAllLogFileOpen = true;
            }
            catch
            {
                if (mScpiLogFileStream != null)
                    mScpiLogFileStream.Close();
                mAllLogFileOpen = false;
            }
        }

        private void CloseScpiLog()
        {
            if (mAllLogFileOpen)
            {
                mScpiLogFileWriter.Close();
                mScpiLogFileStream.Close();
                mAllLogFileOpen = false;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// This reflects only the current-result file, not the accumulated log.
        /// </summary>
        public bool IsOpen { get { return mLogFileOpen; } }
        /// <summary>
        /// The file names are combined with this directory in OpenFile, OpenRecord and OpenScpiLog.
        /// </summary>
        public string WorkingDirectory { get; set; }
        #endregion

        #region Public Method

        /// <summary>
        /// Calls the base implementations, not the overrides above, so this class's state is left
        /// as it is. The delete resolves mLogFileName against the process's current directory.
        /// </summary>
        public void ClearLogs()
        {
            // Close the logs
            base.CloseLog();
            base.CloseRecord();

            // Cleanup log files from previous runs.
            File.Delete(mLogFileName);
        }
        #endregion
    }
}
