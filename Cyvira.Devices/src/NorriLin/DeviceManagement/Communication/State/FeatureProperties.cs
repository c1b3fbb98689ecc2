/*
 * Holds static lookup tables that map numeric statistic IDs to names and unit IDs to unit labels,
 * plus UnitsByStatID, which picks the unit table that fits a statistic ID. Commands6V calls
 * UnitsByStatID and then Find on Item1 to turn a device's unit ID into a label. Every table is an
 * ImmutableList of (ID, text) tuples built once when the type is first used, so callers share the
 * same instances and cannot change them. A unit ID has meaning only together with the statistic ID
 * that picks its table, and a statistic with no table yields an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace NorriLin.DeviceManagement.Communication.State
{
    public static class FeatureProperties
    {
        /// <summary>
        /// Pairs each statistic ID with its display name. The IDs are not contiguous and not fully
        /// sorted (79 is listed before 67), so look entries up by Item1 rather than by position.
        /// Within this table, an average ID is its base ID plus 64 and a peak ID is its base ID
        /// plus 96; e.g. Absolute Pressure 2 gives 66 and 98, and External Temperature 16 gives 80
        /// and 112. Most setpoint IDs are the base ID plus 32; e.g. Mass Flow 5 gives 37, and
        /// External Volumetric Flow 17 gives 49.
        /// </summary>
        public static readonly ImmutableList<Tuple<int, string>> Statistics = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                    Tuple.Create(1,"None"),
                                                                                    Tuple.Create(2,"Absolute Pressure"),
                                                                                    Tuple.Create(3,"Flow Temperature"),
                                                                                    Tuple.Create(4,"Volumetric Flow"),
                                                                                    Tuple.Create(5,"Mass Flow"),
                                                                                    Tuple.Create(6,"Gauge Pressure"),
                                                                                    Tuple.Create(7,"Differential Pressure"),
                                                                                    Tuple.Create(8,"Total Volume"),
                                                                                    Tuple.Create(9,"Total Mass"),
                                                                                    Tuple.Create(10,"Totalizing Time"),
                                                                                    Tuple.Create(11,"Remaining Batch Volume"),
                                                                                    Tuple.Create(12,"Remaining Batch Mass"),
                                                                                    Tuple.Create(13,"Valve Drive"),
                                                                                    Tuple.Create(14,"Remaining Measurement Time"),
                                                                                    Tuple.Create(15,"External Absolute Pressure"),
                                                                                    Tuple.Create(16,"External Temperature"),
                                                                                    Tuple.Create(17,"External Volumetric Flow"),
                                                                                    Tuple.Create(18,"Total External Volume"),
                                                                                    Tuple.Create(19,"Remaining External Batch Volume"),
                                                                                    Tuple.Create(20,"External Volumetric Flow Reference Temperature"),
                                                                                    Tuple.Create(21,"External Volumetric Flow Temperature Source"),
                                                                                    Tuple.Create(22,"Flow Fraction"),
                                                                                    Tuple.Create(23,"Total Fraction"),
                                                                                    Tuple.Create(24,"Sensor Fraction"),
                                                                                    Tuple.Create(25,"Vapor Saturation (Relative Humidity)"),
                                                                                    Tuple.Create(26,"Device Status"),
                                                                                    Tuple.Create(32,"Setpoint"),
                                                                                    Tuple.Create(34,"Absolute Pressure Setpoint"),
                                                                                    Tuple.Create(36,"Volumetric Flow Setpoint"),
                                                                                    Tuple.Create(37,"Mass Flow Setpoint"),
                                                                                    Tuple.Create(38,"Gauge Pressure Setpoint"),
                                                                                    Tuple.Create(39,"Differential Pressure Setpoint"),
                                                                                    Tuple.Create(49,"External Volumetric Flow Setpoint"),
                                                                                    Tuple.Create(66,"Average Absolute Pressure"),
                                                                                    Tuple.Create(79,"Average External Absolute Pressure"),
                                                                                    Tuple.Create(67,"Average Flow Temperature"),
                                                                                    Tuple.Create(68,"Average Volumetric Flow"),
                                                                                    Tuple.Create(69,"Average Mass Flow"),
                                                                                    Tuple.Create(70,"Average Gauge Pressure"),
                                                                                    Tuple.Create(71,"Average Differential Pressure"),
                                                                                    Tuple.Create(80,"Average External Temperature"),
                                                                                    Tuple.Create(81,"Average External Volumetric Flow"),
                                                                                    Tuple.Create(84,"Average External Volumetric Flow Reference Temperature"),
                                                                                    Tuple.Create(89,"Average Vapor Saturation"),
                                                                                    Tuple.Create(98,"Peak Absolute Pressure"),
                                                                                    Tuple.Create(99,"Peak Flow Temperature"),
                                                                                    Tuple.Create(100,"Peak Volumetric Flow"),
                                                                                    Tuple.Create(101,"Peak Mass Flow"),
                                                                                    Tuple.Create(102,"Peak Gauge Pressure"),
                                                                                    Tuple.Create(103,"Peak Differential Pressure"),
                                                                                    Tuple.Create(111,"Peak External Absolute Pressure"),
                                                                                    Tuple.Create(112,"Peak External Temperature"),
                                                                                    Tuple.Create(113,"Peak External Volumetric Flow"),
                                                                                    Tuple.Create(116,"Peak External Volumetric Flow Reference Temperature"),
                                                                                    Tuple.Create(121,"Peak Vapor Saturation"),
                                                                                    Tuple.Create(344,"Second Absolute Pressure"),
                                                                                    Tuple.Create(345,"Second Absolute Pressure Setpoint"),
                                                                                    Tuple.Create(352,"Second Gauge Pressure"),
                                                                                    Tuple.Create(353,"Second Gauge Pressure Setpoint"),
                                                                                    Tuple.Create(360,"Second Differential Pressure"),
                                                                                    Tuple.Create(361,"Second Differential Pressure Setpoint")});

        /// <summary>
        /// Each list maps unit IDs to labels for one kind of quantity, and every list starts with
        /// ID 1 as "---". The same ID means different units in different lists; e.g. 7 is "bar" for
        /// pressure, "LPM" for volumetric flow, "SLPM" for mass flow, "m3" for volume, "Sm3" for
        /// mass and "day" for time. IDs 62 "count" and 63 "%" appear in the pressure, volumetric
        /// flow, mass flow and valve drive lists.
        /// </summary>
        public static class Units
        {
            /// <summary>
            /// Builds a placeholder pair whose label repeats the ID; e.g. Unknown(9) gives (9,
            /// "unit(9)"). The pair is built on each call and is not part of any list.
            /// </summary>
            public static Tuple<int, string> Unknown(int id) => Tuple.Create(id, $"unit({id})");

            /// <summary>
            /// Pressure units use IDs 1 through 24 and then jump to 61–63, so a lookup for an ID
            /// between 25 and 60 finds nothing.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> Pressure { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                 Tuple.Create(1,"---"),
                 Tuple.Create(2,"Pa"),
                 Tuple.Create(3, "hPa"),
                 Tuple.Create(4, "kPa"),
                 Tuple.Create(5, "MPa"),
                 Tuple.Create(6, "mbar"),
                 Tuple.Create(7, "bar"),
                 Tuple.Create(8, "g/cm2"),
                 Tuple.Create(9, "kg/cm"),
                 Tuple.Create(10, "PSI"),
                 Tuple.Create(11, "PSF"),
                 Tuple.Create(12, "mTorr"),
                 Tuple.Create(13, "torr"),
                 Tuple.Create(14, "mmHg @ 0°C"),
                 Tuple.Create(15, "inHg @ 0°C"),
                 Tuple.Create(16, "mmH2O @ 4°C"),
                 Tuple.Create(17, "mmH2O @ 60°C"),
                 Tuple.Create(18, "cmH2O @ 4°C"),
                 Tuple.Create(19, "cmH2O @ 60°C"),
                 Tuple.Create(20, "inH2O @ 4°C"),
                 Tuple.Create(21, "inH2O @ 60°C"),
                 Tuple.Create(22, "atm"),
                 Tuple.Create(23, "m asl"),
                 Tuple.Create(24, "ft asl"),
                 Tuple.Create(61, "V"),
                 Tuple.Create(62, "count"),
                 Tuple.Create(63, "%")});

            /// <summary>
            /// Temperature units use IDs 1 through 5.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> Temperature { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                 Tuple.Create(1,"---"),
                                                                                 Tuple.Create(2, "°C"),
                                                                                 Tuple.Create(3, "°F"),
                                                                                 Tuple.Create(4, "K"),
                                                                                 Tuple.Create(5, "°Ra") });

            /// <summary>
            /// Volumetric flow units skip ID 20, going from 19 "CFH" to 21 "CFD", so a lookup for
            /// 20 returns null and the caller falls back to its own text.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> VolumetricFlow { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                         Tuple.Create(1,"---"),
                                                                                         Tuple.Create(2, "uL/m"),
                                                                                         Tuple.Create(3, "mL/s"),
                                                                                         Tuple.Create(4, "mL/m"),
                                                                                         Tuple.Create(5, "mL/h"),
                                                                                         Tuple.Create(6, "L/s"),
                                                                                         Tuple.Create(7, "LPM"),
                                                                                         Tuple.Create(8, "L/h"),
                                                                                         Tuple.Create(9, "US GPM"),
                                                                                         Tuple.Create(10, "US GPH"),
                                                                                         Tuple.Create(11, "CCS"),
                                                                                         Tuple.Create(12, "CCM"),
                                                                                         Tuple.Create(13, "cm3/h"),
                                                                                         Tuple.Create(14, "m3/m"),
                                                                                         Tuple.Create(15, "m3/h"),
                                                                                         Tuple.Create(16, "m3/d"),
                                                                                         Tuple.Create(17, "in3/m"),
                                                                                         Tuple.Create(18, "CFM"),
                                                                                         Tuple.Create(19, "CFH"),
                                                                                         Tuple.Create(21, "CFD"),
                                                                                         Tuple.Create(62, "count"),
                                                                                         Tuple.Create(63, "%") });

            /// <summary>
            /// Mass flow units come in three groups. The S-prefixed units run from 2 to 21 without
            /// 9 and 10. The N-prefixed units sit 30 higher for the same base unit; e.g. 7 "SLPM"
            /// pairs with 37 "NLPM", and 12 "SCCM" with 42 "NCCM". IDs 17 to 21 have no N
            /// counterpart, and the mass-based units take 64 to 74.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> MassFlow { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                         Tuple.Create(1 ,"---"),
                                                                                         Tuple.Create(2, "SuL/m"),
                                                                                         Tuple.Create(3, "SmL/s"),
                                                                                         Tuple.Create(4, "SmL/m"),
                                                                                         Tuple.Create(5, "SmL/h"),
                                                                                         Tuple.Create(6, "SL/s"),
                                                                                         Tuple.Create(7, "SLPM"),
                                                                                         Tuple.Create(8, "SL/h"),
                                                                                         Tuple.Create(11, "SCCS"),
                                                                                         Tuple.Create(12, "SCCM"),
                                                                                         Tuple.Create(13, "Scm3/h"),
                                                                                         Tuple.Create(14, "Sm3/m"),
                                                                                         Tuple.Create(15, "Sm3/h"),
                                                                                         Tuple.Create(16, "Sm3/d"),
                                                                                         Tuple.Create(17, "Sin3/m"),
                                                                                         Tuple.Create(18, "SCFM"),
                                                                                         Tuple.Create(19, "SCFH"),
                                                                                         Tuple.Create(20, "kSCFM"),
                                                                                         Tuple.Create(21, "SCFD"),
                                                                                         Tuple.Create(32, "NuL/m"),
                                                                                         Tuple.Create(33, "NmL/s"),
                                                                                         Tuple.Create(34, "NmL/m"),
                                                                                         Tuple.Create(35, "NmL/h"),
                                                                                         Tuple.Create(36, "NL/s"),
                                                                                         Tuple.Create(37, "NLPM"),
                                                                                         Tuple.Create(38, "NL/h"),
                                                                                         Tuple.Create(41, "NCCS"),
                                                                                         Tuple.Create(42, "NCCM"),
                                                                                         Tuple.Create(43, "Ncm3/h"),
                                                                                         Tuple.Create(44, "Nm3/m"),
                                                                                         Tuple.Create(45, "Nm3/h"),
                                                                                         Tuple.Create(46, "Nm3/d"),
                                                                                         Tuple.Create(62, "count"),
                                                                                         Tuple.Create(63, "%"),
                                                                                         Tuple.Create(64 , "mg/s"),
                                                                                         Tuple.Create(65, "mg/m"),
                                                                                         Tuple.Create(66, "g/s"),
                                                                                         Tuple.Create(67, "g/m"),
                                                                                         Tuple.Create(68, "g/h"),
                                                                                         Tuple.Create(69, "kg/m"),
                                                                                         Tuple.Create(70, "kg/h"),
                                                                                         Tuple.Create(71, "oz/s"),
                                                                                         Tuple.Create(72, "oz/m"),
                                                                                         Tuple.Create(73, "lb/m"),
                                                                                         Tuple.Create(74, "lb/h") });

            /// <summary>
            /// Volume units use IDs 1 through 9 plus 61.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> Volume { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                         Tuple.Create(1,"---"),
                                                                                         Tuple.Create(2, "uL"),
                                                                                         Tuple.Create(3, "mL"),
                                                                                         Tuple.Create(4, "L"),
                                                                                         Tuple.Create(5, "US GAL"),
                                                                                         Tuple.Create(6, "cm3"),
                                                                                         Tuple.Create(7, "m3"),
                                                                                         Tuple.Create(8, "in3"),
                                                                                         Tuple.Create(9, "ft3"),
                                                                                         Tuple.Create(61, "uP") });

            /// <summary>
            /// Mass units follow the same scheme as mass flow. The S-prefixed units run from 2 to
            /// 10 without 5, and the N-prefixed units are 30 higher (2 to 32, 7 to 37). The
            /// mass-based units take 64 to 68.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> Mass { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                        Tuple.Create(1,"---"),
                                                                        Tuple.Create(2, "SuL"),
                                                                        Tuple.Create(3, "SmL"),
                                                                        Tuple.Create(4, "SL"),
                                                                        Tuple.Create(6, "Scm3"),
                                                                        Tuple.Create(7, "Sm3"),
                                                                        Tuple.Create(8, "Sin3"),
                                                                        Tuple.Create(9, "Sft3"),
                                                                        Tuple.Create(10, "kSft3"),
                                                                        Tuple.Create(32, "NuL"),
                                                                        Tuple.Create(33, "NmL"),
                                                                        Tuple.Create(34, "NL"),
                                                                        Tuple.Create(36, "Ncm3"),
                                                                        Tuple.Create(37, "Nm3"),
                                                                        Tuple.Create(64, "mg"),
                                                                        Tuple.Create(65, "g"),
                                                                        Tuple.Create(66, "kg"),
                                                                        Tuple.Create(67, "oz"),
                                                                        Tuple.Create(68, "lb")});

            /// <summary>
            /// Time units use IDs 1 through 7, where 2 is a combined hours:minutes:seconds form.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> Time { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                     Tuple.Create(1,"---"),
                                                                                     Tuple.Create(2, "h:m:s"),
                                                                                     Tuple.Create(3, "ms"),
                                                                                     Tuple.Create(4, "s"),
                                                                                     Tuple.Create(5, "m"),
                                                                                     Tuple.Create(6, "hour"),
                                                                                     Tuple.Create(7, "day")});

            /// <summary>
            /// Valve drive has only the placeholder, a raw count and a percentage.
            /// </summary>
            public static ImmutableList<Tuple<int, string>> ValveDrive { get; } = ImmutableList.ToImmutableList(new List<Tuple<int, string>>() {
                                                                                      Tuple.Create(1,"---"),
                                                                                      Tuple.Create(62, "count"),
                                                                                      Tuple.Create(63, "%")});
        }

        /// <summary>
        /// Returns the unit list that fits a statistic ID, or an empty list for IDs with no table,
        /// so callers can run Find without a null check. Find on the empty list returns null. For
        /// example, UnitsByStatID(5) returns MassFlow, and finding unit 12 there gives "SCCM".
        /// UnitsByStatID(26) returns Empty, so the same Find gives null.
        /// </summary>
        public static ImmutableList<Tuple<int, string>> UnitsByStatID(int id)
        {
            // Statistics IDs with no case here are 1, 22–26, 32, 89 and 121; they all fall to the
            // default branch.
            switch (id)
            {
                // Pressure group: base pressures 2, 6, 7 and 15, followed by their setpoint,
                // average and peak IDs.
                case 2:
                case 6:
                case 7:
                case 15:
                // Setpoints for absolute, gauge and differential pressure; External Absolute
                // Pressure 15 has no setpoint ID in the statistics table.
                case 34:
                case 38:
                case 39:
                // Averages: base pressure ID plus 64.
                case 66:
                case 70:
                case 71:
                case 79:
                // Peaks: base pressure ID plus 96.
                case 98:
                case 102:
                case 103:
                case 111:
                // Second absolute, gauge and differential pressure, each followed by its setpoint
                // at ID plus 1.
                case 344:
                case 345:
                case 352:
                case 353:
                case 360:
                case 361:
                    return Units.Pressure;
                // Temperature group. ID 21, the external flow temperature source, also gets the
                // temperature units.
                case 3:
                case 16:
                case 20:
                case 21:
                // Averages and peaks of temperatures 3, 16 and 20, at offsets 64 and 96.
                case 67:
                case 80:
                case 84:
                case 99:
                case 112:
                case 116:
                    return Units.Temperature;
                // Volumetric flow 4 and external 17, their setpoints 36 and 49 (plus 32), averages
                // 68 and 81 (plus 64) and peaks 100 and 113 (plus 96).
                case 4:
                case 17:
                case 36:
                case 49:
                case 68:
                case 81:
                case 100:
                case 113:
                    return Units.VolumetricFlow;
                // Mass flow 5 and its setpoint, average and peak, at offsets 32, 64 and 96.
                case 5:
                case 37:
                case 69:
                case 101:
                    return Units.MassFlow;
                // Total and remaining batch volume, for both the device and the external source.
                case 8:
                case 11:
                case 18:
                case 19:
                    return Units.Volume;
                // Total mass and remaining batch mass.
                case 9:
                case 12:
                    return Units.Mass;
                // Totalizing time and remaining measurement time.
                case 10:
                case 14:
                    return Units.Time;
                // Valve drive, reported as a count or a percentage.
                case 13:
                    return Units.ValveDrive;
                // Any other ID, including negative or unlisted values, gets the shared empty list.
                default:
                    return ImmutableList<Tuple<int, string>>.Empty;
            }
        }
    }
}
