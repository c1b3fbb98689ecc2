/*
 * Tests the scripting library without the shell. Run starts a ScriptExecutor on a script, records
 * its events as a list of stage names and waits for the script to end, and the facts compare that
 * list with the expected order. Other facts check a second Start on a running executor, how
 * commands sort and cancel in their list, a gas change without its gas, and a command whose device
 * is replaced while simulated devices answer on two pseudo-terminal ports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Cyvira.Scripting;
using FlowVision.Infrastructure.Interface.ViewItems;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>
    /// The script library on its own: ScriptExecutor runs a script's passes and reports each stage.
    /// </summary>
    public class ScriptingTests
    {
        private static List<string> Run(Script script)
        {
            var seen = new List<string>();
            // A stage equal to the last one recorded is dropped, so a countdown that repeats the
            // same update shows once; the lock is there because events can arrive on a thread
            // other than the test's.
            Action<string> add = s => { lock (seen) if (seen.Count == 0 || seen[seen.Count - 1] != s) seen.Add(s); };
            var executor = new ScriptExecutor(script);
            executor.OnScriptStarted += (s, e) => add("started");
            executor.OnNextCommandUpdate += (s, e) => add("next in loop " + e.Data.Item2 + " of " + e.Data.Item3);
            executor.OnScriptCompleted += (s, e) => add("completed");
            executor.OnWaiting += (s, e) => add("waiting " + e.Data);
            executor.OnScriptError += (s, e) => add("error " + e.Data.GetType().Name);
            executor.OnCanceling += (s, e) => add("canceled");
            executor.Start();
            // The first wait gives the script up to 2 seconds to start running and the second up
            // to 10 seconds in all to stop; neither fails on timeout, and the assertions on the
            // returned list decide the test.
            var watch = Stopwatch.StartNew();
            while (!script.IsRunning && watch.ElapsedMilliseconds < 2000) Thread.Sleep(10);
            while (script.IsRunning && watch.ElapsedMilliseconds < 10000) Thread.Sleep(10);
            // Events raised just after IsRunning turns false, such as the wait after the last
            // pass, get time to reach the list before it is copied.
            Thread.Sleep(300);
            lock (seen) return new List<string>(seen);
        }

        [Fact]
        public void Executor_RunsEachLoop_AndWaitsBetweenThem()
        {
            var watch = Stopwatch.StartNew();
            var seen = Run(new Script { Name = "empty", Loops = 2, LoopWaitTime = 0.5 });
            // Each of the two passes of an empty script gives started, completed and a 0.5 s wait,
            // so the two waits alone make the 1000 ms lower bound below.
            Assert.Equal(new[] { "started", "completed", "waiting 0.5", "started", "completed", "waiting 0.5" }, seen);
            Assert.InRange(watch.ElapsedMilliseconds, 1000, 5000);
        }

        [Fact]
        public void Executor_CountsDownToACommand_ReportsItsFailureThroughOnScriptError_AndCancels()
        {
            var script = new Script { Name = "no device", Loops = 0 };
            // The command has no device, so when its 0.5 s countdown ends the failure arrives as a
            // NullReferenceException through OnScriptError and the run is canceled; with Loops = 0
            // the update reads "loop 0 of 0".
            script.Commands.Add(new ScriptCommand(script) { Time = 0.5, ActionType = ActionType.DisplayData });
            Assert.Equal(new[] { "started", "next in loop 0 of 0", "error NullReferenceException", "canceled" }, Run(script));
        }

        [Fact]
        public void Executor_StartedTwiceAtOnce_RunsTheScriptOnce()
        {
            // The pause before the second pass keeps the first run going while Start is called again.
            var executor = new ScriptExecutor(new Script { Name = "twice", Loops = 2, LoopWaitTime = 5 });
            var passes = 0;
            executor.OnScriptStarted += (s, e) => Interlocked.Increment(ref passes);
            executor.Start();
            executor.Start();
            // After one second the first pass has completed and sits in its 5-second wait, so a
            // second started event could only come from the second Start beginning another run.
            Thread.Sleep(1000);
            executor.Stop();
            Assert.Equal(1, passes);
        }

        [Fact]
        public void Commands_CompareByTime_AndANewRowCanceledAfterItsCommitStays()
        {
            var list = new ScriptCommandList();
            var late = new ScriptCommand { Time = 5 };
            list.Add(late);
            var added = list.AddNew();
            // EndNew commits the new row at index 1, so the CancelNew that follows for the same
            // index leaves it in the list.
            list.EndNew(1);
            list.CancelNew(1);
            Assert.Equal(new[] { added, late }, list);
            // Equal times compare as 0 even between different objects, and the new row compares
            // less than late, matching the order asserted above.
            Assert.Equal(new[] { 0, 0, -1 }, new[] { late.CompareTo(late), late.CompareTo(new ScriptCommand { Time = 5 }), added.CompareTo(late) });
        }

        [Fact]
        public void GasChange_WithoutItsGas_IsDescribedAndRefused()
        {
            var command = new ScriptCommand { ActionType = ActionType.ChangeGas };
            Assert.Equal("Change Gas", command.Description);
            // With no gas chosen, the error text for the ActionParameters column is not empty,
            // which is how the command is refused.
            Assert.NotEqual("", command["ActionParameters"]);
        }

        [Fact]
        public void Command_GivenAnotherDevice_NoLongerFollowsTheFirst()
        {
            using (var first = new Simulator("COM111"))
            using (var second = new Simulator("COM112"))
            {
                var factory = SimulatedDevices.NewFactory();
                try
                {
                    var old = factory.GetDevice("A", 111, 19200);
                    var command = new ScriptCommand { Device = old };
                    // The device is replaced before the handler is attached to the old one and
                    // before its simulator is silenced.
                    command.Device = factory.GetDevice("A", 112, 19200);
                    var offline = false;
                    old.OnDeviceOnlineChanged += (s, e) => offline = !e.Data;
                    // Only COM111 stops answering, so the old device goes offline while the
                    // command must report the state of its new device on COM112.
                    first.ToggleSilence();
                    var watch = Stopwatch.StartNew();
                    while (!offline && watch.ElapsedMilliseconds < 30000) Thread.Sleep(50);
                    // The extra half second leaves time for anything still tied to the old device
                    // to change the command's state before it is checked.
                    Thread.Sleep(500);
                    Assert.True(offline && command.IsDeviceOnline);
                }
                finally
                {
                    // Polling stops before the using blocks end and the simulators are killed, so
                    // no polling keeps reading ports that are gone.
                    factory.StopPollingDevices();
                }
            }
        }
    }
}
