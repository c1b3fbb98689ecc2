/*
 * Signals that a log needs splitting once a set number of minutes has passed since StartedLogging,
 * and ignores the byte count.
 */
using System;
using System.Runtime.Serialization;

namespace Cyvira.Logging
{
    [DataContract]
    public class LogSplitterByTime : ILogSplitter
    {
        [DataMember]
        public double MaxFileAgeInMinutes { get; set; }

        /// <summary>
        /// Not serialized. Until StartedLogging runs it holds DateTime's default value, so
        /// RequiresSplit returns true at once.
        /// </summary>
        private DateTime StartTime { get; set; }

        public LogSplitterByTime()
        {
        }

        public LogSplitterByTime(double maxFileAgeInMinutes)
        {
            MaxFileAgeInMinutes = maxFileAgeInMinutes;
        }

        public bool RequiresSplit(int bytesWritten)
        {
            // Inclusive: with a limit of 60, the split is due at exactly 60 minutes.
            return (DateTime.Now - StartTime).TotalMinutes >= MaxFileAgeInMinutes;
        }

        public void StartedLogging()
        {
            StartTime = DateTime.Now;
        }

        public void StoppedLogging()
        {
        }
    }
}
