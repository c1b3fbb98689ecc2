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
            Action<string> add = s => { lock (seen) if (seen.Count == 0 || seen[seen.Count - 1] != s) seen.Add(s); };
            var executor = new ScriptExecutor(script);
            executor.OnScriptStarted += (s, e) => add("started");
            executor.OnNextCommandUpdate += (s, e) => add("next in loop " + e.Data.Item2 + " of " + e.Data.Item3);
            executor.OnScriptCompleted += (s, e) => add("completed");
            executor.OnWaiting += (s, e) => add("waiting " + e.Data);
            executor.OnScriptError += (s, e) => add("error " + e.Data.GetType().Name);
            executor.OnCanceling += (s, e) => add("canceled");
            executor.Start();
            var watch = Stopwatch.StartNew();
            while (!script.IsRunning && watch.ElapsedMilliseconds < 2000) Thread.Sleep(10);
            while (script.IsRunning && watch.ElapsedMilliseconds < 10000) Thread.Sleep(10);
            Thread.Sleep(300);
            lock (seen) return new List<string>(seen);
        }

        [Fact]
        public void Executor_RunsEachLoop_AndWaitsBetweenThem()
        {
            var watch = Stopwatch.StartNew();
            var seen = Run(new Script { Name = "empty", Loops = 2, LoopWaitTime = 0.5 });
            Assert.Equal(new[] { "started", "completed", "waiting 0.5", "started", "completed", "waiting 0.5" }, seen);
            Assert.InRange(watch.ElapsedMilliseconds, 1000, 5000);
        }

        [Fact]
        public void Executor_CountsDownToACommand_ReportsItsFailureThroughOnScriptError_AndCancels()
        {
            var script = new Script { Name = "no device", Loops = 0 };
            script.Commands.Add(new ScriptCommand(script) { Time = 0.5, ActionType = ActionType.DisplayData });
            Assert.Equal(new[] { "started", "next in loop 0 of 0", "error NullReferenceException", "canceled" }, Run(script));
        }
    }
}
