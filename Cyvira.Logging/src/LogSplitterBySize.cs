/*
 * Signals that a log needs splitting once its written size goes past a set limit in kilobytes; the
 * start and stop hooks do nothing.
 */
using System.Runtime.Serialization;

namespace Cyvira.Logging
{
    [DataContract]
    public class LogSplitterBySize : ILogSplitter
    {
        [DataMember]
        public int MaxFileSizeInKb { get; set; }

        public LogSplitterBySize()
        {
        }

        public LogSplitterBySize(int maxFileSizeInKb)
        {
            MaxFileSizeInKb = maxFileSizeInKb;
        }

        /// <summary>
        /// Treats 1 KB as 1000 bytes, and the test is strict: with a limit of 100, 100000 bytes
        /// gives false and 100001 gives true.
        /// </summary>
        public bool RequiresSplit(int bytesWritten)
        {
            return bytesWritten*0.001 > MaxFileSizeInKb;
        }

        public void StartedLogging()
        {
        }

        public void StoppedLogging()
        {
        }
    }
}
