/*
 * Runs one IScript on a background task. Each loop sorts the script's commands by their time
 * offset, waits for each offset to arrive, runs the command and raises events for progress,
 * results and errors. Stop cancels a shared CancellationTokenSource. The loop checks that token
 * between steps. A continuation on the task then resets the running state and reports faults or
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyvira.Devices.Common.Events;
using Cyvira.Infrastructure;
using Cyvira.Logging;

namespace Cyvira.Scripting
{
    public class ScriptExecutor : ItemWithNotifyPropertyChanged
    {
        private bool _IsScriptRunning;
        
        public event EventHandler<EventArgs<DateTime>> OnScriptStarted;

        public event EventHandler<ScriptCompleteEventArgs> OnScriptCompleted;

        public event EventHandler<EventArgs<double>> OnWaiting;

        public event EventHandler<EventArgs<string>> OnCanceling;

        public event EventHandler<ScriptCommandRunningEventArgs> OnCommandRunning;

        public event EventHandler<EventArgs<string>> OnCommandFinished;

        /// <summary>
        /// The tuple carries the time left until the next command, the zero-based index of the
        /// current loop and the total loop count. A total below 1 means the script loops until
        /// stopped.
        /// </summary>
        public event EventHandler<EventArgs<Tuple<TimeSpan, int, int>>> OnNextCommandUpdate;

        public event EventHandler<EventArgs<Exception>> OnScriptError;

        /// <summary>
        /// This is fixed by the constructor. The executor listens to its PropertyChanged to stop a
        /// run when CanRunCommands turns false.
        /// </summary>
        public IScript ScriptToRun { get; private set; }

        public int RemainingLoops { get; private set; }

        public bool IsScriptRunning
        {
            get => _IsScriptRunning;
            set
            {
                // SetField raises the change notification. The value is then copied to the
                // script's own IsRunning so both report the same state.
                SetField(ref _IsScriptRunning, value, nameof(IsScriptRunning));
                if (ScriptToRun != null)
                {
                    ScriptToRun.IsRunning = value;
                }
            }
        }

        public bool IsHighResolution => Stopwatch != null && Stopwatch.IsHighResolution;

        private Stopwatch Stopwatch { get; set; }

        private Task ScriptingTask { get; set; }

        private CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Throws on a null script. RemainingLoops starts as a plain copy of Loops; Start
        /// recomputes it.
        /// </summary>
        public ScriptExecutor(IScript script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }

            ScriptToRun = script;
            ScriptToRun.PropertyChanged += ScriptToRun_PropertyChanged;
            RemainingLoops = ScriptToRun.Loops;
            Stopwatch = new Stopwatch();
        }

        private void ScriptToRun_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A device going offline (the script can no longer run) stops a run.
            if (e.PropertyName == "CanRunCommands" && IsScriptRunning && !ScriptToRun.CanRunCommands)
                Stop();
        }

        /// <summary>
        /// Starts the script.
        /// </summary>
        public void Start()
        {
            if (ScriptToRun == null)
            {
                throw new ArgumentNullException("The script is null.");
            }

            if (IsScriptRunning)
            {
                return;
            }
            // Marked running before the task starts, so a second Start before the task has run
            // returns above instead of starting a second run.
            IsScriptRunning = true;
            // A Loops value of 0 becomes -1 to mark an endless run. For example, 3 stays 3.
            RemainingLoops = ScriptToRun.Loops == 0 ? -1 : ScriptToRun.Loops;
            CancellationTokenSource = new CancellationTokenSource();
            ScriptingTask = Task.Run(async () =>
            {
                ILog log = ScriptToRun?.LogToRun;
                // At normal completion this value is passed to ScriptStopping. It is true only
                // when the script has a log that was not logging when the run began.
                bool stopLogging = log != null && !log.IsLogging;
                int currentLoop = 0;
                int totalLoops = ScriptToRun.Loops;
                // Any total of zero or less repeats the loop until the token is canceled.
                bool infiniteLoops = totalLoops < 1;
                while (infiniteLoops || currentLoop < totalLoops)
                {
                    CancellationTokenSource.Token.ThrowIfCancellationRequested();
                    IsScriptRunning = true;
                    // Events are raised inside an awaited Task.Run. Handlers therefore run on a
                    // pool thread, and the loop waits for them to return.
                    await Task.Run(() => OnScriptStarted?.Invoke(this, new EventArgs<DateTime>(DateTime.Now)));
                    ScriptToRun?.ScriptStarting();
                    // The command list is copied and sorted at the start of every loop, so changes
                    // to it take effect from the next loop.
                    List<ScriptCommand> commands = new List<ScriptCommand>(ScriptToRun.Commands.OrderBy(c => c.Time));
                    // Each command's Time is a number of seconds after this moment. A command with
                    // Time 5 runs about 5 s into the loop.
                    DateTime commandZeroTime = DateTime.Now;
                    DateTime lastCommandFinishTime = commandZeroTime;
                    foreach (ScriptCommand command in commands)
                    {
                        // Polls every 200 ms, reports the countdown and checks for cancellation.
                        // For example, with Time 5 and 1.3 s elapsed, it reports 3.7 s.
                        while (true)
                        {
                            CancellationTokenSource.Token.ThrowIfCancellationRequested();
                            TimeSpan timeSinceZero = DateTime.Now - commandZeroTime;
                            TimeSpan commandTime = TimeSpan.FromSeconds(command.Time);
                            if (timeSinceZero < commandTime)
                            {
                                TimeSpan timeToNextCommand = commandTime - timeSinceZero;
                                await Task.Run(() => OnNextCommandUpdate?.Invoke(this, new EventArgs<Tuple<TimeSpan, int, int>>(Tuple.Create(timeToNextCommand, currentLoop, totalLoops))));
                            }
                            else
                            {
                                // Commands that are already due, including several with the same
                                // Time, run back to back without waiting.
                                break;
                            }
                            await Task.Delay(200);
                        }
                        await Task.Run(() => OnCommandRunning?.Invoke(this, new ScriptCommandRunningEventArgs(command, DateTime.Now)));
                        CancellationTokenSource.Token.ThrowIfCancellationRequested();
                        try
                        {
                            string result = command.CommandFunction();
                            await Task.Run(() => OnCommandFinished?.Invoke(this, new EventArgs<string>(result)));
                            if (!command.IsDeviceOnline)
                            {
                                // Stop only requests cancellation. The run ends at the next token
                                // check.
                                Stop();
                            }
                        }
                        catch (Exception e)
                        {
                            await Task.Run(() => OnScriptError?.Invoke(this, new EventArgs<Exception>(e)));
                            Stop();
                        }
                        lastCommandFinishTime = DateTime.Now;
                    }
                    CancellationTokenSource.Token.ThrowIfCancellationRequested();
                    await Task.Run(() => OnScriptCompleted?.Invoke(this, new ScriptCompleteEventArgs(DateTime.Now)));
                    // The pause between loops is measured from when the last command finished.
                    // With LoopWaitTime 10 and 2 s already passed, the delay is 8 s. If the time
                    // has already passed, there is neither a wait nor an OnWaiting event.
                    TimeSpan timeSinceFinished = DateTime.Now - lastCommandFinishTime;
                    double scriptLoopWaitTime = ScriptToRun.LoopWaitTime;
                    if (timeSinceFinished < TimeSpan.FromSeconds(scriptLoopWaitTime))
                    {
                        await Task.Run(() => OnWaiting?.Invoke(this, new EventArgs<double>(scriptLoopWaitTime)));
                        // Passing the token lets Stop end the wait at once rather than after the
                        // full delay.
                        await Task.Delay((TimeSpan.FromSeconds(scriptLoopWaitTime) - timeSinceFinished), CancellationTokenSource.Token);
                    }
                    ++currentLoop;
                }
                IsScriptRunning = false;
                ScriptToRun.ScriptStopping(stopLogging);
            }, CancellationTokenSource.Token).ContinueWith(task =>
            {
                // An OperationCanceledException raised for this task's token leaves the task
                // Canceled rather than Faulted. Any other exception leads here and forces
                // ScriptStopping(true).
                if (task.IsFaulted)
                {
                    IsScriptRunning = false;
                    ScriptToRun.ScriptStopping(true);
                    // task.Exception is an AggregateException that wraps the exception actually
                    // thrown.
                    EventHelper.FireAsync<Exception>(OnScriptError, this, task.Exception);
                }
                else if (task.IsCanceled)
                {
                    IsScriptRunning = false;
                    ScriptToRun?.RunCanceled();
                    EventHelper.FireAsync<string>(OnCanceling, this, "");
                }
            });
        }

        /// <summary>
        /// Stops the script.
        /// </summary>
        public void Stop()
        {
            // Before the first Start there is no source, so this does nothing. Each Start creates
            // a fresh source.
            CancellationTokenSource?.Cancel();
        }
    }
}
