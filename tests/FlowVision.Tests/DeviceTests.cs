/*
 * Runs device jobs straight through DeviceFactory and the serial providers, with no program UI.
 * Each test starts a simulator, creates devices with GetDevice(id, port, baud), works them through
 * Poll and the set point, register and flow prover calls, and stops polling before the simulator
 * goes. Until is the shared wait: it polls a condition until a deadline and fails the test if the
 * time runs out. The later tests cover saving and reloading devices, finding a device on a port,
 * watching for it to drop off, and Modbus registers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure.Storage;
using Xunit;

namespace FlowVision.Tests
{
    /// <summary>
    /// Device jobs through DeviceFactory and the serial providers against stubs/device/sim.py. Each test
    /// has its own COM number: the provider factory keeps one open port per number for the process.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Each call builds a new provider factory, so a test that makes two factories gets two of
        /// them.
        /// </summary>
        private static DeviceFactory NewFactory() =>
            new DeviceFactory(new LowLevelDeviceCommunicationProviderFactory(false), new StaticUnitProvider().GetUnits());

        /// <summary>
        /// Checks the condition first, so a condition that is already true returns at once;
        /// otherwise it sleeps 50 ms between tries. With the default 5000 ms that is about 100
        /// tries before the timeout assertion fails.
        /// </summary>
        private static void Until(Func<bool> done, int ms = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void LoadedDevice_PollsWithUnitsAndInformation_ListsGases_AuditsRegisters()
        {
            using (new Simulator("COM21"))
            {
                var factory = NewFactory();
                var a = factory.GetDevice("A", 21, 19200);
                var frame = a.Poll();
                // The units are checked in this order: pressure, temperature, volumetric flow,
                // mass flow, set point, total.
                Assert.Equal(new[] { "PSIA", "°C", "CCM", "SCCM", "SCCM", "SCC" },
                    new[] { frame.Pressure, frame.Temperature, frame.VolumetricFlow, frame.MassFlow, frame.SetPoint, frame.Total }.Select(m => m.Units));
                Assert.Equal(14.70m, frame.Pressure.Reading);
                Assert.Equal(2, frame.MassFlow.Decimals);
                Assert.Equal("Air", frame.Gas);
                Assert.Equal(new[] { "Sim Instruments", "MC-100SCCM-D", "12345", "01/15/2024", "SIM" },
                    new[] { a.Manufacturer, a.Model, ((DeviceExtended)a).SerialNumber.ToString(), a.MfgDate, a.CalibratedBy });

                Assert.Equal(30, a.AvailableGasses.Count);
                Assert.False(a.HasCustomGasList);
                // The gas list is indexed by gas number: entry 8 is N2, as FindByGasNumber(8)
                // finds in DeviceModelTests.
                Assert.Equal("N2", a.GetGasList()[8]);

                var mass = new EPROMAddress(44, a.ReadAddress(44));
                // Register 44 passes when it lies between 0.9 and 1.1 measured against register
                // 32. Register 16 holds 199 and fails a 0 to 100 range, and the failed audit
                // leaves that message in gasSetup.Error.
                Assert.True(new EPROMAddressAudit(mass, 0.9m, 1.1m, new EPROMAddress(32, a.ReadAddress(32))).Passed);
                var gasSetup = new EPROMAddress(16, a.ReadAddress(16));
                Assert.False(new EPROMAddressAudit(gasSetup, 0, 100).Passed);
                Assert.Equal("Address 16 (199) is outside of the normal range of 0 to 100", gasSetup.Error.Error);

                var frames = 0;
                a.OnPollCompleted += (s, e) => frames++;
                // No frame arrives in 300 ms before StartPollingDevices, so Poll alone does not
                // start background polling.
                Thread.Sleep(300);
                Assert.Equal(0, frames);
                factory.StartPollingDevices();
                Until(() => frames > 1);
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void Controller_TakesSetPointTareTotalGasAndLock_MeterRefusesSetPoint()
        {
            using (new Simulator("COM22"))
            {
                var factory = NewFactory();
                var a = factory.GetDevice("A", 22, 19200);
                var b = factory.GetDevice("B", 22, 19200);

                // The simulator starts at 0.3. Both devices are tared, and afterwards A reads 0.
                Assert.Equal(0.3m, a.Poll().MassFlow.Reading);
                a.Tare();
                b.Tare();
                Assert.Equal(0m, a.Poll().MassFlow.Reading);

                a.ChangeSetPointPercentage(50);
                Assert.Equal(50m, a.Poll().SetPoint.Reading);
                a.ChangeSetPointUnits(25.5m);
                var frame = a.Poll();
                // A's flow follows its set point at once, and the meter B reads the same flow.
                Assert.Equal(new[] { 25.5m, 25.5m }, new[] { frame.SetPoint.Reading, frame.MassFlow.Reading });
                Assert.Equal(25.5m, b.Poll().MassFlow.Reading);
                // The meter refuses any set point with InvalidOperationException. A controller
                // refuses 103, in percent and in units alike, with ArgumentOutOfRangeException.
                Assert.Throws<InvalidOperationException>(() => b.ChangeSetPointPercentage(10));
                Assert.Throws<ArgumentOutOfRangeException>(() => a.ChangeSetPointPercentage(103));
                Assert.Throws<ArgumentOutOfRangeException>(() => a.ChangeSetPointUnits(103m));

                // The totalizer first has to pass 0.2, so a reset below 0.2 shows that it really
                // cleared.
                Until(() => a.Poll().Total.Reading > 0.2m);
                a.ResetTotalizer();
                Assert.True(a.Poll().Total.Reading < 0.2m);

                // Setting the gas changes what the device reports; both the polled gas and
                // SelectedGas are checked.
                a.SelectedGas = a.AvailableGasses.FindByGasNumber(8);
                Assert.Equal("N2", a.Poll().Gas);
                Assert.Equal("N2", a.SelectedGas.ShortGasName);

                a.LockScreen();
                // A locked screen shows as the single status "LCK", and unlocking clears the list.
                Assert.Equal(new[] { "LCK" }, a.Poll().Status);
                a.UnlockScreen();
                Assert.Empty(a.Poll().Status);
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void Settings_WriteTheRegisters_AndReadBackThroughTheGetters()
        {
            using (new Simulator("COM26"))
            {
                var factory = NewFactory();
                var a = (DeviceExtended)factory.GetDevice("A", 26, 19200);

                a.VolumetricScale = new Scale(20, "LPM", 1);
                // A range of 20 LPM reads back as 19.53125, so a written range is not always read
                // back exactly.
                Assert.Equal(new object[] { 19.53125m, "LPM", 1 }, new object[] { a.VolumetricScale.Range, a.VolumetricScale.Units, a.VolumetricScale.DecimalPlaces });
                Assert.Equal(8 + 1 + 400, a.ReadAddress(32));
                // Only the bits under the mask 0xF40 are compared.
                Assert.Equal(512, a.ReadAddress(45) & 0xF40);

                a.TotalizerScale = new Scale(0, "SCI", 2);
                // The second write replaces the first; only the SCF setting is checked.
                a.TotalizerScale = new Scale(0, "SCF", 1);
                Assert.Equal(new object[] { "SCF", 1 }, new object[] { a.TotalizerScale.Units, a.TotalizerScale.DecimalPlaces });
                Assert.Equal(512 + 64 + 1, a.ReadAddress(48));

                a.PIDType = PIDType.PD2I;
                a.ProportionalControlVariable = 100;
                a.DifferentialControlVariable = 2500;
                a.IntegralControlVariable = 4000;
                a.PressureAveraging = 10;
                a.FlowAveraging = 5;
                a.HideGas = true;
                a.ValveOffset = 1234;
                Assert.Equal(new object[] { PIDType.PD2I, 100, 2500, 4000, 10, 5, true, 1234 },
                    new object[] { a.PIDType, a.ProportionalControlVariable, a.DifferentialControlVariable, a.IntegralControlVariable, a.PressureAveraging, a.FlowAveraging, a.HideGas, a.ValveOffset });
                // Each register number is read with the ReadAddress method group and paired by
                // position with the value above it.
                Assert.Equal(new[] { 2, 100, 2500, 4000, 0x0A05, 199 | 16384, 1234 }, new[] { 85, 21, 22, 23, 47, 16, 53 }.Select(a.ReadAddress));
                // Once HideGas is set, a poll reports no gas at all.
                Assert.Null(a.Poll().Gas);

                a.SetPrimaryAnalogOutputVolts(0, 5, 2.5);
                a.SetSecondaryAnalogOutputVolts(0, 10, 2.5);
                // Both outputs are set with 2.5 as their last argument but over different ranges,
                // and the registers differ: 12800 for the 0 to 5 range, 6400 for the 0 to 10
                // range.
                Assert.Equal(new[] { 12800, 6400 }, new[] { a.ReadAddress(82), a.ReadAddress(83) });
                Assert.Equal(5.0, a.ReadAnalogInputVolts(0, 10), 3);
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void FlowProver_PollsItsFrames_MeasuresUntilComplete_Aborts_AndStopsAFailedMeasurement()
        {
            using (var sim = new Simulator("COM27", fp: true))
            {
                var factory = NewFactory();
                var f = (DeviceExtended)factory.GetDevice("F", 27, 19200);
                Assert.True(f.IsFP && f.Is6VOrHigher);
                // A flow prover's Poll returns null; its data comes through LastDataFrameFP
                // instead.
                Assert.Null(f.Poll());
                var frame = f.LastDataFrameFP;
                Assert.Equal(new object[] { "F", 14.9, 0.2, 14.7, 24.8, "Probe", 2.8, 2.7, 45.0 },
                    new object[] { frame.UnitID, frame.AbsolutePressure, frame.GaugePressure, frame.BaroPressure, frame.Temperature, frame.TempSource, frame.VolumetricFlow, frame.MassFlow, frame.RelativeHumidity });
                var polled = 0;
                f.FPPollCompleted += p => polled++;
                factory.StartPollingDevices();
                Until(() => polled > 1);

                // Every measurement update is kept, not only the last, so the one-second Measuring
                // update can be found afterwards.
                var updates = new System.Collections.Concurrent.ConcurrentQueue<FPDataFrame>();
                Tuple<FPDataFrame, int, int> completed = null;
                f.FPMeasurementUpdated += m => updates.Enqueue(m);
                f.FPMeasurementCompleted += (m, start, end) => completed = Tuple.Create(m, start, end);
                f.FPStartMeasurement(1);
                Until(() => completed != null);
                Assert.Equal(new object[] { FPDataFrame.MeasurementStatus.Completed, 1, "Probe" }, new object[] { completed.Item1.Status, completed.Item1.MeasurementID, completed.Item1.TempSource });
                // The gap between the two ints given with completion must lie between 500 and 4000
                // for a one-second measurement.
                Assert.InRange(completed.Item3 - completed.Item2, 500, 4000);
                // An update with the status Measuring and one second remaining must have arrived
                // before completion.
                Assert.Contains(updates, m => m.Status == FPDataFrame.MeasurementStatus.Measuring && m.TimeRemaining == TimeSpan.FromSeconds(1));

                // Cleared here, so a completion from either later measurement would show up at the
                // final check.
                completed = null;
                f.FPStartMeasurement(30);
                Until(() => f.IsFPMeasurementRunning);
                f.FPAbortMeasurement();
                Until(() => f.LastMeasurementDataFrameFP.Status == FPDataFrame.MeasurementStatus.Aborted);

                // A measurement poll that fails is reported, and the measurement is aborted: the
                // device answers again by then. (Under load a late reply can fail a poll before the
                // silence; then the device hears the abort anyway.)
                string failed = null;
                var silent = false;
                // ToggleSilence flips the state, so the silent flag records it and a toggle
                // happens only on a real change. The lock keeps the failure handler and the test
                // thread from both toggling.
                void Silence(bool on) { lock (sim) if (silent != on) { silent = on; sim.ToggleSilence(); } }
                // The handler ends the silence at once, so the device can answer the abort that
                // follows the failure.
                f.FPMeasurementFailed += m => { failed = m; Silence(false); };
                f.FPStartMeasurement(30);
                Until(() => f.IsFPMeasurementRunning);
                Silence(true);
                Until(() => failed != null, 15000);
                Silence(false);
                Assert.Equal("Failed to get measurement data. Aborting measurement.", failed);
                Until(() => f.PollFPMeasurementFrame().Status == FPDataFrame.MeasurementStatus.Aborted);
                // Neither the aborted nor the failed measurement may raise a completion.
                Assert.Null(completed);
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void FlowProver_TaresFlowOrPressure_AndReadsItsScalesFromThe6VUnits()
        {
            using (new Simulator("COM28", fp: true))
            {
                var factory = NewFactory();
                var f = (DeviceExtended)factory.GetDevice("F", 28, 19200);
                // Units are filled after loading, so the test waits for them.
                Until(() => f.Units != null);
                Assert.Equal(new[] { 2, 3, 4, 5, 6, 15 }, f.Units.Keys.OrderBy(k => k));
                Assert.Equal(new object[] { 10m, "SLPM", 10m, "LPM", 15m, "PSI", 30m, "PSI", "°C" },
                    new object[] { f.MassScale.Range, f.MassScale.Units, f.VolumetricScale.Range, f.VolumetricScale.Units, f.PressureScale.Range, f.PressureScale.Units, f.BaroPressureScale.Range, f.BaroPressureScale.Units, f.TemperatureUnits });

                f.FPTare();
                f.Poll();
                // With flows shown, a tare leaves gauge pressure at 0.2. Once both flows are
                // hidden, a second tare takes gauge pressure to 0.0.
                Assert.Equal(new[] { 2.5, 2.4, 0.2 }, new[] { f.LastDataFrameFP.VolumetricFlow, f.LastDataFrameFP.MassFlow, f.LastDataFrameFP.GaugePressure });
                f.HideVolumetric = f.HideMass = true;
                f.FPTare();
                f.Poll();
                Assert.Equal(0.0, f.LastDataFrameFP.GaugePressure);
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void Polling_Resumes_WhenStartedAgainAtOnceOrAfterTheThreadsEnded()
        {
            using (new Simulator("COM91"))
            {
                var factory = NewFactory();
                var a = factory.GetDevice("A", 91, 19200);
                DataFrame last = null;
                var polls = 0;
                // A poll is counted only when e.Data differs from the last frame seen, so a
                // repeated event with the same frame counts once.
                a.OnPollCompleted += (s, e) => { if (e.Data != last) { last = e.Data; polls++; } };
                factory.StartPollingDevices();
                Until(() => polls > 1);

                // Started again at once, while the threads still sleep, and after they have ended;
                // frames are counted once a thread that was stopping anyway would have ended.
                foreach (var pause in new[] { 0, 1000 })
                {
                    factory.StopPollingDevices();
                    Thread.Sleep(pause);
                    factory.StartPollingDevices();
                    Thread.Sleep(1000);
                    // The count is reset only after the one-second wait, so frames before the
                    // restart settles are not counted.
                    polls = 0;
                    Until(() => polls > 1);
                }
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void SavedDevices_LoadBack_AndAreFoundByRepositoryKey()
        {
            // A new folder for each run; it is deleted with its contents at the end.
            var dir = Path.Combine(Path.GetTempPath(), "fv-devices-" + Guid.NewGuid().ToString("N"));
            using (new Simulator("COM23"))
            {
                var factory = NewFactory();
                factory.GetDevice("A", 23, 19200);
                factory.GetDevice("B", 23, 19200);
                factory.SaveDevices(new StandardFileStore(dir), "devices.xml");

                var loaded = NewFactory();
                loaded.LoadDevices(new StandardFileStore(dir), "devices.xml");
                // UniqueIdentifier has the form id|port|baud; the identifiers are sorted before
                // comparing.
                Assert.Equal(new[] { "A|23|19200", "B|23|19200" }, loaded.Devices.Select(d => d.UniqueIdentifier).OrderBy(k => k));
                Assert.All(loaded.Devices, d => Assert.True(d.IsOnline));
                var a = loaded.Devices.First(d => d.DeviceIdentifier == "A");
                Assert.Equal("Air", a.Poll().Gas);
                // The key joins the id, the serial number 12345, the port name and the baud rate.
                Assert.Equal("A-12345-COM23-19200", a.RepositoryKey);
                loaded.StopPollingDevices();

                // A saved log names its device by this key; a factory not yet polling it loads it.
                var other = NewFactory();
                // A new factory that polls nothing still resolves the key, and its lookup gives
                // the device's unique identifier.
                Assert.Equal("A|23|19200", other.GetDeviceByRepositoryKey(a.RepositoryKey).UniqueIdentifier);
                other.StopPollingDevices();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DeviceOnPort_IsFoundByCheckerFactoryAndMonitor_AndLostWhenSilent()
        {
            using (var sim = new Simulator("COM24"))
            {
                var providers = new LowLevelDeviceCommunicationProviderFactory(false);
                var port = providers.GetProvider(24, 19200);
                var checker = new StandardDeviceCOMChecker();
                Assert.True(checker.CheckForDeviceOnCOMPort(port, "A"));
                // The checker answers only for an id that replies on the port: A is found, Z is
                // not.
                Assert.False(checker.CheckForDeviceOnCOMPort(port, "Z"));

                var factory = NewFactory();
                // IsDeviceOnline asks the port directly, while IsExistingDevice asks what the
                // factory holds. Baud is part of that key, so A at 9600 is not an existing device.
                Assert.True(factory.IsDeviceOnline(24, "A", 19200));
                Assert.False(factory.IsExistingDevice(24, "A", 19200));
                factory.GetDevice("A", 24, 19200);
                Assert.True(factory.IsExistingDevice(24, "A", 19200));
                Assert.False(factory.IsExistingDevice(24, "A", 9600));
                factory.StopPollingDevices();

                using (var monitor = new DeviceMonitor { LowLevelDeviceCommunicationProvider = port })
                {
                    bool connected = false, disconnected = false;
                    monitor.OnDeviceConnected += (s, e) => connected = true;
                    monitor.OnDeviceDisconnected += (s, e) => disconnected = true;
                    monitor.DeviceIdentifiers.Add("A");
                    monitor.StartMonitoring();
                    // After finding A the monitor reports it connected and stops monitoring by
                    // itself. It is then started again so that silence can be detected.
                    Until(() => connected && !monitor.IsMoitoring);
                    monitor.StartMonitoring();
                    sim.ToggleSilence();
                    // The simulator stays silent from here on, and disconnection must be reported
                    // within 10 seconds.
                    Until(() => disconnected, 10000);
                }
            }
        }

        [Fact]
        public void PortLists_AreEmpty_WhenNoPortIsNamedCom()
        {
            Assert.Empty(new COMPortFactory().GetPorts());
            // Both lists are checked to be empty.
            Assert.Empty(new LowLevelDeviceCommunicationProviderFactory(false).GetPorts());
        }

        [Fact]
        public void Modbus_WritesAndReadsHoldingRegisters()
        {
            using (new Simulator("COM25", modbus: true))
            {
                var modbus = new ModbusSerialCommunicationProvider("COM25");
                // WriteRegister returns the written value. Reading two registers from 5 gives 1234
                // and the still-zero next register.
                Assert.Equal(new ushort[] { 1234 }, modbus.WriteRegister(1, 5, 1234));
                Assert.Equal(new ushort[] { 1234, 0 }, modbus.ReadRegisters(1, 5, 2));
            }
        }
    }
}
