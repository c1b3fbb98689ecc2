using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FlowVision.Tests
{
    /// <summary>
    /// Runs stubs/device/sim.py on a pseudo-terminal linked as the given port name in the current
    /// directory, where Mono's SerialPort looks for it.
    /// </summary>
    public sealed class Simulator : IDisposable
    {
        private readonly Process process;
        private readonly string link;

        public Simulator(string port, bool modbus = false, bool fp = false)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "device", "sim.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            link = Path.Combine(Environment.CurrentDirectory, port);
            var info = new ProcessStartInfo("/usr/bin/python3", $"{Path.Combine(dir, "stubs", "device", "sim.py")} {(modbus ? "--modbus" : "--port")} {port} --dir {Environment.CurrentDirectory} --quiet{(fp ? " --fp" : "")}")
            { UseShellExecute = false };
            info.EnvironmentVariables.Remove("LD_PRELOAD");
            process = Process.Start(info);
            for (var i = 0; i < 100 && !File.Exists(link); i++)
                Thread.Sleep(50);
        }

        /// <summary>Makes the devices stop answering, or answer again.</summary>
        public void ToggleSilence() => Process.Start("kill", "-USR1 " + process.Id).WaitForExit();

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }
}
