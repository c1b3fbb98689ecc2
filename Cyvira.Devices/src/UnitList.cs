/*
 * Keeps a list of units, each with an address value, a label and a measurement type, plus a
 * subtype for totalizer units, and looks them up by label or by address value. Instance lookups
 * search this list, while the static methods search a fresh copy of the built-in table from
 * GetStandardUnits. Labels and address values repeat in that table: address 0 appears six times
 * and "Grams/S" appears under two types. Every lookup that stops at the first match therefore
 * depends on list order, and label lookups ignore case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [CollectionDataContract]
    public class UnitList : List<Unit>
    {
        public Unit this[string unitName]
        {
            // Matching ignores case but does not trim, unlike FindByLabel. It returns the first
            // match or null, and a null name throws when ToLower is called on it.
            get { return this.FirstOrDefault(u => u.Label.ToLower() == unitName.ToLower()); }
        }

        public UnitList()
        {
        }

        public UnitList(IEnumerable<Unit> units)
        {
            AddRange(units);
        }

        /// <summary>
        /// The type filter is needed because address values repeat across types: in the standard
        /// table, 64 is both CCH volumetric flow and a totalizer unit. Within one type the first
        /// entry wins, so pressure 5 yields "Pascal" rather than "Pa".
        /// </summary>
        public Unit FindByAddressValue(int addressValue, MeasurementType type)
        {
            return Find(t => t.AddressValue == addressValue && t.ParameterType == type);
        }

        /// <summary>
        /// Totalizer units reuse address values across their two subtypes; for example, 0 is both
        /// CC and SCC under Total, so the subtype decides between them. A unit whose SubType is
        /// null never matches here, because a null nullable is unequal to any value.
        /// </summary>
        public Unit FindByAddressValue(
            int addressValue, 
            MeasurementType type,
            MeasurementType subType)
        {
            return Find(t => 
                t.AddressValue == addressValue && 
                t.ParameterType == type && 
                t.SubType == subType);
        }

        /// <summary>
        /// Both labels are trimmed and lower-cased, so " slpm " matches a unit labelled "SLPM".
        /// </summary>
        public Unit FindByLabel(string label, MeasurementType type)
        {
            return Find(t => t.Label.Trim().ToLower() == label.Trim().ToLower() && t.ParameterType == type);
        }

        public Unit FindByLabel(string label)
        {
            // Without a type the first label match wins: in the standard table, "Grams/S" returns
            // the volumetric-flow entry because it comes before the mass-flow one.
            return Find(t => t.Label.Trim().ToLower() == label.Trim().ToLower());
        }

        /// <summary>
        /// This helper and the three below tag the unit with its measurement type and pass the
        /// multiplier through. None of them checks for an existing label or address value.
        /// </summary>
        public void AddPressureUnit(int addressValue, string label, decimal toStandardMultiplier)
        {
            Add(new Unit(addressValue, label, MeasurementType.Pressure, toStandardMultiplier));
        }

        public void AddTemperatureUnit(int addressValue, string label, decimal toStandardMultiplier)
        {
            Add(new Unit(addressValue, label, MeasurementType.Temperature, toStandardMultiplier));
        }

        public void AddVolumetricUnit(int addressValue, string label, decimal toStandardMultiplier)
        {
            Add(new Unit(addressValue, label, MeasurementType.VolumetricFlow, toStandardMultiplier));
        }

        public void AddMassUnit(int addressValue, string label, decimal toStandardMultiplier)
        {
            Add(new Unit(addressValue, label, MeasurementType.MassFlow, toStandardMultiplier));
        }

        /// <summary>
        /// Totalizer units take no multiplier; the kind of flow they total is stored as the
        /// subtype.
        /// </summary>
        public void AddTotalizerMassUnit(int addressValue, string label)
        {
            Add(new Unit(addressValue, label, MeasurementType.Total, MeasurementType.MassFlow));
        }

        public void AddTotalizerVolumetricUnit(int addressValue, string label)
        {
            Add(new Unit(addressValue, label, MeasurementType.Total, MeasurementType.VolumetricFlow));
        }

        /// <summary>
        /// Searches the standard table, not this instance, and throws InvalidOperationException
        /// when no label matches. An ambiguous label resolves to the earlier entry, so "kg/h" gives
        /// VolumetricFlow.
        /// </summary>
        public static MeasurementType GetUnitType(string units)
        {
            return GetStandardUnits().First(u => u.Label.ToLower() == units.ToLower()).ParameterType;
        }

        /// <summary>
        /// A match of the requested type is preferred: ("Grams/S", MassFlow) gives MassFlow.
        /// ("PSIA", MassFlow) has no mass-flow match and falls back to the first match, Pressure.
        /// An unknown label throws from First.
        /// </summary>
        public static MeasurementType GetUnitType(string units, MeasurementType measurementType)
        {
            var matchingUnits = GetStandardUnits().Where(u => u.Label.ToLower() == units.ToLower());

            foreach (var unit in matchingUnits.Where(item => item.ParameterType == measurementType))
            {
                // A match found here always equals measurementType itself, because the filter
                // required it.
                return unit.ParameterType;
            }

            return matchingUnits.First(u => u.Label.ToLower() == units.ToLower()).ParameterType;
        }

        /// <summary>
        /// Reads the subtype of the first label match: "SCF" gives MassFlow and "CF" gives
        /// VolumetricFlow. "Lbs" gives VolumetricFlow because that totalizer entry is listed before
        /// the mass-flow one. Value throws InvalidOperationException when the matched entry's
        /// SubType is null.
        /// </summary>
        public static MeasurementType GetUnitMeasurementTypeOfTotalizer(string units)
        {
            return GetStandardUnits().First(u => u.Label.ToLower() == units.ToLower()).SubType.Value;
        }

        public static MeasurementType? GetSubUnitType(string units)
        {
            // Uses the same first-match rule but returns the nullable subtype as it is.
            return GetStandardUnits().First(u => u.Label.ToLower() == units.ToLower()).SubType;
        }

        /// <summary>
        /// Maps a flow unit to its counterpart of the other flow kind. Case is ignored when finding
        /// the reference entry, and the comparisons below use that entry's own label casing. Throws
        /// for an unknown label; returns null for non-flow units or when no counterpart exists.
        /// </summary>
        public static Unit GetSisterUnits(string units)
        {
            var unitToReference = GetStandardUnits().First(u => u.Label.ToLower() == units.ToLower());
            if (unitToReference.ParameterType == MeasurementType.MassFlow)
            {
                // A mass-flow label matches a volumetric label that is equal to it or equal to it
                // without its first character: "SLPM" gives "LPM", "NCM/H" gives "CM/H" and "SCCM"
                // gives "CCM".
                return
                    GetStandardUnits()
                        .Where(
                            unt =>
                                unt.ParameterType == MeasurementType.VolumetricFlow &&
                                (unt.Label == unitToReference.Label || unt.Label == unitToReference.Label.Substring(1)))
                        .FirstOrDefault();
            }

            if (unitToReference.ParameterType == MeasurementType.VolumetricFlow)
            {
                // A volumetric label matches a mass-flow label that is equal to it or has "S" or
                // "N" in front, taking the first in table order. "LPM" gives "SLPM", not the later
                // "NLPM". "Grams/M" first resolves to its volumetric entry and so returns the
                // mass-flow "Grams/M", and "Percent" has no match and gives null.
                return
                    GetStandardUnits()
                        .Where(
                            unt =>
                                unt.ParameterType == MeasurementType.MassFlow &&
                                (unt.Label == unitToReference.Label || unt.Label == "S" + unitToReference.Label ||
                                 unt.Label == "N" + unitToReference.Label)).FirstOrDefault();
            }

            return null;
        }

        public static UnitList GetStandardUnits()
        {
            // A new list is built on every call, so a caller may change the result without
            // affecting other callers. Entry order matters, because the First-based lookups above
            // return the earliest of any repeated labels and address values.
            return new UnitList
            {
                new Unit(0, "PSIA", MeasurementType.Pressure), 
                new Unit(1, "PSIG", MeasurementType.Pressure),
                new Unit(2, "Torr", MeasurementType.Pressure), 
                new Unit(3, "Bar", MeasurementType.Pressure),
                new Unit(4, "mBar", MeasurementType.Pressure), 
                new Unit(5, "Pascal", MeasurementType.Pressure),
                new Unit(5, "Pa", MeasurementType.Pressure),
                new Unit(6, "KPa", MeasurementType.Pressure), 
                new Unit(7, "MPa", MeasurementType.Pressure),
                new Unit(8, "inHg", MeasurementType.Pressure), 
                new Unit(9, "mmHg", MeasurementType.Pressure),
                new Unit(10, "inH2O", MeasurementType.Pressure),
                new Unit(10, "inH2OG", MeasurementType.Pressure),
                new Unit(10, "inH2OD", MeasurementType.Pressure),
                new Unit(11, "PSID", MeasurementType.Pressure),
                new Unit(12, "mTorr", MeasurementType.Pressure),
                new Unit(13, "cmH2O", MeasurementType.Pressure),
                new Unit(14, "Kg/CM2", MeasurementType.Pressure),
                new Unit(15, "mmH2O", MeasurementType.Pressure), 
                new Unit(-1, "atm", MeasurementType.Pressure), 
                new Unit(-1, "ATM", MeasurementType.Pressure), 
                new Unit(-1, "Atm", MeasurementType.Pressure),

                new Unit(0, "°C", MeasurementType.Temperature), 
                new Unit(-1, "°F", MeasurementType.Temperature), 

                new Unit(0, "CCM", MeasurementType.VolumetricFlow),
                new Unit(64, "CCH", MeasurementType.VolumetricFlow),
                new Unit(256, "uLPM", MeasurementType.VolumetricFlow),
                new Unit(320, "LPS", MeasurementType.VolumetricFlow),
                new Unit(512, "LPM", MeasurementType.VolumetricFlow),
                new Unit(576, "CM/D", MeasurementType.VolumetricFlow),
                new Unit(768, "CIM", MeasurementType.VolumetricFlow),
                new Unit(832, "Percent", MeasurementType.VolumetricFlow),
                new Unit(1024, "CFH", MeasurementType.VolumetricFlow),
                new Unit(1088, "Kg/M", MeasurementType.VolumetricFlow),
                new Unit(1280, "CMH", MeasurementType.VolumetricFlow),
                new Unit(1280, "CM/H", MeasurementType.VolumetricFlow),
                new Unit(1344, "Kg/H", MeasurementType.VolumetricFlow),
                new Unit(1536, "CFM", MeasurementType.VolumetricFlow),
                new Unit(1600, "mLPS", MeasurementType.VolumetricFlow),
                new Unit(1792, "GPM", MeasurementType.VolumetricFlow), 
                new Unit(1856, "CCS", MeasurementType.VolumetricFlow), 
                new Unit(2048, "GPH", MeasurementType.VolumetricFlow),
                new Unit(2112, "mLPH", MeasurementType.VolumetricFlow),
                new Unit(2304, "Grams/S", MeasurementType.VolumetricFlow),
                new Unit(2368, "Lbs/H", MeasurementType.VolumetricFlow),
                new Unit(2560, "Grams/M", MeasurementType.VolumetricFlow),
                new Unit(2816, "Grams/H", MeasurementType.VolumetricFlow),
                new Unit(3072, "mg/M", MeasurementType.VolumetricFlow),
                new Unit(3328, "LPH", MeasurementType.VolumetricFlow),
                new Unit(3584, "oz/S", MeasurementType.VolumetricFlow),
                new Unit(3840, "mLPM", MeasurementType.VolumetricFlow), 
                new Unit(0, "SCCM", MeasurementType.MassFlow), 
                new Unit(128, "SLPH", MeasurementType.MassFlow),
                new Unit(4096, "SuLPM", MeasurementType.MassFlow),
                new Unit(4224, "SmLPM", MeasurementType.MassFlow),
                new Unit(8192, "SLPM", MeasurementType.MassFlow),
                new Unit(8320, "Grams/S", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(12288, "SCIM", MeasurementType.MassFlow), 
                new Unit(12416, "SCM/H", MeasurementType.MassFlow), 
                new Unit(16384, "SCFH", MeasurementType.MassFlow), 
                new Unit(16512, "SCCH", MeasurementType.MassFlow),
                new Unit(20480, "NCM/H", MeasurementType.MassFlow),
                new Unit(20608, "NLPH", MeasurementType.MassFlow),
                new Unit(24576, "SCFM", MeasurementType.MassFlow), 
                new Unit(24704, "NLPS", MeasurementType.MassFlow),
                new Unit(28672, "Grams/M", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(28800, "SCM/D", MeasurementType.MassFlow), 
                new Unit(32768, "Grams/H", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(32896, "NmLPM", MeasurementType.MassFlow),
                new Unit(36864, "Kg/M", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(36992, "SCCS", MeasurementType.MassFlow),
                new Unit(40960, "Kg/H", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(41088, "NmLPH", MeasurementType.MassFlow), 
                new Unit(45056, "Lbs/M", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(45184, "SLPS", MeasurementType.MassFlow),
                new Unit(49152, "Lbs/H", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(53248, "mg/M", MeasurementType.MassFlow, MeasurementType.PureMassFlow),
                new Unit(57344, "NLPM", MeasurementType.MassFlow),
                new Unit(61440, "NCCM", MeasurementType.MassFlow), 
                new Unit(0, "CC", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(16, "uLtr", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(32, "Ltr", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(48, "CI", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(64, "CF", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(80, "CM", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(96, "GAL", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(112, "mLtr", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(128, "uP", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(144, "Lbs", MeasurementType.Total, MeasurementType.VolumetricFlow),
                new Unit(0, "SCC", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(16, "SuLtr", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(32, "Sltr", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(48, "SCI", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(64, "SCF", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(80, "NCM", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(96, "Grams", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(112, "Kg", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(128, "Lbs", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(144, "mg", MeasurementType.Total, MeasurementType.MassFlow),
                new Unit(160, "SCM", MeasurementType.Total, MeasurementType.MassFlow)
            };
        }
    }
}
