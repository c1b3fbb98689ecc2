using System;
using System.IO;
using Cyvira.Devices;
using Xunit;

namespace FlowVision.Tests
{
    public class DeviceModelTests
    {
        private static readonly MeasurementConverter Converter = new MeasurementConverter(new StaticUnitProvider());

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
