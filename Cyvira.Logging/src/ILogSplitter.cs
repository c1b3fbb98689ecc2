using System;

namespace Cyvira.Logging
{
    public interface ILogSplitter
    {
        /// <summary>
        /// The log has started recording
        /// </summary>
        void StartedLogging();

        /// <summary>
        /// The log has stopped recording
        /// </summary>
        void StoppedLogging();

        /// <summary>
        /// This is fired with a couple of things going on.
        /// 
        /// 
        ///  1) A new message has been written
        ///  2) The log has just started
        ///  3) A retry is going on, that is, the subscriber just failed,
        ///     and now it's trying again.
        /// </summary>
        bool RequiresSplit(Int32 bytesWritten);
    }
}
