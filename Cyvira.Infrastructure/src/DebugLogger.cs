/*
 * Writes timestamped debug messages to one file set by SetLocation, and does nothing until a
 * location is set. Log and ResetLogFile both take the same lock, and every file error is
 * swallowed, so logging never throws into callers. On every 51st call to Log the file size is
 * checked, and if it is over the limit the older half of its lines is dropped.
 */
using System;
using System.Linq;
using System.IO;

namespace Cyvira.Infrastructure
{
    public static class DebugLogger
    {
        static readonly object Lock = new object();
        /// <summary>
        /// Counts Log calls since the last size check; it is only read or written while holding
        /// Lock.
        /// </summary>
        static int Count = 0;
        static readonly int TrimFrequency = 50;
        static readonly int MaxSizeBytes = 10 * 1024 * 1024;

        private static string Location { get; set; }

        public static void SetLocation(string path)
        {
            Location = path;
        }

        public static void ResetLogFile()
        {
            lock (Lock)
            {
                if (Location == null)
                    return;
                try
                {
                    File.Delete(Location);
                }
                catch { }
            }
        }

        public static void Log(string message)
        {
            lock (Lock)
            {
                if (Location == null || message == null)
                    return;
                try
                {
                    File.AppendAllText(Location, "[" + DateTime.Now.ToString() + "]" + Environment.NewLine);
                    File.AppendAllText(Location, message + Environment.NewLine);

                    Count++;
                    // Count runs from 1 up to 51 before this test passes, and then it is set back
                    // to 0, so the size check runs on calls 51, 102, 153 and so on.
                    if (Count > TrimFrequency)
                    {
                        Count = 0;
                        var file = new FileInfo(Location);
                        if (file.Length > MaxSizeBytes)
                        {
                            string[] lines = File.ReadAllLines(Location);
                            File.WriteAllLines(Location, lines.Skip(lines.Length / 2).ToArray());
                        }
                    }
                }
                catch { }
            }
        }
        public static void Log(Exception e )
        {
            Log(ExceptionHelper.InfoString(e) );
        }

        public static void Log(string message, Exception e)
        {
            // Holding the lock across all three calls keeps the message, the marker and the
            // exception text together in the file. The inner Log calls take the same lock again,
            // which a Monitor lock allows.
            lock (Lock)
            {
                Log(message);
                Log("Thrown exception...");
                Log(e);
            }
        }
    }
}
