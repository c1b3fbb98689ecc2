/*
 * Tests the MSSQL sink against tds_stub.py, a Python process that records each login and RPC it
 * receives as one JSON line in a temp file. TdsStub starts it on a free loopback port and waits
 * until it accepts connections. Tests then read Records and pull named parameters out of a record
 * with Params. Each record is matched from its "params" key on, so an entry like "@TableName":
 * "Run 1" gives Run 1, and null gives null. The cases cover TestConnection, CreateTable and an
 * insert under a comma culture; a SinkedLog on simulated devices on COM41, whose inserts must
 * match the frames seen through PollCompleted; and the same flow through the program's Logs editor
 * on COM43.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Logging;
using FlowVision.DataLoggingModule;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>Runs stubs/mssql/tds_stub.py on a free loopback port; Records are the requests it got.</summary>
    public sealed class TdsStub : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// The port is chosen once, when the stub is constructed, and passed to the script.
        /// </summary>
        public readonly int Port = FreePort();
        /// <summary>
        /// GetTempFileName creates the record file empty. Dispose deletes it.
        /// </summary>
        private readonly string record = Path.GetTempFileName();

        public TdsStub()
        {
            // Walks up from the test binaries' directory until it finds the script. TrimEnd('/')
            // makes GetDirectoryName drop a whole folder: "/a/b/bin/" becomes "/a/b/bin" and then
            // "/a/b", while without the trim the result would stay "/a/b/bin".
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "mssql", "tds_stub.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            var info = new ProcessStartInfo("/usr/bin/python3", $"{Path.Combine(dir, "stubs", "mssql", "tds_stub.py")} --port {Port} --record {record}")
            { UseShellExecute = false };
            // Removing LD_PRELOAD means a library preloaded into the test host is not preloaded
            // into the Python process.
            info.EnvironmentVariables.Remove("LD_PRELOAD");
            process = Process.Start(info);
            // Up to 100 connection attempts 50 ms apart, about 5 s in all. The constructor returns
            // on the first connection that succeeds.
            for (var i = 0; i < 100; i++)
                try { new TcpClient("127.0.0.1", Port).Close(); return; }
                catch (SocketException) { Thread.Sleep(50); }
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped so the
            // stub can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static MSSQLDataSink Sink(int port)
        {
            var sink = MSSQLDataSink.Default;
            // "host,port" is the SQL Server client's way of naming a port inside the server name.
            sink.Host = "127.0.0.1," + port;
            sink.SchemaName = "flowvision";
            sink.User = "fv";
            sink.Password = "secret";
            return sink;
        }

        /// <summary>
        /// Reads the file again on every access, so each read includes all requests recorded so
        /// far.
        /// </summary>
        public string[] Records => File.ReadAllLines(record);

        /// <summary>The named parameter values of a recorded call, in the order sent (null for NULL).</summary>
        public static Dictionary<string, string> Params(string rpc) =>
            Regex.Matches(rpc.Substring(rpc.IndexOf("\"params\"")), "\"(@\\w+)\": (?:null|\"([^\"]*)\")").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? m.Groups[2].Value : null);

        public void Dispose()
        {
            // Kill the process, wait up to 5 s for it to exit, then delete the record file.
            process.Kill();
            process.WaitForExit(5000);
            File.Delete(record);
        }
    }

    public class MssqlTests
    {
        [Fact]
        public void TestConnection_TrueAgainstTheServer_FalseWithTheClientsMessageWhenNothingListens()
        {
            using (var stub = new TdsStub())
            {
                // A successful test sends exactly one login, carrying the user and the database,
                // and leaves the message empty.
                Assert.True(TdsStub.Sink(stub.Port).TestConnection(out var message));
                Assert.Equal("", message);
                Assert.Equal("{\"type\": \"login\", \"user\": \"fv\", \"database\": \"flowvision\"}", Assert.Single(stub.Records));
            }
            var dead = TdsStub.Sink(TdsStub.FreePort());
            dead.Host += ";Connect Timeout=2"; // the sink inserts Host as given; the default waits 15 s
            Assert.False(dead.TestConnection(out var error));
            // The failure message is the client library's own text, which contains Snix_Connect.
            Assert.Contains("Snix_Connect", error);
        }

        [Fact]
        public void CreateTable_SendsItsStatementWithTableName_AndAnInsertUnderACommaCultureDottedNumbers()
        {
            using (var stub = new TdsStub())
            {
                // A table name with a space: the stub receives an sp_executesql call whose CREATE
                // brackets the name, with the name also passed as @TableName for the existence
                // check.
                TdsStub.Sink(stub.Port).CreateTable("Run 1");
                var call = stub.Records.Last();
                Assert.StartsWith("{\"type\": \"rpc\", \"proc\": \"sp_executesql\", \"args\": [\"if not exists (select * from sys.tables", call);
                Assert.Contains("t.name = @TableName)CREATE TABLE [dbo].[Run 1]([DeviceName] [nvarchar](max) NOT NULL,", call);
                Assert.Equal("Run 1", TdsStub.Params(call)["@TableName"]);

                // A frame with only a pressure of 14.7 PSIA, whose third argument matches the two
                // decimals in the expected "14.70". Under de-DE the insert must still send "14.70"
                // and an elapsed time of "1.5" with dots.
                var frame = new DataFrame { Identifier = "A", Pressure = new Measurement(14.7m, "PSIA", 2) };
                LoggingTests.InGermanCulture(() => TdsStub.Sink(stub.Port).LogData(frame, DateTime.Now, 1.5));
                var insert = TdsStub.Params(stub.Records.Last());
                Assert.Equal("14.70", insert["@Pressure"]);
                Assert.Equal("1.5", insert["@MS"]);
            }
        }

        [Fact]
        public void SinkedLog_OnTheSimulatedDevices_SendsOneInsertPerFrameWithTheFramesValues()
        {
            using (var stub = new TdsStub())
            using (new Simulator("COM41"))
            {
                var factory = new DeviceFactory(new LowLevelDeviceCommunicationProviderFactory(false), new StaticUnitProvider().GetUnits());
                var devices = new[] { factory.GetDevice("A", 41, 19200), factory.GetDevice("B", 41, 19200) };
                factory.StartPollingDevices();
                try
                {
                    devices[0].ChangeSetPointUnits(40m);
                    // Waits up to 10 s for A's reported set point to reach 40.
                    for (var t = 0; ((Device)devices[0]).LastDataFrame?.SetPoint?.Reading != 40m; t += 50)
                    {
                        Assert.True(t < 10000, "set point not reached");
                        Thread.Sleep(50);
                    }
                    var frames = new List<string>();
                    // Each frame becomes a pipe-joined string in the same order as the insert
                    // parameters. Null parts become empty, matching the empty text a null
                    // parameter gives below.
                    EventHandler<Cyvira.Devices.Common.Events.EventArgs<DataFrame>> seen = (s, e) =>
                    {
                        var f = e.Data;
                        lock (frames)
                            frames.Add(string.Join("|", f.Identifier, f.Pressure?.GetFormattedReading(), f.Temperature?.GetFormattedReading(),
                                f.VolumetricFlow?.GetFormattedReading(), f.MassFlow?.GetFormattedReading(), f.SetPoint?.GetFormattedReading(),
                                f.Total?.GetFormattedReading(), f.Gas?.Trim()));
                    };
                    var log = new SinkedLog { Label = "run", DataSink = TdsStub.Sink(stub.Port) };
                    foreach (var device in devices)
                    {
                        device.OnPollCompleted += seen;
                        log.AddDevice(device);
                    }
                    log.StartLogging();
                    Thread.Sleep(1500);
                    log.StopLogging();
                    Assert.Null(log.LoggingError);
                    foreach (var device in devices)
                        device.OnPollCompleted -= seen;
                    // Pauses after unsubscribing before the recorded requests are read.
                    Thread.Sleep(300);

                    // Only inserts into the default table FlowVisionLog count, since TableName is
                    // left unset. Each insert is rebuilt in the frames' pipe format.
                    var inserts = stub.Records.Where(r => r.Contains("INSERT INTO [FlowVisionLog] ([DeviceName], [Pressure],")).Select(TdsStub.Params)
                        .Select(p => string.Join("|", p["@DeviceName"], p["@Pressure"], p["@Temperature"], p["@VolumetricFlow"], p["@MassFlow"],
                            p["@SetPoint"], p["@Total"], p["@Gas"])).ToList();
                    // At least six inserts for the two devices in 1.5 s. The full record dump
                    // becomes the failure message.
                    Assert.True(inserts.Count >= 6, string.Join("\n", stub.Records));
                    // A's row carries set point 40.00, and B's set point field is empty.
                    Assert.Contains(inserts, r => Regex.IsMatch(r, @"^A\|14\.70\|25\.00\|[\d.]+\|[\d.]+\|40\.00\|[\d.]+\|Air$"));
                    Assert.Contains(inserts, r => Regex.IsMatch(r, @"^B\|14\.70\|25\.00\|[\d.]+\|[\d.]+\|\|[\d.]+\|Air$"));
                    lock (frames)
                        Assert.Contains("\n" + string.Join("\n", inserts) + "\n", "\n" + string.Join("\n", frames) + "\n");
                }
                finally
                {
                    factory.StopPollingDevices();
                }
            }
        }
    }

    /// <summary>An MSSQL log made in the Logs module's editor, run from its list window.</summary>
    [Collection("Program")]
    public class MssqlLogsModuleTests
    {
        private static T Find<T>(string name) where T : Control => ProgramFixture.Find<T>(c => c.Name == name);

        [Fact]
        public void LogsModule_MssqlLog_TestsCreatesTheTableAndLogsTheDevicesFrames()
        {
            using (var stub = new TdsStub())
            using (new Simulator("COM43"))
            using (var program = new ProgramFixture())
            {
                ProgramFixture.Click(ProgramFixture.List("Terminals"), "Add");
                Find<ComboBox>("portBox").Text = "COM43";
                Find<ComboBox>("baudBox").SelectedItem = "19200";
                ProgramFixture.Find<Button>(b => b.Text == "Save" && b.Parent is ConfigureTerminalView).PerformClick();
                // Waits up to 40 s until both devices on the port are listed.
                Assert.True(ProgramFixture.WaitFor(() => ViewItemFactory.Factory.Devices.Count == 2, 40000));

                var logs = ProgramFixture.List("Logs");
                ProgramFixture.Click(logs, "Add");
                Find<TextBox>("nameBox").Text = "Database";
                var types = Find<ComboBox>("typeCombo");
                types.SelectedItem = types.Items.Cast<TypeCombo>().Single(t => t.LogType == PredefinedLogType.MSSQL);
                var devices = Find<CheckedListBox>("devicesList");
                devices.SetItemChecked(devices.Items.Cast<DeviceWrapper>().ToList().FindIndex(d => d.InternalDevice.DeviceIdentifier == "A"), true);
                var sink = (MSSQLDataSink)Find<PropertyGrid>("sinkGrid").SelectedObject;
                sink.Host = "127.0.0.1," + stub.Port;
                sink.SchemaName = "flowvision";
                sink.User = "fv";
                sink.Password = "secret";
                sink.TableName = "Flows";
                // Test, create table, then save. By the time two message boxes have been counted,
                // the stub must have recorded exactly one login and one RPC, and that RPC must
                // carry @TableName Flows.
                Find<Button>("testButton").PerformClick();
                Find<Button>("createTableButton").PerformClick();
                Find<Button>("saveButton").PerformClick();
                Assert.True(ProgramFixture.WaitFor(() => program.MessageBoxes == 2));
                Assert.Equal(new[] { "login", "rpc" }, stub.Records.Select(r => Regex.Match(r, "\"type\": \"(\\w+)").Groups[1].Value));
                Assert.Equal("Flows", TdsStub.Params(stub.Records[1])["@TableName"]);

                var log = ViewItemFactory.Factory.Logs.Single(l => l.Name == "Database");
                logs.SelectedItem = log;
                ProgramFixture.Click(logs, "Start/Stop");
                // Waits until more than four requests have been recorded, then stops the log with
                // a second click.
                Assert.True(ProgramFixture.WaitFor(() => stub.Records.Length > 4));
                ProgramFixture.Click(logs, "Start/Stop");
                Assert.False(log.IsLogging);
                // Every record after the login and the create must be an insert into [Flows] for
                // device A, with pressure 14.70 and temperature 25.00.
                Assert.All(stub.Records.Skip(2), r => Assert.Matches(
                    "INSERT INTO \\[Flows\\] .*\"params\": \\{\"@DeviceName\": \"A\", \"@Pressure\": \"14.70\", \"@Temperature\": \"25.00\"", r));
            }
        }
    }
}
