using System;

namespace Cyvira.Scripting
{
    /// <summary>
    /// Arguments passed in when a script completes.
    /// </summary>
    public class ScriptCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// The date/time of completion.
        /// </summary>
        public DateTime EndDate { get; private set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ScriptCompleteEventArgs(DateTime endDate)
        {
            // Records when the pass ended; the executor passes the local time at completion.
            EndDate = endDate;
        }
    }

    /// <summary>
    /// Event arguments passed in when a command is called.
    /// </summary>
    public class ScriptCommandRunningEventArgs : EventArgs
    {
        /// <summary>
        /// The command being run.
        /// </summary>
        public ScriptCommand Command { get; private set; }

        /// <summary>
        /// The date the command is run.
        /// </summary>
        public DateTime RunDate { get; private set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ScriptCommandRunningEventArgs(ScriptCommand command, DateTime runDate )
        {
            // Holds the command that is about to execute; the executor raises this before calling
            // the command's function.
            Command = command;
            RunDate = runDate;
        }
    }
}
