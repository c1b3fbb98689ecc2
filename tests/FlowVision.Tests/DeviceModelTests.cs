/*
 * Checks the device library without the program's UI. The tests cover unit conversion between
 * flow, pressure and temperature units, parsing readings under LoggingTests.InGermanCulture,
 * family and statistic lookups, and the gas list and gas mixtures. Several tests also work a
 * device through a simulator on its own COM port: set points, register writes and flow prover
 * frames. Those tests build a DeviceFactory from a provider factory and the static unit list, and
 * stop polling before the simulator is disposed.
 */
using System;
using System.IO;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using NorriLin.DeviceManagement.Communication.State;
using Xunit;

namespace FlowVision.Tests
{
    public class DeviceModelTests
    {
        /// <summary>
        /// One converter is shared by every test; it takes its units from StaticUnitProvider.
        /// </summary>
        private static readonly MeasurementConverter Converter = new MeasurementConverter(new StaticUnitProvider());

        /// <summary>
        /// The provider factory is passed in, so a test can also talk raw to the same port, as the
        /// register test does.
        /// </summary>
        private static DeviceFactory NewFactory(LowLevelDeviceCommunicationProviderFactory providers) =>
            new DeviceFactory(providers, new StaticUnitProvider().GetUnits());

        [Fact]
        public void MeasurementConverter_ConvertsFlowPressureAndTemperature()
        {
            // For example, 1 SLPM becomes 1000 SCCM, and 2000 CCM becomes 2 LPM.
            Assert.Equal(1000m, Converter.ConvertMassFlowTo(new Measurement(1m, "SLPM"), "SCCM", "Air").Reading);
            Assert.Equal(2m, Converter.ConvertVolumetricFlowTo(new Measurement(2000m, "CCM"), "LPM", "Air").Reading);
            // The precision argument rounds both sides to that many decimal places before
            // comparing. Here 29.00754 is compared as 29.0075.
            Assert.Equal(29.00754m, Converter.ConvertPressureTo(new Measurement(2m, "Bar"), "PSIA").Reading, 4);
            Assert.Equal(212m, Converter.ConvertTemperatureTo(new Measurement(100m, "°C"), "°F").Reading, 2);
            Assert.Equal(37m, Converter.ConvertTemperatureTo(new Measurement(98.6m, "°F"), "°C").Reading, 2);
            // A Scale converts like a Measurement; only its new units are checked.
            var scale = Converter.ConvertPressureTo(new Scale(100m, "PSIA", 2), "Bar");
            Assert.Equal("Bar", scale.Units);
            // An empty target unit name is refused with ArgumentNullException, not a plain
            // ArgumentException.
            Assert.Throws<ArgumentNullException>(() => Converter.ConvertPressureTo(new Measurement(1m, "PSIA"), ""));
        }

        [Fact]
        public void UnitFactors_TakePerHourFlowsToPerMinute()
        {
            // Per-hour units divide by 60: 60 SLPH gives 1 SLPM, and 60000 mLPH gives 1 LPM.
            Assert.Equal(1m, Converter.ConvertMassFlowTo(new Measurement(60m, "SLPH"), "SLPM", "Air").Reading, 4);
            Assert.Equal(1m, Converter.ConvertVolumetricFlowTo(new Measurement(60000m, "mLPH"), "LPM", "Air").Reading, 4);
            Assert.Equal(1m, Converter.ConvertMassFlowTo(new Measurement(60000m, "NmLPH"), "NLPM", "Air").Reading, 4);
        }

        [Fact]
        public void Measurement_ReadsDottedReadings_UnderACommaCulture()
        {
            LoggingTests.InGermanCulture(() =>
            {
                var parsed = Measurement.Parse("14.70 PSIA");
                // The dot is read as the decimal point whatever the culture, and the digits after
                // it set Decimals: "14.70" gives 2.
                Assert.Equal(new object[] { 14.70m, 2, "PSIA" }, new object[] { parsed.Reading, parsed.Decimals, parsed.Units });
                Assert.Equal(14.70m, Measurement.CreateAutoMeasurement(14.70m, "PSIA").Reading);
            });
        }

        [Fact]
        public void Lookups_GiveTheRepresentableParentFamily_AndTheStatisticNameAndUnits()
        {
            Assert.Equal(DeviceFamily.MC, DeviceFamily.MCE.ClosestRepresentableFamily());
            Assert.Equal(DeviceFamily.PC, DeviceFamily.EPCP.ClosestRepresentableFamily());
            // With ?. a missing statistic gives null, so the assertion fails on the value instead
            // of throwing NullReferenceException.
            Assert.Equal("Average External Absolute Pressure", FeatureProperties.Statistics.Find(s => s.Item1 == 79)?.Item2);
            Assert.Same(FeatureProperties.Units.Pressure, FeatureProperties.UnitsByStatID(79));
        }

        [Fact]
        public void Controller_PollsUnderACommaCulture_TakesATemperatureSetPoint_AndReportsAFailedOne()
        {
            using (var sim = new Simulator("COM81"))
            {
                var factory = NewFactory(new LowLevelDeviceCommunicationProviderFactory(false));
                // Port 81 is the simulator's COM81, at 19200 baud.
                var a = (DeviceExtended)factory.GetDevice("A", 81, 19200);
                LoggingTests.InGermanCulture(() =>
                {
                    // Poll runs inside the culture helper, so the reply is parsed under that
                    // culture; 14.70 must still come back exact.
                    Assert.Equal(14.70m, a.Poll().Pressure.Reading);
                });

                // With temperature as the control type, ChangeSetPointUnits(40) gives a set point
                // of 40 °C rather than a flow.
                a.ControlType = MeasurementType.Temperature;
                a.ChangeSetPointUnits(40m);
                var setPoint = a.Poll().SetPoint;
                Assert.Equal(new object[] { 40m, "°C" }, new object[] { setPoint.Reading, setPoint.Units });

                // While the simulator is silent, a set point change throws a plain Exception.
                // Silence is switched off again before polling stops.
                sim.ToggleSilence();
                Assert.Throws<Exception>(() => a.ChangeSetPointUnits(20m));
                sim.ToggleSilence();
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void FlowProver_ReadsItsFramesAndScalesUnderACommaCulture()
        {
            using (new Simulator("COM83", fp: true))
            {
                var providers = new LowLevelDeviceCommunicationProviderFactory(false);
                var factory = NewFactory(providers);
                var f = (DeviceExtended)factory.GetDevice("F", 83, 19200);
                LoggingTests.InGermanCulture(() =>
                {
                    f.Poll();
                    Assert.Equal(new[] { 14.9, 14.9 }, new[] { f.LastDataFrameFP.AbsolutePressure, f.PollFPMeasurementFrame().AbsolutePressure });
                    // The static command reads the units over the same provider object the factory
                    // uses; entry 2 has range 30. That matches the barometric scale that
                    // DeviceTests reads.
                    Assert.Equal(30m, Commands6V.GetDataFrameUnits(providers.GetProvider(83, 19200), "F")[2].Range);
                });
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void Registers_MarkAnalogIOSafe_RefuseAnUnknownTotalizerUnit_AndRead92()
        {
            using (new Simulator("COM82"))
            {
                var providers = new LowLevelDeviceCommunicationProviderFactory(false);
                // The register is written raw through the shared provider before the device is
                // created, so the device that is then loaded talks to a port where the register is
                // already set.
                providers.GetProvider(82, 19200).TransactData("A$$W20=1058\r");
                var factory = NewFactory(providers);
                var a = (DeviceExtended)factory.GetDevice("A", 82, 19200);
                Assert.True(a.AnalogIOSafe);

                // The totalizer refuses a pressure unit with ArgumentException. Register 48, which
                // TotalizerScale writes, still reads 514 afterwards.
                Assert.Throws<ArgumentException>(() => a.TotalizerScale = new Scale(0, "PSIA", 1));
                Assert.Equal(514, a.ReadAddress(48));
                a.WriteAddress(92, 7);
                Assert.Equal(7, a.ReadAddress(92));
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void UnitProviders_StaticLoads_FileBasedNamesTheMissingFile()
        {
            Assert.Contains(new StaticUnitProvider().GetUnits(), u => u.Label == "SCCM");
            var missing = Path.Combine(Path.GetTempPath(), "no-such-units.xml");
            // The missing file is passed for both arguments, so the error must name that path at
            // the start of its message.
            var error = Assert.Throws<InvalidOperationException>(() => new FileBasedUnitProvider(missing, missing));
            Assert.StartsWith("Unable to open/read " + missing, error.Message);
        }

        [Fact]
        public void GasList_LooksUpAndParsesByShortAndLongName()
        {
            Assert.Equal(6, GasList.Parse("h2").GasNumber);
            Assert.Equal(6, GasList.Parse("hydrogen").GasNumber);
            // An unknown name gives gas number -1 rather than throwing.
            Assert.Equal(-1, GasList.Parse("unobtainium").GasNumber);
            Assert.Equal("N2", GasList.GetAllGasses().FindByGasNumber(8).ShortGasName);

            var mix = new GasMixture("{M}", 12, null, new GasProperty(new Gas(3, "CO"), 50), new GasProperty(new Gas(7, "He"), 50));
            // A mixture prints as its name. The serial command adds its number 12, then a percent
            // and gas number pair for each part. A default mixture prints as an empty string.
            Assert.Equal(new[] { "{M}", "{M} 12 50 3 50 7", "" }, new[] { mix.ToString(), mix.GetFormattedSerialCommand(), new GasMixture().ToString() });
        }
    }
}
