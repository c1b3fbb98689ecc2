using System;
using System.Globalization;
using System.IO;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Xunit;

namespace FlowVision.Tests
{
    public class DeviceModelTests
    {
        private static readonly MeasurementConverter Converter = new MeasurementConverter(new StaticUnitProvider());

        private static DeviceFactory NewFactory(LowLevelDeviceCommunicationProviderFactory providers) =>
            new DeviceFactory(providers, new StaticUnitProvider().GetUnits());

        [Fact]
        public void MeasurementConverter_ConvertsFlowPressureAndTemperature()
        {
            Assert.Equal(1000m, Converter.ConvertMassFlowTo(new Measurement(1m, "SLPM"), "SCCM", "Air").Reading);
            Assert.Equal(2m, Converter.ConvertVolumetricFlowTo(new Measurement(2000m, "CCM"), "LPM", "Air").Reading);
            Assert.Equal(29.00754m, Converter.ConvertPressureTo(new Measurement(2m, "Bar"), "PSIA").Reading, 4);
            Assert.Equal(212m, Converter.ConvertTemperatureTo(new Measurement(100m, "°C"), "°F").Reading, 2);
            var scale = Converter.ConvertPressureTo(new Scale(100m, "PSIA", 2), "Bar");
            Assert.Equal("Bar", scale.Units);
            Assert.Throws<ArgumentNullException>(() => Converter.ConvertPressureTo(new Measurement(1m, "PSIA"), ""));
        }

        [Fact]
        public void Measurement_ReadsDottedReadings_UnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var parsed = Measurement.Parse("14.70 PSIA");
                Assert.Equal(new object[] { 14.70m, 2, "PSIA" }, new object[] { parsed.Reading, parsed.Decimals, parsed.Units });
                Assert.Equal(14.70m, Measurement.CreateAutoMeasurement(14.70m, "PSIA").Reading);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Controller_PollsUnderACommaCulture_TakesATemperatureSetPoint_AndReportsAFailedOne()
        {
            using (var sim = new Simulator("COM81"))
            {
                var factory = NewFactory(new LowLevelDeviceCommunicationProviderFactory(false));
                var a = (DeviceExtended)factory.GetDevice("A", 81, 19200);
                var culture = CultureInfo.CurrentCulture;
                try
                {
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    Assert.Equal(14.70m, a.Poll().Pressure.Reading);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                a.ControlType = MeasurementType.Temperature;
                a.ChangeSetPointUnits(40m);
                var setPoint = a.Poll().SetPoint;
                Assert.Equal(new object[] { 40m, "°C" }, new object[] { setPoint.Reading, setPoint.Units });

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
                var culture = CultureInfo.CurrentCulture;
                try
                {
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    f.Poll();
                    Assert.Equal(new[] { 14.9, 14.9 }, new[] { f.LastDataFrameFP.AbsolutePressure, f.PollFPMeasurementFrame().AbsolutePressure });
                    Assert.Equal(30m, Commands6V.GetDataFrameUnits(providers.GetProvider(83, 19200), "F")[2].Range);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                factory.StopPollingDevices();
            }
        }

        [Fact]
        public void Registers_MarkAnalogIOSafe_RefuseAnUnknownTotalizerUnit_AndRead92()
        {
            using (new Simulator("COM82"))
            {
                var providers = new LowLevelDeviceCommunicationProviderFactory(false);
                providers.GetProvider(82, 19200).TransactData("A$$W20=1058\r");
                var factory = NewFactory(providers);
                var a = (DeviceExtended)factory.GetDevice("A", 82, 19200);
                Assert.True(a.AnalogIOSafe);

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
            var error = Assert.Throws<InvalidOperationException>(() => new FileBasedUnitProvider(missing, missing));
            Assert.StartsWith("Unable to open/read " + missing, error.Message);
        }

        [Fact]
        public void GasList_LooksUpAndParsesByShortAndLongName()
        {
            Assert.Equal(6, GasList.Parse("h2").GasNumber);
            Assert.Equal(6, GasList.Parse("hydrogen").GasNumber);
            Assert.Equal(-1, GasList.Parse("unobtainium").GasNumber);
            Assert.Equal("N2", GasList.GetAllGasses().FindByGasNumber(8).ShortGasName);
        }
    }
}
