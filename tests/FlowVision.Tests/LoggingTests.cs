/*
 * Runs the logging library against live simulated devices: text file logs (header, row layout,
 * appending on restart, splitting, failures), sinked logs writing to MySQL, Access or an in-memory
 * sink, the schedulers, and a saved and reloaded log collection. A class fixture opens the
 * simulator on COM31, tares A and B and starts polling once, so every test in the class shares the
 * same polled devices and whatever set point the last test left. Most tests wait on conditions
 * with Wait rather than fixed sleeps. Tests that silence the simulator or change the set point
 * restore or re-establish what they need themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Storage;
using Cyvira.Logging;
using Cyvira.Logging.Sinks;
using MySql.Data.MySqlClient;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>Controller A and meter B of the simulator on COM31, loaded and polled as the program does.</summary>
    public sealed class SimulatedDevices : IDisposable
    {
        /// <summary>
        /// Field initializers run in order before the constructor body, so the simulated port is
        /// open before the factory and GetDevice use it.
        /// </summary>
        public readonly Simulator Sim = new Simulator("COM31");
        public readonly DeviceFactory Factory = NewFactory();
        public readonly IDeviceExtended A, B;

        public SimulatedDevices()
        {
            // Both devices sit on port 31 at 19200 baud. The asserts below treat A as having a set
            // point and B as having none: B's set point column is empty.
            A = Factory.GetDevice("A", 31, 19200);
            B = Factory.GetDevice("B", 31, 19200);
            A.Tare();
            B.Tare();
            Factory.StartPollingDevices();
        }

        /// <summary>
        /// Also used by tests that need a second factory for another simulator. It is never shared
        /// with the fixture's own factory.
        /// </summary>
        public static DeviceFactory NewFactory() =>
            new DeviceFactory(new LowLevelDeviceCommunicationProviderFactory(false), new StaticUnitProvider().GetUnits());

        /// <summary>
        /// Polling stops before the simulator is disposed, so no poll is still running when the
        /// simulated port goes away.
        /// </summary>
        public void Dispose()
        {
            Factory.StopPollingDevices();
            Sim.Dispose();
        }
    }

    public class LoggingTests : IClassFixture<SimulatedDevices>
    {
        /// <summary>
        /// The header has eleven comma-separated columns. The tests split rows on commas and
        /// require this count, so decimals must be written with a dot in every culture.
        /// </summary>
        private const string Header = "Device,Pressure,Temperature,Volumetric Flow,Mass Flow,Set Point,Total,Gas,Date,Time,Elaps. Mill.";
        private readonly SimulatedDevices d;

        public LoggingTests(SimulatedDevices devices) => d = devices;

        private static string TempDir() => Path.Combine(Path.GetTempPath(), "fv-log-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Checks done every 50 ms and fails once the slept time reaches ms. For example, with ms =
        /// 100 the checks run at t = 0 and t = 50, and at t = 100 the assert fails. The time done()
        /// itself takes is not counted.
        /// </summary>
        private static void Wait(Func<bool> done, int ms = 15000)
        {
            for (var t = 0; !done(); t += 50)
            {
                Assert.True(t < ms, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>Runs action on this thread under a culture that writes decimals with a comma.</summary>
        public static void InGermanCulture(Action action)
        {
            // The previous culture is restored in finally, so a throwing action can't leave this
            // thread in de-DE for later tests.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        /// <summary>Keeps the frames it gets, or throws while Fail is set.</summary>
        private class FramesSink : DataSink
        {
            public readonly List<DataFrame> Frames = new List<DataFrame>();
            public bool Fail = true;

            /// <summary>
            /// While Fail is true, every frame throws an IOException, which makes a SinkedLog stop
            /// with an error. Once Fail is cleared, frames are kept under a lock because the test
            /// reads the list under the same lock while frames may still arrive.
            /// </summary>
            public override void LogData(DataFrame data, DateTime date, double ellapsedMilliseconds)
            {
                if (Fail)
                    throw new IOException("unreachable");
                lock (Frames)
                    Frames.Add(data);
            }
        }

        /// <summary>
        /// Changes A's set point and waits until both A's and B's mass flow readings equal it. The
        /// later asserts on the mass flow and set point columns depend on these settled values.
        /// </summary>
        private void SetPoint(decimal value)
        {
            d.A.ChangeSetPointUnits(value);
            Wait(() => ((Device)d.A).LastDataFrame?.MassFlow?.Reading == value && ((Device)d.B).LastDataFrame?.MassFlow?.Reading == value);
        }

        /// <summary>
        /// Builds a csv log named and labelled "run" into dir. The helper doesn't create dir, which
        /// lets the offline-device test check that a refused start doesn't create it either.
        /// </summary>
        private static TextFileLog TextLog(string dir, params ICanBePolled[] devices)
        {
            var log = new TextFileLog { Label = "run", LogName = "run", LogToDirectory = dir, Extension = "csv" };
            foreach (var device in devices)
                log.AddDevice(device);
            return log;
        }

        /// <summary>
        /// Sets host, port, schema and user on the sink returned by MySQLDataSink.Default. Only the
        /// password varies, so a refused login can be tested.
        /// </summary>
        private static MySQLDataSink MySql(string password = "flowvision")
        {
            var sink = MySQLDataSink.Default;
            sink.Host = "127.0.0.1";
            sink.Port = "3306";
            sink.SchemaName = sink.User = "flowvision";
            sink.Password = password;
            return sink;
        }

        [Fact]
        public void TextLog_WritesHeaderAndARowPerFrame_AndARestartAppendsToTheSameFile()
        {
            // Set point 40 first, so A's mass flow and set point columns both read 40.00.
            SetPoint(40m);
            var log = TextLog(TempDir(), d.A, d.B);
            log.StartLogging();
            // One second of logging, then stop. The line count is taken so the restart can be
            // shown to add rows to the same file.
            Thread.Sleep(1000);
            log.StopLogging();
            var before = File.ReadAllLines(log.LogFileFullPath).Length;
            Thread.Sleep(1000);
            log.StartLogging();
            Thread.Sleep(500);
            // Fires A's data events under de-DE while the log runs, so rows are also formatted
            // under a comma culture. The eleven-column check below then shows the decimals still
            // use dots.
            InGermanCulture(((Device)d.A).FireDataEvents);
            log.StopLogging();

            // Exactly one file, whose header appears only at index 0, shows the restart appended
            // to the existing file without writing a second header.
            var lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(log.LogToDirectory)));
            Assert.Equal(0, Array.LastIndexOf(lines, Header));
            Assert.True(lines.Length > before);
            var rows = lines.Skip(1).Select(l => l.Split(',')).ToList();
            Assert.All(rows, r => Assert.Equal(11, r.Length));
            // Column positions follow Header: 1 pressure, 2 temperature, 4 mass flow, 5 set point,
            // 7 gas. B's set point column is empty.
            Assert.Contains(rows, r => r[0] == "A" && r[1] == "14.70" && r[2] == "25.00" && r[4] == "40.00" && r[5] == "40.00" && r[7] == "Air");
            Assert.Contains(rows, r => r[0] == "B" && r[4] == "40.00" && r[5] == "");
        }

        [Fact]
        public void TextLog_SplitsBySizeAndByTime_IntoNewFilesWithTheirOwnHeader()
        {
            // One log splits by size with a value of 2, the other by time with 0.02. Both run
            // together until each has rolled over into at least three files.
            var logs = new[] { TextLog(TempDir(), d.A, d.B).SplitBySize(2), TextLog(TempDir(), d.A, d.B).SplitByTime(0.02) };
            foreach (var log in logs)
                log.StartLogging();
            Wait(() => logs.All(l => Directory.GetFiles(l.LogToDirectory).Length >= 3));
            foreach (var log in logs)
            {
                log.StopLogging();
                var files = Directory.GetFiles(log.LogToDirectory).OrderBy(f => f).ToList();
                // Every file starts with the header, including each file started by a split. The
                // first two files in name order are finished ones, so each must hold the header
                // plus at least two rows.
                Assert.All(files, f => Assert.Equal(Header, File.ReadLines(f).First()));
                Assert.All(files.Take(2), f => Assert.True(File.ReadAllLines(f).Length > 2));
            }
            // The size-split files pass 2000 bytes before the next one starts, consistent with a
            // limit of 2 kilobytes (the splitter's MaxFileSizeInKb, asserted in the collection
            // test).
            Assert.All(Directory.GetFiles(logs[0].LogToDirectory).OrderBy(f => f).Take(2), f => Assert.True(new FileInfo(f).Length > 2000));
        }

        [Fact]
        public void TextLog_StartWithoutDevicesOrWithAnOfflineDevice_ThrowsBeforeAnyFileIsTouched()
        {
            var dir = TempDir();
            // A log with no devices throws ArgumentNullException on start.
            Assert.Throws<ArgumentNullException>(() => TextLog(dir).StartLogging());
            var log = TextLog(dir, d.A);
            // Silencing the simulator takes the devices offline. The finally block toggles it back
            // and waits for both devices, so later tests in the class see them online again.
            d.Sim.ToggleSilence();
            try
            {
                Wait(() => !d.A.IsOnline);
                // Assert.Throws<Exception> passes only for exactly the base Exception type, not a
                // subclass.
                Assert.Throws<Exception>(() => log.StartLogging());
            }
            finally
            {
                d.Sim.ToggleSilence();
                Wait(() => d.A.IsOnline && d.B.IsOnline);
            }
            // Neither refused start created the log directory or left the log running.
            Assert.False(Directory.Exists(dir));
            Assert.False(log.IsLogging);
        }

        [Fact]
        public void TextLog_WriteError_SetsLoggingErrorAndStops()
        {
            var log = TextLog(TempDir(), d.A);
            log.StartLogging();
            // With the folder deleted under a running log, a later write fails. The log stops by
            // itself and keeps an IOException, or a subtype, in LoggingError.
            ProgramFixture.DeleteLogFolder(log.LogToDirectory);
            Wait(() => !log.IsLogging);
            Assert.IsAssignableFrom<IOException>(log.LoggingError);
        }

        [Fact]
        public void MySqlSink_TestsConnection_CreatesTable_AndLogsTheFramesValues_AlsoUnderACommaCulture()
        {
            // A successful test leaves an empty message. A wrong password returns the server's
            // access-denied text for the flowvision user.
            Assert.True(MySql().TestConnection(out var message), message);
            Assert.Equal("", message);
            Assert.False(MySql("wrong").TestConnection(out message));
            Assert.Contains("Access denied for user 'flowvision'", message);

            SetPoint(25m);
            var sink = MySql();
            // A unique table name per run keeps runs apart. The table is dropped in finally even
            // when an assert fails.
            sink.TableName = "log_" + Guid.NewGuid().ToString("N");
            sink.CreateTable(sink.TableName);
            using (var db = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=flowvision;Uid=flowvision;Pwd=flowvision"))
            {
                db.Open();
                try
                {
                    var log = new SinkedLog { DataSink = sink };
                    log.AddDevice(d.A);
                    log.AddDevice(d.B);
                    log.StartLogging();
                    Thread.Sleep(1000);
                    log.StopLogging();
                    Assert.Null(log.LoggingError);
                    // Writes one extra row straight to the sink under de-DE with elapsed time 1.5.
                    // The third assert finds that row by ElapsedTime 1.5 and checks its pressure
                    // still reads 14.7, so the comma culture didn't change the number.
                    InGermanCulture(() => sink.LogData(((Device)d.A).LastDataFrame, DateTime.Now, 1.5));

                    var rows = new List<object[]>();
                    using (var reader = new MySqlCommand($"SELECT DeviceName, Pressure, MassFlow, SetPoint, Gas, ElapsedTime FROM {sink.TableName}", db).ExecuteReader())
                        while (reader.Read())
                            rows.Add(Enumerable.Range(0, 6).Select(reader.GetValue).ToArray());
                    // Numeric columns come back as float and are compared with float literals. B's
                    // SetPoint comes back as DBNull because B's frames carry no set point.
                    Assert.Contains(rows, r => (string)r[0] == "A" && (float)r[1] == 14.7f && (float)r[2] == 25 && (float)r[3] == 25 && (string)r[4] == "Air");
                    Assert.Contains(rows, r => (string)r[0] == "B" && (float)r[2] == 25 && r[3] is DBNull);
                    Assert.Contains(rows, r => (string)r[0] == "A" && (float)r[1] == 14.7f && (float)r[5] == 1.5f);
                }
                finally
                {
                    new MySqlCommand($"DROP TABLE {sink.TableName}", db).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void SinkedLog_RestartedAfterAFailedWrite_WritesEachEventOnce_AndNoMoreOfARemovedDevice()
        {
            // The sink starts out failing, so the first start ends with the log stopped on its
            // own. The restart then has to deliver each of A's events at most once: the number of
            // A frames must lie between 1 and the PollCompleted events counted while the handler
            // was attached.
            var sink = new FramesSink();
            var log = new SinkedLog { DataSink = sink };
            log.AddDevice(d.A);
            log.AddDevice(d.B);
            log.StartLogging();
            Wait(() => !log.IsLogging);
            sink.Fail = false;
            var fired = 0;
            EventHandler<Cyvira.Devices.Common.Events.EventArgs<DataFrame>> seen = (s, e) => Interlocked.Increment(ref fired);
            d.A.OnPollCompleted += seen;
            log.StartLogging();
            Thread.Sleep(1000);
            // The frame count is taken 300 ms after B is removed, giving a frame already in
            // progress time to land. Frames after that point must include A and none of B.
            log.RemoveDevice(d.B);
            Thread.Sleep(300);
            var removed = sink.Frames.Count;
            Thread.Sleep(1000);
            log.StopLogging();
            d.A.OnPollCompleted -= seen;
            lock (sink.Frames)
            {
                Assert.InRange(sink.Frames.Count(f => f.Identifier == "A"), 1, fired);
                Assert.Contains(sink.Frames.Skip(removed), f => f.Identifier == "A");
                Assert.DoesNotContain(sink.Frames.Skip(removed), f => f.Identifier == "B");
            }
        }

        [Fact]
        public void TextLog_DeviceRemovedWhileLogging_WritesNoMoreRows()
        {
            // The same removal check on a text file log: after a 300 ms grace period, the line
            // count marks the point after which only A rows may appear.
            var log = TextLog(TempDir(), d.A, d.B);
            log.StartLogging();
            Thread.Sleep(500);
            log.RemoveDevice(d.B);
            Thread.Sleep(300);
            var removed = ProgramFixture.ReadLines(log.LogFileFullPath).Length;
            Thread.Sleep(1000);
            log.StopLogging();
            var rows = File.ReadAllLines(log.LogFileFullPath).Skip(removed).ToList();
            Assert.Contains(rows, r => r.StartsWith("A,"));
            Assert.DoesNotContain(rows, r => r.StartsWith("B,"));
        }

        [Fact]
        public void TextLog_AProversMeasurementGoesToTheFPLayoutsFile_AndLeavesAnotherLayoutLogging()
        {
            // A second simulator in prover mode on COM101, with its own factory, keeps this test
            // away from the fixture's A and B.
            using (new Simulator("COM101", fp: true))
            {
                var factory = SimulatedDevices.NewFactory();
                var prover = factory.GetDevice("F", 101, 19200);
                factory.StartPollingDevices();
                try
                {
                    Wait(() => prover.IsOnline && prover.LastDataFrameFP != null);
                    // Two logs on the same prover: a plain one, and an FP one whose measurement
                    // log goes into its own directory under the name "measurement".
                    var plain = TextLog(TempDir(), prover);
                    var fp = TextLog(TempDir(), prover);
                    fp.IsFP = true;
                    fp.FPMeasLogName = "measurement";
                    fp.FPMeasLogToDirectory = fp.LogToDirectory;
                    plain.StartLogging();
                    fp.StartLogging();
                    prover.FPStartMeasurement(1);
                    // Waits until the measurement file exists and has a row containing
                    // ",Completed,".
                    Wait(() => File.Exists(fp.FPMeasLogFileFullPath) && ProgramFixture.ReadLines(fp.FPMeasLogFileFullPath).Any(r => r.Contains(",Completed,")));
                    // Fires the prover's events under de-DE while both logs run. The plain log
                    // must end without an error, and every line of the FP log's main file, header
                    // included, must have 12 comma-separated fields.
                    InGermanCulture(((Device)prover).FireDataEvents);
                    plain.StopLogging();
                    fp.StopLogging();
                    Assert.True(plain.LoggingError is null, plain.LoggingError?.ToString());
                    var lines = File.ReadAllLines(fp.LogFileFullPath);
                    Assert.All(lines, l => Assert.Equal(12, l.Split(',').Length));
                }
                finally
                {
                    factory.StopPollingDevices();
                }
            }
        }

        [Fact]
        public void AccessSink_MissingFileStopsTheLogWithFileNotFound_AndTestConnectionGivesTheInstallHint()
        {
            // The file path points into a temp folder that is never created. Starting the log
            // stops it with FileNotFoundException, and TestConnection fails with a message naming
            // the engine the sink requires.
            var sink = AccessDataSink.Default;
            sink.FilePath = Path.Combine(TempDir(), "missing.accdb");
            var log = new SinkedLog { DataSink = sink };
            log.AddDevice(d.A);
            log.StartLogging();
            Wait(() => !log.IsLogging);
            Assert.IsType<FileNotFoundException>(log.LoggingError);
            Assert.False(sink.TestConnection(out var message));
            Assert.Contains("requires 'Microsoft Access Database Engine 2010 Redistributable'", message);
        }

        [Fact]
        public void Schedulers_ApplicationStartsAStoppedLogAndKeepsARunningOne_ManualTogglesOnSelection()
        {
            // The application scheduler starts a stopped log on ApplicationStarted and leaves an
            // already running log running on a second call. The manual scheduler ignores
            // ApplicationStarted, and each LogSelected call toggles the log.
            var withApp = TextLog(TempDir(), d.A).StartWithApplication();
            withApp.ApplicationStarted();
            Assert.True(withApp.IsLogging);
            withApp.ApplicationStarted();
            Assert.True(withApp.IsLogging);
            withApp.StopLogging();

            var manual = TextLog(TempDir(), d.A).StartManually();
            manual.ApplicationStarted();
            Assert.False(manual.IsLogging);
            manual.LogSelected();
            Assert.True(manual.IsLogging);
            manual.LogSelected();
            Assert.False(manual.IsLogging);
        }

        [Fact]
        public void LogCollection_ReadsBackTheConcreteLogs_AFileOpenElsewhereReadsAsItsType_AndRebuildFindsTheDevicesByKey()
        {
            var store = new StandardFileStore(TempDir());
            var text = TextLog(TempDir(), d.A, d.B).SplitBySize(100).StartWithApplication();
            var sinked = new SinkedLog { Label = "db", DataSink = MySql() }.StartManually();
            sinked.AddDevice(d.B);
            store.Serialize("logs.xml", new LogCollection { text, sinked });
            var file = Path.Combine(store.GetWorkingDirectory(), "logs.xml");
            // While a read handle is open on the file, the path-string Deserialize extension still
            // reads it and yields both ids in saved order.
            using (File.OpenRead(file))
                Assert.Equal(new[] { text.Id, sinked.Id }, file.Deserialize<LogCollection>().Select(l => l.Id));

            // A reloaded collection keeps each log's concrete type, splitter size, schedulers and
            // sink host. Its devices are held only as keys, so both logs report NeedsRebuild until
            // Rebuild is called.
            var loaded = store.Deserialize<LogCollection>("logs.xml");
            var t = Assert.IsType<TextFileLog>(loaded[0]);
            var s = Assert.IsType<SinkedLog>(loaded[1]);
            Assert.Equal(text.Id, t.Id);
            Assert.Equal(100, Assert.IsType<LogSplitterBySize>(t.LogSplitter).MaxFileSizeInKb);
            Assert.IsType<ApplicationLogScheduler>(t.LogScheduler);
            Assert.IsType<ManualLogScheduler>(s.LogScheduler);
            Assert.Equal("127.0.0.1", Assert.IsType<MySQLDataSink>(s.DataSink).Host);
            Assert.True(t.NeedsRebuild && s.NeedsRebuild);

            var factory = SimulatedDevices.NewFactory();
            try
            {
                // Rebuild on a fresh factory resolves the saved keys to devices, in the order the
                // logs listed them, and clears NeedsRebuild.
                t.Rebuild(factory);
                s.Rebuild(factory);
                Assert.False(t.NeedsRebuild || s.NeedsRebuild);
                Assert.Equal(new[] { "A-12345-COM31-19200", "B-12346-COM31-19200" }, t.Devices.Select(x => x.RepositoryKey));
                Assert.Equal(sinked.DeviceKeys, s.Devices.Select(x => x.RepositoryKey));
            }
            finally
            {
                factory.StopPollingDevices();
            }
        }
    }
}
