using System.ComponentModel;
using Cyvira.Logging;

namespace Cyvira.Scripting
{
    /// <summary>
    /// Defines a script interface.
    /// </summary>
    public interface IScript : INotifyPropertyChanged
    {
        /// <summary>
        /// Is the script running currently?
        /// </summary>
        bool IsRunning { get; set; }

        /// <summary>
        /// The name of the script.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The number of times the script should run. If it is zero it will run forever.
        /// </summary>
        int Loops { get; set; }

        /// <summary>
        /// The length of time to wait in between runs.
        /// </summary>
        double LoopWaitTime { get; set; }

        /// <summary>
        /// The log to use for running this script.
        /// </summary>
        ILog LogToRun { get; set; }

        /// <summary>
        /// Any of the <see cref="ScriptCommand"/> to run in this script.
        /// </summary>
        ScriptCommandList Commands { get; }

        /// <summary>
        /// Determines if any of the commands in this script can be executed.
        /// </summary>
        bool CanRunCommands { get; }

        /// <summary>
        /// Event called when this script is canceled.
        /// </summary>
        void RunCanceled();

        /// <summary>
        /// Event called when this script is stopping.
        /// </summary>
        void ScriptStopping(bool stopLogging);

        /// <summary>
        /// Event called when this script is starting.
        /// </summary>
        void ScriptStarting();
    }
}
