/*
 * Supplies fixed tables of measurement units and gas densities, written as literals in code.
 * GetUnits fills a new UnitList category by category. Pressure, temperature, volumetric and mass
 * units each get an integer code, a label and a decimal factor. The two totalizer categories get
 * only a code and a label. GetGasDesities returns a new DensityUnitList of gas labels with float
 * densities. Each call builds fresh collections, so calls share no state and their order does not
 * matter.
 */
namespace Cyvira.Devices
{
    public class StaticUnitProvider : IUnitProvider
    {
        /// <summary>
        /// Codes are unique only within a category: 0 appears in all six categories. Labels such as
        /// Grams/S, Kg/H and Lbs/H recur between the volumetric and mass blocks, so a lookup needs
        /// the category as well as the code or label.
        /// </summary>
        public UnitList GetUnits()
        {
            var list = new UnitList();
            // PSIA, PSIG and PSID share the factor 1.000, and Torr and mmHg share 0.019337, so a
            // factor alone cannot tell these units apart.
            list.AddPressureUnit(0, "PSIA", 1.000m);
            list.AddPressureUnit(1, "PSIG", 1.000m);
            list.AddPressureUnit(2, "Torr", 0.019337m);
            list.AddPressureUnit(3, "Bar", 14.50377m);
            list.AddPressureUnit(4, "mBar", 0.014504m);
            list.AddPressureUnit(5, "Pascal", 0.000145m);
            list.AddPressureUnit(6, "KPa", 0.145038m);
            list.AddPressureUnit(7, "MPa", 145.0377m);
            list.AddPressureUnit(8, "inHg", 0.491154m);
            list.AddPressureUnit(9, "mmHg", 0.019337m);
            list.AddPressureUnit(10, "inH2O", 0.036063m);
            list.AddPressureUnit(11, "PSID", 1.000m);
            list.AddPressureUnit(12, "mTorr", 0.000019m);
            list.AddPressureUnit(13, "cmH2O", 0.014198m);
            list.AddPressureUnit(14, "Kg/CM2", 14.2234m);
            list.AddPressureUnit(15, "mmH2O", 0.0014198m);
            // atm and mA both take code -1, as °F does below, so -1 cannot identify a single unit,
            // even within pressure.
            list.AddPressureUnit(-1, "atm", 14.6959488m);
            list.AddPressureUnit(-1, "mA", 1.000m);

            // Both temperature units carry factor 1.000.
            list.AddTemperatureUnit(0, "°C", 1.000m);
            list.AddTemperatureUnit(-1, "°F", 1.000m);

            // Volumetric codes are multiples of 256, some plus 64: 576 is 2×256+64 for CM/D and
            // 3840 is 15×256 for mLPM. Every code in this block fits that pattern, and none
            // repeats.
            list.AddVolumetricUnit(0, "CCM", 0.001m);
            list.AddVolumetricUnit(64, "CCH", 0.000016667m);
            list.AddVolumetricUnit(256, "uLPM", 0.000001m);
            list.AddVolumetricUnit(320, "LPS", 60.0m);
            list.AddVolumetricUnit(512, "LPM", 1.000m);
            list.AddVolumetricUnit(576, "CM/D", 0.694444444m);
            list.AddVolumetricUnit(768, "CIM", 0.016387m);
            list.AddVolumetricUnit(832, "Percent", 1.000m);
            list.AddVolumetricUnit(1024, "CFH", 0.471947m);
            list.AddVolumetricUnit(1088, "Kg/M", 1.000m);
            list.AddVolumetricUnit(1280, "CM/H", 16.66667m);
            list.AddVolumetricUnit(1344, "Kg/H", 1.000m);
            list.AddVolumetricUnit(1536, "CFM", 28.31682m);
            list.AddVolumetricUnit(1600, "mLPS", 0.06m);
            list.AddVolumetricUnit(1792, "GPM", 3.785411784m);
            list.AddVolumetricUnit(1856, "CCS", 0.06m);
            list.AddVolumetricUnit(2048, "GPH", 0.063090196m);
            list.AddVolumetricUnit(2112, "mLPH", 0.000016667m);
            list.AddVolumetricUnit(2304, "Grams/S", 1.000m);
            list.AddVolumetricUnit(2368, "Lbs/H", 1.000m);
            list.AddVolumetricUnit(2560, "Grams/M", 1.000m);
            list.AddVolumetricUnit(2816, "Grams/H", 1.000m);
            list.AddVolumetricUnit(3072, "mg/M", 1.000m);
            list.AddVolumetricUnit(3328, "LPH", 0.016667m);
            list.AddVolumetricUnit(3584, "oz/S", 1.774411774m);
            list.AddVolumetricUnit(3840, "mLPM", 0.001m);

            // Mass codes follow the same scheme with larger steps, multiples of 4096, some plus
            // 128. For example, 12416 is 3×4096+128 for SCM/H and 61440 is 15×4096 for NCCM. Many
            // factors repeat volumetric ones; SCFM and CFM are both 28.31682.
            list.AddMassUnit(0, "SCCM", 0.001m);
            list.AddMassUnit(128, "SLPH", 0.016667m);
            list.AddMassUnit(4096, "SuLPM", 0.000001m);
            list.AddMassUnit(4224, "SmLPM", 0.001m);
            list.AddMassUnit(8192, "SLPM", 1.000m);
            list.AddMassUnit(8320, "Grams/S", 1.000m);
            list.AddMassUnit(12288, "SCIM", 0.016387m);
            list.AddMassUnit(12416, "SCM/H", 16.66667m);
            list.AddMassUnit(16384, "SCFH", 0.471947m);
            list.AddMassUnit(16512, "SCCH", 0.000016667m);
            list.AddMassUnit(20480, "NCM/H", 16.66667m);
            list.AddMassUnit(20608, "NLPH", 0.016667m);
            list.AddMassUnit(24576, "SCFM", 28.31682m);
            list.AddMassUnit(24704, "NLPS", 60.0m);
            list.AddMassUnit(28672, "Grams/M", 1.000m);
            list.AddMassUnit(28800, "SCM/D", 0.694444444m);
            list.AddMassUnit(32768, "Grams/H", 1.000m);
            list.AddMassUnit(32896, "NmLPM", 0.001m);
            list.AddMassUnit(36864, "Kg/M", 1.000m);
            list.AddMassUnit(36992, "SCCS", 0.06m);
            list.AddMassUnit(40960, "Kg/H", 1.000m);
            list.AddMassUnit(41088, "NmLPH", 0.000016667m);
            list.AddMassUnit(45056, "Lbs/M", 1.000m);
            list.AddMassUnit(45184, "SLPS", 60.0m);
            list.AddMassUnit(49152, "Lbs/H", 1.000m);
            list.AddMassUnit(53248, "mg/M", 1.000m);
            list.AddMassUnit(57344, "NLPM", 1.000m );
            list.AddMassUnit(61440, "NCCM", 0.001m);

            // Totalizer units take no factor; these ten codes run from 0 to 144 in steps of 16.
            list.AddTotalizerVolumetricUnit(0, "CC");
            list.AddTotalizerVolumetricUnit(16, "uLtr");
            list.AddTotalizerVolumetricUnit(32, "Ltr");
            list.AddTotalizerVolumetricUnit(48, "CI");
            list.AddTotalizerVolumetricUnit(64, "CF");
            list.AddTotalizerVolumetricUnit(80, "CM");
            list.AddTotalizerVolumetricUnit(96, "GAL");
            list.AddTotalizerVolumetricUnit(112, "mLtr");
            list.AddTotalizerVolumetricUnit(128, "uP");
            list.AddTotalizerVolumetricUnit(144, "Lbs");

            // The same step of 16 runs one entry further, to 160, giving eleven codes. Lbs is 144
            // in the volumetric totalizer block but 128 here, so one label maps to different codes
            // by category.
            list.AddTotalizerMassUnit(0, "SCC");
            list.AddTotalizerMassUnit(16, "SuLtr");
            list.AddTotalizerMassUnit(32, "Sltr");
            list.AddTotalizerMassUnit(48, "SCI");
            list.AddTotalizerMassUnit(64, "SCF");
            list.AddTotalizerMassUnit(80, "NCM");
            list.AddTotalizerMassUnit(96, "Grams");
            list.AddTotalizerMassUnit(112, "Kg");
            list.AddTotalizerMassUnit(128, "Lbs");
            list.AddTotalizerMassUnit(144, "mg");
            list.AddTotalizerMassUnit(160, "SCM");



            return list;
        }

        /// <summary>
        /// Densities are float literals, unlike the decimal factors in GetUnits. Two butanes appear
        /// under two spellings with equal values, n-C4H10/nC4H10 and i-C4H10/iC4H10, so either
        /// spelling gives the same density. CO and N2 both have 1.1453, so a density does not
        /// identify a gas.
        /// </summary>
        public DensityUnitList GetGasDesities()
        {
            // The collection initializer calls DensityUnitList's Add once per entry, in the listed
            // order, before the list is returned.
            return new DensityUnitList() {
                new DensityUnit() {Gas = "Air", Density=1.184f },
                new DensityUnit() {Gas = "Ar", Density=1.6339f },
                new DensityUnit() {Gas = "CH4", Density=0.6569f },
                new DensityUnit() {Gas = "CO", Density=1.1453f },
                new DensityUnit() {Gas = "CO2", Density=1.808f },
                new DensityUnit() {Gas = "C2H6", Density=1.2385f },
                new DensityUnit() {Gas = "H2", Density=0.08235f },
                new DensityUnit() {Gas = "He", Density=0.16353f },
                new DensityUnit() {Gas = "N2", Density=1.1453f },
                new DensityUnit() {Gas = "N2O", Density=1.8088f },
                new DensityUnit() {Gas = "Ne", Density=0.8246f },
                new DensityUnit() {Gas = "O2", Density=1.3088f },
                new DensityUnit() {Gas = "C3H8", Density=1.8316f },
                new DensityUnit() {Gas = "n-C4H10", Density=2.4494f },
                new DensityUnit() {Gas = "nC4H10", Density=2.4494f },
                new DensityUnit() {Gas = "C2H2", Density=1.072f },
                new DensityUnit() {Gas = "C2H4", Density=1.1533f },
                new DensityUnit() {Gas = "i-C4H10", Density=2.4403f },
                new DensityUnit() {Gas = "iC4H10", Density=2.4403f },
                new DensityUnit() {Gas = "Krypton", Density=3.4274f },
                new DensityUnit() {Gas = "Xe", Density=5.3954f },
                new DensityUnit() {Gas = "SF6", Density=6.038f },
                new DensityUnit() {Gas = "C-25", Density=1.6766f },
                new DensityUnit() {Gas = "C-10", Density=1.6509f },
                new DensityUnit() {Gas = "C-8", Density=1.6475f },
                new DensityUnit() {Gas = "C-2", Density=1.6373f },
                new DensityUnit() {Gas = "C-75", Density=1.7634f },
                new DensityUnit() {Gas = "A-75", Density=1.266f },
                new DensityUnit() {Gas = "A-25", Density=0.5306f },
                new DensityUnit() {Gas = "A1025", Density=0.3146f },
                new DensityUnit() {Gas = "Star29", Density=1.641f },
                new DensityUnit() {Gas = "P-5", Density=1.585f },
                new DensityUnit() {Gas = "", Density= 1.00f }
            };
        }
    }
}
