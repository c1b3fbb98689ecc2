/*
 * Appends exception reports to a named file in an IFileStore. Each report has a timestamp, the
 * application version, the source, stack trace, message and type, and one level of inner
 * exception. RunAndLogAnyExceptions runs an action and wraps any exception in a new one carrying
 * the action's description. The description then becomes the outer entry and the real failure the
 * inner block. Any failure while writing the log is swallowed.
 */
using Cyvira.Infrastructure.Storage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cyvira.Infrastructure.Exceptions
{
    public class ExceptionLogger
    {
        /// <summary>
        /// A fixed culture passed to the ToString calls below.
        /// </summary>
        private static readonly CultureInfo Culture = new CultureInfo("en-us");

        public string ApplicationVersion { get; set; }

        private string ErrorFileName { get; set; }
        private IFileStore FileStore { get; set; }

        public ExceptionLogger(string errorFileName, string applicationVersion, IFileStore fileStore)
        {
            // Only the file name is checked. A null fileStore makes every LogException fail inside
            // its try, so nothing gets written.
            if (string.IsNullOrEmpty(errorFileName))
                throw new ArgumentNullException("errorFileName");
            ApplicationVersion = applicationVersion;
            ErrorFileName = errorFileName;
            FileStore = fileStore;
        }

        public void LogException(Exception error)
        {
            try
            {
                // Append mode creates the file if it is missing and writes at its end, so entries
                // build up across runs.
                using (FileStream fileStream = FileStore.GetFileStream(ErrorFileName, FileMode.Append))
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    streamWriter.WriteLine("Error at " + DateTime.Now.ToString("G") + "(Version : " + ApplicationVersion + " )");
                    streamWriter.WriteLine("Source: " + error.Source?.ToString(Culture));
                    streamWriter.WriteLine("Stack Trace: " + error.StackTrace?.ToString(Culture));
                    streamWriter.WriteLine("Message: " + error.Message.ToString(Culture));
                    streamWriter.WriteLine("Exception Type: " + error.GetType().ToString());
                    // Only the first inner exception is written; anything nested deeper is not
                    // recorded.
                    if (error.InnerException != null)
                    {
                        streamWriter.WriteLine("*** Inner Exception ***");
                        streamWriter.WriteLine("Source: " + error.InnerException.Source?.ToString(Culture));
                        streamWriter.WriteLine("Stack Trace: " + error.InnerException.StackTrace?.ToString(Culture));
                        streamWriter.WriteLine("Message: " + error.InnerException.Message.ToString(Culture));
                        streamWriter.WriteLine("*** End Inner Exception ***");
                    }
                    // Writes a blank gap after each entry so that reports stay apart.
                    streamWriter.WriteLine("\r\n");
                }
            }
            catch {}
        }

        public void RunAndLogAnyExceptions(string actionDescription, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The caught exception becomes the InnerException, so its details go in the inner
                // block and actionDescription fills the Message line.
                LogException(new Exception(actionDescription, e));
            }
        }
    }
}
