/*
 * Writes a text message to a file, either straight from a file name and a string, or by asking an
 * IDataToBeSave for its text and relative path and an IGetFileNameWithLocalPath for the full file
 * name. Both collaborators must be set before the internal Save is called.
 */
using System;
using System.IO;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common
{
    [CLSCompliant(false)]
    public class TextDataSaver
    {
        internal IDataToBeSave MessageCreator{get;set;}
        internal IGetFileNameWithLocalPath Pathor{get;set;}

        /// <summary>
        /// Returns true only when writing raised an error. It returns false both when a
        /// collaborator or the file name is missing and when the write succeeds.
        /// </summary>
        internal bool Save()
        {
            if (MessageCreator == null||Pathor==null)
                return false;
            bool havingerr = false;
            string Filename = Pathor.FileName(MessageCreator.FilePath);
            if (Filename == string.Empty)
                return false;
            try
            {
                havingerr= Save(Filename, MessageCreator.FormatToString());
            }
            catch (Exception)
            {
                havingerr=true;
            }
            return havingerr;
        }
        public bool Save(string testResultFileName, string message)
        {
            bool havingerr = false;
            // The file is opened outside the try, so a failure to create it reaches the caller;
            // the internal overload catches it there.
            using (TextWriter writer = new StreamWriter(testResultFileName))
            {
                try
                {
                    writer.WriteLine(message);
                }
                catch (Exception ex)
                {
                    writer.WriteLine(ex.Message);
                    havingerr = true;
                }
                finally
                {
                    writer.Close();
                }
            }
            return havingerr;
        }
    }
}
