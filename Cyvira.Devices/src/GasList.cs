/*
 * Holds gas records in a list and supplies a fixed catalog of known gases with their numeric
 * properties and menu placements. The static GetAllGasses builds a fresh catalog on every call,
 * and every static lookup and filter starts from such a call, so no result reflects changes made
 * to a list returned earlier. Instance members search or filter whatever the list currently holds,
 * while static members search the built-in catalog. Filters match a gas when its primary or
 * secondary GasMenu selection equals a GasStub. Results keep the catalog's order, not the menu
 * position order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    /// <summary>
    /// The attribute makes DataContractSerializer treat this type as a sequence of Gas items rather
    /// than as an object with data members.
    /// </summary>
    [CollectionDataContract]
    public class GasList : List<Gas>
    {
        /// <summary>
        /// Creates an empty list; collection initializers such as the one in GetAllGasses start
        /// here and then call Add(Gas) once per entry.
        /// </summary>
        public GasList()
        {
        }

        /// <summary>
        /// Seeds the list from another sequence, keeping its enumeration order; new
        /// GasList(list.RemoveDuplicates()) is how a deduplicated sequence becomes a GasList again.
        /// </summary>
        public GasList(IEnumerable<Gas> existing)
        {
            // A null sequence makes AddRange throw ArgumentNullException, so callers must pass
            // one; an empty sequence yields an empty list.
            AddRange(existing);
        }

        /// <summary>
        /// Read-only lookup by exact, case-sensitive ShortGasName; it returns the first match in
        /// list order, or null when nothing matches.
        /// </summary>
        public Gas this[string name]
        {
            // Unlike Parse, this searches only this instance and does no case folding, so "h2"
            // does not find an entry whose short name is "H2".
            get { return this.FirstOrDefault(u => u.ShortGasName == name); }
        }

        /// <summary>
        /// Builds a Gas from its full set of properties and two menu placements, then appends it.
        /// No check is made for an existing entry with the same GasNumber or ShortGasName, so
        /// repeats can build up; RemoveDuplicates collapses them by number.
        /// </summary>
        public void Add(int gasNumber, string shortGasName, string longGasName, float absViscosity,
            float compressibility, float molWeight, int perfectAdj, int pressSlope, int tempSlope, int pressTempCoef,
            int tempPressCoef,
            GasMenu primaryMenuLocation, GasMenu secondaryMenuLocation)
        {
            // The single Gas argument resolves to the inherited List<Gas>.Add, so this call does
            // not recurse into either overload here.
            this.Add(new Gas(gasNumber, shortGasName, longGasName, absViscosity,
                compressibility, molWeight, perfectAdj, pressSlope, tempSlope, pressTempCoef,
                tempPressCoef,
                primaryMenuLocation, secondaryMenuLocation));
        }

        /// <summary>
        /// Appends a Gas built from only a number and short name, using the same two-argument
        /// constructor that Parse uses for names missing from the catalog.
        /// </summary>
        public void Add(int gasNumber, string shortGasName)
        {
            this.Add(new Gas(gasNumber, shortGasName));
        }


        /// <summary>
        /// List.Find scans front to back, so when numbers repeat the earliest entry wins; it
        /// returns null when none matches.
        /// </summary>
        public Gas FindByGasNumber(int gasNumber)
        {
            return Find(t => t.GasNumber == gasNumber);
        }

        /// <summary>
        /// Same rule as the string indexer: an exact, case-sensitive match that returns the first
        /// hit or null.
        /// </summary>
        public Gas FindByShortGasName(string shortName)
        {
            return Find(t => t.ShortGasName == shortName);
        }

        /// <summary>
        /// Compares exactly. In the catalog, Air and several refrigerants share the LongGasName
        /// "_", so that value returns whichever of them comes first in this list.
        /// </summary>
        public Gas FindByLongGasName(string longName)
        {
            return Find(t => t.LongGasName == longName);
        }

        /// <summary>
        /// Locates any mixes that are affected by the specified GasStub
        /// </summary>
        /// <param name="gasStub"></param>
        /// <returns></returns>
        public GasList FindByGasStubType(GasStub gasStub)
        {
            // Results go into a new list; this instance is only read, never changed.
            var list = new GasList();
            // Walks this list's current contents, not the static catalog, so the result depends on
            // what the caller put in it.
            foreach (var gas in this)
            {
                // Both menus are null-checked here, unlike in the static filters, so entries
                // lacking a placement are skipped rather than dereferenced.
                if (gas.PrimaryMenu != null && gas.PrimaryMenu.Selection == gasStub)
                {
                    list.Add(gas);
                }

                // The two checks are independent. A gas whose primary and secondary menus both
                // select gasStub is added twice, adjacent in the result; calling RemoveDuplicates
                // on the returned list collapses such pairs by GasNumber.
                if (gas.SecondaryMenu != null && gas.SecondaryMenu.Selection == gasStub)
                {
                    list.Add(gas);
                }
            }

            // The result is an empty list, never null, when nothing matches.
            return list;
        }

        /// <summary>
        /// Assume toParse is the short gas name (like H2) unless proven otherwise
        /// </summary>
        /// <param name="toParse"></param>
        /// <returns></returns>
        public static Gas Parse(string toParse)
        {
            // The whole catalog is rebuilt for every call, so each parse constructs every entry
            // again.
            GasList gasses = GetAllGasses();
            // Short names are tried first, and long names only when no short name matches. Both
            // sides go through ToUpper, so case is ignored: "h2" matches short name H2 (number 6),
            // and "argon" fails the short pass, then matches long name Argon (number 1). toParse
            // must not be null, since ToUpper is called on it inside the predicates. ShortGasName
            // is not null-checked, so every catalog entry needs one.
            Gas gasFromList = gasses.Where(gas => gas.ShortGasName.ToUpper() == toParse.ToUpper()).FirstOrDefault<Gas>() ??
                              gasses.Where(gas => gas.LongGasName != null && gas.LongGasName.ToUpper() == toParse.ToUpper())
                                  .FirstOrDefault<Gas>();
            // An unknown name is not an error: the result is a new Gas built from -1 and the
            // unmodified input, so Parse never returns null. For example, Parse("xyz") yields such
            // a gas.
            if (gasFromList == null)
                gasFromList = new Gas(-1, toParse);
            return gasFromList;
        }

        /// <summary>
        /// Gets all gasses located in the menu of the specified GasStub
        /// </summary>
        /// <param name="gasStub"></param>
        /// <returns></returns>
        public static GasList GetAllGasses(GasStub gasStub)
        {
            // Returns a fresh list; the catalog behind it is also rebuilt on each call.
            GasList gasList = new GasList();
            // When SecondaryMenu is null, the conditional rechecks the primary menu, which the
            // left side of || already tested, so the test reduces to "primary or secondary
            // selection equals gasStub". PrimaryMenu is dereferenced unchecked, which holds
            // because every catalog entry has one. Example: GasStub.Welding gives 14 entries,
            // numbers 20 to 28 and 140 to 144. GasStub.Standard gives 37 entries, numbers 0 to 36.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == gasStub
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == gasStub
                    : item.SecondaryMenu.Selection == gasStub)));
            return gasList;
        }

        /// <summary>
        /// Returns exact match based on long gas name
        /// </summary>
        /// <param name="longGasName"></param>
        /// <returns></returns>
        public static Gas GetGasByLongName(string longGasName)
        {
            // Matches the catalog exactly and case-sensitively, returning null when nothing
            // matches, whereas Parse ignores case and never returns null. Passing "_" returns Air,
            // the first catalog entry with that long name.
            return GetAllGasses().Find(t => t.LongGasName == longGasName);
        }

        /// <summary>
        /// Gets the composer user mixture gasses
        /// </summary>
        /// <returns></returns>
        public static GasList GetUserMixtureGasses()
        {
            GasList gasList = new GasList();
            // Same predicate as GetAllGasses(GasStub) with ComposerUserMixes fixed. No catalog
            // entry selects that stub in either menu, so the result is an empty list.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.ComposerUserMixes
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.ComposerUserMixes
                    : item.SecondaryMenu.Selection == GasStub.ComposerUserMixes)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.FactoryCustom.
        /// </summary>
        public static GasList GetFactoryCustomGasses()
        {
            GasList gasList = new GasList();
            // No catalog entry selects FactoryCustom in either menu, so this returns an empty
            // list.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.FactoryCustom
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.FactoryCustom
                    : item.SecondaryMenu.Selection == GasStub.FactoryCustom)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Recent.
        /// </summary>
        public static GasList GetRecentGasses()
        {
            GasList gasList = new GasList();
            // No catalog entry selects Recent in either menu, so this returns an empty list.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Recent
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Recent
                    : item.SecondaryMenu.Selection == GasStub.Recent)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Welding.
        /// </summary>
        public static GasList GetWeldingGasses()
        {
            GasList gasList = new GasList();
            // Secondary-menu matches, numbers 20 to 28, come before primary-menu matches, 140 to
            // 144, because results follow table order. So C-25 at menu position 6 precedes C-15 at
            // position 4, and C-2 at position 1 sits fourth.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Welding
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Welding
                    : item.SecondaryMenu.Selection == GasStub.Welding)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Stack.
        /// </summary>
        public static GasList GetStackGasses()
        {
            GasList gasList = new GasList();
            // Matches the six entries numbered 200 to 205. Each is placed only through its primary
            // menu, so the null secondary sends the conditional back to the primary check.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Stack
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Stack
                    : item.SecondaryMenu.Selection == GasStub.Stack)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Refrigerant.
        /// </summary>
        public static GasList GetRefrigerantGasses()
        {
            GasList gasList = new GasList();
            // Returns the 18 entries numbered 100 to 117. Each has a null secondary menu, so only
            // the primary test decides.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Refrigerant
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Refrigerant
                    : item.SecondaryMenu.Selection == GasStub.Refrigerant)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.PureNonCorrosive.
        /// </summary>
        public static GasList GetPureNonCorrosiveGasses()
        {
            GasList gasList = new GasList();
            // Returns 21 entries: numbers 0 to 19 through their secondary menu, then 210 through
            // its primary one. Number 210 comes last despite its menu position of 8.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.PureNonCorrosive
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.PureNonCorrosive
                    : item.SecondaryMenu.Selection == GasStub.PureNonCorrosive)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.PureCorrosive.
        /// </summary>
        public static GasList GetPureCorrosiveGasses()
        {
            GasList gasList = new GasList();
            // Returns 14 entries: numbers 30 to 36 through the secondary menu, then 80 to 86
            // through the primary. The first seven are also the whole of
            // GetStandardPureCorrosiveGasses.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.PureCorrosive
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.PureCorrosive
                    : item.SecondaryMenu.Selection == GasStub.PureCorrosive)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.O2Concentrator.
        /// </summary>
        public static GasList GetO2ConcentratorGasses()
        {
            GasList gasList = new GasList();
            // Matches the three entries numbered 197 to 199.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.O2Concentrator
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.O2Concentrator
                    : item.SecondaryMenu.Selection == GasStub.O2Concentrator)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Laser.
        /// </summary>
        public static GasList GetLaserGasses()
        {
            GasList gasList = new GasList();
            // Matches the six entries numbered 179 to 184.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Laser
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Laser
                    : item.SecondaryMenu.Selection == GasStub.Laser)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Fuel.
        /// </summary>
        public static GasList GetFuelGasses()
        {
            GasList gasList = new GasList();
            // Matches the twelve entries numbered 185 to 196.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Fuel
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Fuel
                    : item.SecondaryMenu.Selection == GasStub.Fuel)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Chromatography.
        /// </summary>
        public static GasList GetChromatographyGasses()
        {
            GasList gasList = new GasList();
            // Two entries: number 29, matched through its secondary menu, listed before 206,
            // matched through its primary.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Chromatography
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Chromatography
                    : item.SecondaryMenu.Selection == GasStub.Chromatography)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Breathing.
        /// </summary>
        public static GasList GetBreathingGasses()
        {
            GasList gasList = new GasList();
            // Matches the fifteen entries numbered 164 to 178.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Breathing
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Breathing
                    : item.SecondaryMenu.Selection == GasStub.Breathing)));
            return gasList;
        }

        /// <summary>
        /// Fixed-stub form of GetAllGasses(GasStub) for GasStub.Bioreactor.
        /// </summary>
        public static GasList GetBioreactorGasses()
        {
            GasList gasList = new GasList();
            // Matches the nineteen entries numbered 145 to 163.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Bioreactor
                || (item.SecondaryMenu == null
                    ? item.PrimaryMenu.Selection == GasStub.Bioreactor
                    : item.SecondaryMenu.Selection == GasStub.Bioreactor)));
            return gasList;
        }

        /// <summary>
        /// Keeps entries whose primary menu is Standard, minus those whose secondary is
        /// PureCorrosive. Together with GetStandardPureCorrosiveGasses, it splits the 37 Standard
        /// entries into two disjoint lists.
        /// </summary>
        public static GasList GetStandardGasses()
        {
            GasList gasList = new GasList();
            // The secondary menu is dereferenced unchecked. This holds because every catalog entry
            // with a Standard primary menu, numbers 0 to 36, has a secondary menu, and && skips
            // the right side for all other entries, none of which has a secondary. Example: Air
            // (0) and C-25 (20) are kept and NO (30) is dropped, giving 30 entries, numbers 0 to
            // 29.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Standard
                && item.SecondaryMenu.Selection != GasStub.PureCorrosive));
            return gasList;
        }

        /// <summary>
        /// Complement of GetStandardGasses within the Standard entries.
        /// </summary>
        public static GasList GetStandardPureCorrosiveGasses()
        {
            GasList gasList = new GasList();
            // Under the same non-null secondary rule, this keeps numbers 30 to 36, seven entries.
            gasList.AddRange(GetAllGasses().Where(item =>
                item.PrimaryMenu.Selection == GasStub.Standard
                && item.SecondaryMenu.Selection == GasStub.PureCorrosive));
            return gasList;
        }

        /// <summary>
        /// Keeps the first Gas for each GasNumber, ordered by where each number first appears,
        /// since GroupBy preserves first-key order. Example: entries numbered 4, 6, 4 yield the
        /// first 4, then 6.
        /// </summary>
        public IEnumerable<Gas> RemoveDuplicates()
        {
            // The query is deferred: it runs on enumeration and sees the list as it is at that
            // moment. It yields an IEnumerable, not a GasList. FirstOrDefault never produces null
            // here because every group holds at least one element.
            return (from x in this
                group x by x.GasNumber
                into y
                select y.FirstOrDefault());
        }

        /// <summary>
        /// Every known gas. Each entry is: gas number (int), short name (string), long name (string),
        /// (double abs_visc), (double compressibility), (double mol_weight), (int perfectAdj), (int press_slope),
        /// (int temp_slope), (int press_temp_coef), (int temp_press_coef), primary and secondary menu location
        /// </summary>
        public static GasList GetAllGasses()
        {
            // Each call builds new Gas and GasMenu objects, so a caller may add, remove or alter
            // entries without affecting any other caller. GasNumber values are unique and
            // ascending but not contiguous: 0 to 36, 80 to 86, 100 to 117, 140 to 206, and 210.
            // Entries 0 to 36 have a Standard primary menu plus a second placement; every other
            // entry has only a primary menu and a null secondary, which decides the branch the
            // static filters test.
            return new GasList
            {
                new Gas(0, "Air", "_", 184.8989, 0.9996967, 28.958601, 10, -137, -4450, -1, 51,
                    new GasMenu(GasStub.Standard, 0),
                    new GasMenu(GasStub.PureNonCorrosive, 2)),

                new Gas(1, "Ar", "Argon", 226.2399, 0.9993656, 39.948, 20, -50, -4790, -1, 57,
                    new GasMenu(GasStub.Standard, 1),
                    new GasMenu(GasStub.PureNonCorrosive, 3)),

                new Gas(2, "CH4", "Methane", 110.7595, 0.9982472, 16.0428, 60, 95, -5000, -3, 65,
                    new GasMenu(GasStub.Standard, 2),
                    new GasMenu(GasStub.PureNonCorrosive, 14)),

                new Gas(3, "CO", "Carbon_Monoxide", 176.4933, 0.9996406, 28.0101, 12, -195, -4300, 0, 51,
                    new GasMenu(GasStub.Standard, 3),
                    new GasMenu(GasStub.PureNonCorrosive, 7)),

                new Gas(4, "CO2", "Carbon_Dioxide", 149.3184, 0.9949545, 44.0098, 170, 1140, -5650, -13, 82,
                    new GasMenu(GasStub.Standard, 4),
                    new GasMenu(GasStub.PureNonCorrosive, 6)),

                new Gas(5, "C2H6", "Ethane", 93.54117, 0.9923987, 30.06904, 257, 1380, -5500, -18, 75,
                    new GasMenu(GasStub.Standard, 5),
                    new GasMenu(GasStub.PureNonCorrosive, 9)),

                new Gas(6, "H2", "Hydrogen", 89.15355, 1.000594, 2.01594, -20, -196, -3890, 1, 36,
                    new GasMenu(GasStub.Standard, 6),
                    new GasMenu(GasStub.PureNonCorrosive, 12)),

                new Gas(7, "He", "Helium", 198.4561, 1.000472, 4.0026, -16, -147, -3880, 1, 35,
                    new GasMenu(GasStub.Standard, 7),
                    new GasMenu(GasStub.PureNonCorrosive, 11)),

                new Gas(8, "N2", "Nitrogen", 178.0474, 0.9998016, 28.01348, 7, -147, -4435, 0, 51,
                    new GasMenu(GasStub.Standard, 8),
                    new GasMenu(GasStub.PureNonCorrosive, 16)),

                new Gas(9, "N2O", "Nitrous_Oxide", 148.4124, 0.9945327, 44.0128, 182, 970, -5700, -12, 82,
                    new GasMenu(GasStub.Standard, 9),
                    new GasMenu(GasStub.PureNonCorrosive, 17)),

                new Gas(10, "Ne", "Neon", 311.1264, 1.000481, 20.179, -16, -139, -3685, 0, 37,
                    new GasMenu(GasStub.Standard, 10),
                    new GasMenu(GasStub.PureNonCorrosive, 15)),

                new Gas(11, "O2", "Oxygen", 205.5021, 0.999353, 31.9988, 22, -95, -4620, 1, 61,
                    new GasMenu(GasStub.Standard, 11),
                    new GasMenu(GasStub.PureNonCorrosive, 18)),

                new Gas(12, "C3H8", "Propane", 81.46309, 0.9838054, 44.09562, 552, 4375, -5950, -42, 65,
                    new GasMenu(GasStub.Standard, 12),
                    new GasMenu(GasStub.PureNonCorrosive, 19)),

                new Gas(13, "nC4H10", "norm-Butane", 74.05358, 0.9699493, 58.1222, 1037, 8560, -6500, -84, 72,
                    new GasMenu(GasStub.Standard, 13),
                    new GasMenu(GasStub.PureNonCorrosive, 5)),

                new Gas(14, "C2H2", "Acetylene", 104.448, 0.9928, 26.038, 1062, 9214, -6900, -95, 90,
                    new GasMenu(GasStub.Standard, 14),
                    new GasMenu(GasStub.PureNonCorrosive, 1)),

                new Gas(15, "C2H4", "Ethylene", 103.1839, 0.994255, 28.05376, 192, 920, -5700, -17, 80,
                    new GasMenu(GasStub.Standard, 15),
                    new GasMenu(GasStub.PureNonCorrosive, 10)),

                new Gas(16, "iC4H10", "iso-Butane", 74.97846, 0.9735331, 58.1222, 909, 7315, -6250, -68, 80,
                    new GasMenu(GasStub.Standard, 16),
                    new GasMenu(GasStub.PureNonCorrosive, 4)),

                new Gas(17, "Kr", "Krypton", 251.3249, 0.9979266, 83.798, 69, 140, -5125, -3, 63,
                    new GasMenu(GasStub.Standard, 17),
                    new GasMenu(GasStub.PureNonCorrosive, 13)),

                new Gas(18, "Xe", "Xenon", 229.8483, 0.9947117, 131.293, 177, 550, -5400, -8, 75,
                    new GasMenu(GasStub.Standard, 18),
                    new GasMenu(GasStub.PureNonCorrosive, 21)),

                new Gas(19, "SF6", "Sulfur_HexF", 153.532, 0.9886681, 146.055419, 382, 2850, -5750, -35, 70,
                    new GasMenu(GasStub.Standard, 19),
                    new GasMenu(GasStub.PureNonCorrosive, 20)),

                new Gas(20, "C-25", "75Ar/25CO2", 206.9763, 0.9986652, 40.96345, 44, 25, -5100, -2, 56,
                    new GasMenu(GasStub.Standard, 20),
                    new GasMenu(GasStub.Welding, 6)),

                new Gas(21, "C-10", "90Ar/10CO2", 218.6026, 0.9991086, 40.35418, 27, -95, -4920, -1, 59,
                    new GasMenu(GasStub.Standard, 21),
                    new GasMenu(GasStub.Welding, 3)),

                new Gas(22, "C-8", "92Ar/8CO2", 220.1352, 0.9991624, 40.272944, 27, -90, -4880, -1, 57,
                    new GasMenu(GasStub.Standard, 22),
                    new GasMenu(GasStub.Welding, 2)),

                new Gas(23, "C-2", "98Ar/2CO2", 224.7148, 0.9993165, 40.029236, 22, -59, -4800, -1, 57,
                    new GasMenu(GasStub.Standard, 23),
                    new GasMenu(GasStub.Welding, 1)),

                new Gas(24, "C-75", "75CO2/25Ar", 168.225, 0.9965484, 42.99435, 117, 666, -5550, -8, 68,
                    new GasMenu(GasStub.Standard, 24),
                    new GasMenu(GasStub.Welding, 8)),

                new Gas(25, "He-25", "75Ar/25He", 231.60563, 0.9996422, 30.96165, -2, -160, -4710, 0, 51,
                    new GasMenu(GasStub.Standard, 25),
                    new GasMenu(GasStub.Welding, 9)),

                new Gas(26, "He-75", "75He/25Ar", 234.68601, 1.0001954, 12.98895, -18, -180, -4545, 1, 45,
                    new GasMenu(GasStub.Standard, 26),
                    new GasMenu(GasStub.Welding, 11)),

                new Gas(27, "A1025", "He_A-1025", 214.97608, 1.0002511, 7.698685, -18, -160, -4415, 1, 40,
                    new GasMenu(GasStub.Standard, 27),
                    new GasMenu(GasStub.Welding, 13)),

                new Gas(28, "Star29", "Stargon_CS", 219.7934, 0.9991638, 40.11396, 28, -67, -4840, -1, 55,
                    new GasMenu(GasStub.Standard, 28),
                    new GasMenu(GasStub.Welding, 14)),

                new Gas(29, "P-5", "95Ar/5CH4", 223.9106, 0.9993265, 38.75274, 24, -42, -4755, -1, 52,
                    new GasMenu(GasStub.Standard, 29),
                    new GasMenu(GasStub.Chromatography, 1)),

                new Gas(30, "NO", "Nitric_Oxide", 190.0595, 0.999797, 30.006, 7, -150, -4658, 0, 49,
                    new GasMenu(GasStub.Standard, 30),
                    new GasMenu(GasStub.PureCorrosive, 11)),

                new Gas(31, "NF3", "Nitrogen_TriF", 175.425, 0.9963859, 71.019, 122, 450, -5045, -10, 52,
                    new GasMenu(GasStub.Standard, 31),
                    new GasMenu(GasStub.PureCorrosive, 10)),

                new Gas(32, "NH3", "Ammonia", 100.9258, 0.9894555, 17.03026, 357, 3600, -6450, -35, 50,
                    new GasMenu(GasStub.Standard, 32),
                    new GasMenu(GasStub.PureCorrosive, 1)),

                new Gas(33, "Cl2", "Chlorine", 134.566, 0.987447, 70.906, 418, 2190, -5065, -21, 15,
                    new GasMenu(GasStub.Standard, 33),
                    new GasMenu(GasStub.PureCorrosive, 7)),

                new Gas(34, "H2S", "Hydrogen_Sulfide", 123.8689, 0.9923556, 34.08088, 258, 1774, -6159, -16, 70,
                    new GasMenu(GasStub.Standard, 34),
                    new GasMenu(GasStub.PureCorrosive, 9)),

                new Gas(35, "SO2", "Sulfur_Dioxide", 127.831, 0.9828407, 64.0638, 584, 4200, -6350, -40, 80,
                    new GasMenu(GasStub.Standard, 35),
                    new GasMenu(GasStub.PureCorrosive, 14)),

                new Gas(36, "C3H6", "Propylene", 85.59895, 0.9856064, 42.07974, 490, 3850, -6200, -44, 75,
                    new GasMenu(GasStub.Standard, 36),
                    new GasMenu(GasStub.PureCorrosive, 12)),

                new Gas(80, "1Buten", "1-Butene", 81.62541, 0.9721251, 56.10632, 959, 8050, -6790, -76, 91,
                    new GasMenu(GasStub.PureCorrosive, 2), null),

                new Gas(81, "cButen", "cis-Butene", 79.96139, 0.9692405, 56.10632, 1062, 9214, -6900, -95, 92,
                    new GasMenu(GasStub.PureCorrosive, 3), null),

                new Gas(82, "iButen", "iso-Butene", 80.84175, 0.9721626, 56.10632, 959, 8050, -6790, -77, 92,
                    new GasMenu(GasStub.PureCorrosive, 4), null),

                new Gas(83, "tButen", "trans-Butene", 80.28018, 0.9692902, 56.10632, 1062, 9075, -6900, -89, 95,
                    new GasMenu(GasStub.PureCorrosive, 5), null),

                new Gas(84, "COS", "Carbonyl_Sulfide", 124.096, 0.9888443, 60.0751, 377, 2930, -6210, -25, 81,
                    new GasMenu(GasStub.PureCorrosive, 6), null),

                new Gas(85, "DME", "Dimethylether", 90.99451, 0.9816453, 46.06844, 627, 5040, -6665, -60, 95,
                    new GasMenu(GasStub.PureCorrosive, 8), null),

                new Gas(86, "SiH4", "Silane", 115.944, 0.9945, 32.11726, 185, 1123, -5331, -14, 67,
                    new GasMenu(GasStub.PureCorrosive, 13), null),

                new Gas(100, "R-11", "CCl3F", 101.6048, 0.9641448, 137.368, 1247, 8000, -7290, -8, 98,
                    new GasMenu(GasStub.Refrigerant, 1), null),

                new Gas(101, "R-115", "C2ClF5", 125.1478, 0.9814628, 154.4664, 632, 5575, -6000, -60, 85,
                    new GasMenu(GasStub.Refrigerant, 2), null),

                new Gas(102, "R-116", "C2F6", 137.8173, 0.9895011, 138.01, 354, 2015, -5900, -30, 90,
                    new GasMenu(GasStub.Refrigerant, 3), null),

                new Gas(103, "R-124", "C2HClF4", 115.9311, 0.9738286, 136.475, 900, 7500, -6450, -80, 76,
                    new GasMenu(GasStub.Refrigerant, 4), null),

                new Gas(104, "R-125", "CF3CHF2", 129.6174, 0.9847599, 120.0214, 517, 4400, -5975, -55, 90,
                    new GasMenu(GasStub.Refrigerant, 5), null),

                new Gas(105, "R-134A", "CH2FCF3", 118.1882, 0.979481, 102.032, 701, 6909, -6300, -76, 87,
                    new GasMenu(GasStub.Refrigerant, 6), null),

                new Gas(106, "R-14", "CF4", 172.4468, 0.9962553, 88.01, 125, 150, -5000, -5, 61,
                    new GasMenu(GasStub.Refrigerant, 7), null),

                new Gas(107, "R-142b", "CH3CClF2", 104.2019, 0.9742264, 100.495, 887, 7710, -6570, -75, 88,
                    new GasMenu(GasStub.Refrigerant, 8), null),

                new Gas(108, "R-143a", "C2H3F3", 110.866, 0.9830011, 84.041, 579, 4900, -6200, -45, 50,
                    new GasMenu(GasStub.Refrigerant, 9), null),

                new Gas(109, "R-152a", "C2H4F2", 100.8132, 0.9785245, 66.051, 734, 5850, -6528, -55, 68,
                    new GasMenu(GasStub.Refrigerant, 10), null),

                new Gas(110, "R-22", "CHClF2", 126.3039, 0.9853641, 86.468, 497, 4550, -6195, -40, 60,
                    new GasMenu(GasStub.Refrigerant, 11), null),

                new Gas(111, "R-23", "CHF3", 149.1316, 0.9922734, 70.01385, 261, 1875, -5590, -20, 66,
                    new GasMenu(GasStub.Refrigerant, 12), null),

                new Gas(112, "R-32", "CH2F2", 126.1314, 0.987596, 52.024, 419, 3395, -6150, -35, 80,
                    new GasMenu(GasStub.Refrigerant, 13), null),

                new Gas(113, "RC-318", "C4F8", 115.0469, 0.9700156, 200.04, 1034, 8350, -6700, -85, 85,
                    new GasMenu(GasStub.Refrigerant, 14), null),

                new Gas(114, "R-404A", "_", 120.30982, 0.9836342, 100.592016, 569, 4900, -6264, -45, 80,
                    new GasMenu(GasStub.Refrigerant, 15), null),

                new Gas(115, "R-407C", "_", 123.55369, 0.9826672, 95.02751, 548, 4475, -6036, -43, 72,
                    new GasMenu(GasStub.Refrigerant, 16), null),

                new Gas(116, "R-410A", "_", 130.24384, 0.986178, 86.0227, 445, 3425, -5985, -37, 71,
                    new GasMenu(GasStub.Refrigerant, 17), null),

                new Gas(117, "R-507A", "_", 121.18202, 0.9838805, 102.0312, 562, 4470, -6015, -40, 65,
                    new GasMenu(GasStub.Refrigerant, 18), null),

                new Gas(140, "C-15", "85Ar/15CO2", 214.7496, 0.9989687, 40.55727, 34, -80, -5000, -1, 58,
                    new GasMenu(GasStub.Welding, 4), null),

                new Gas(141, "C-20", "80Ar/20CO2", 210.8696, 0.998821, 40.76036, 39, -30, -5040, -1, 53,
                    new GasMenu(GasStub.Welding, 5), null),

                new Gas(142, "C-50", "50Ar/50CO2", 187.5316, 0.9977484, 41.9789, 77, 330, -5360, -5, 65,
                    new GasMenu(GasStub.Welding, 7), null),

                new Gas(143, "He-50", "50He/50Ar", 236.15149, 0.9999188, 21.9753, -14, -189, -4675, 1, 47,
                    new GasMenu(GasStub.Welding, 10), null),

                new Gas(144, "He-90", "90He/10Ar", 222.14566, 1.0003614, 7.59714, -18, -122, -4375, 1, 42,
                    new GasMenu(GasStub.Welding, 12), null),

                new Gas(145, "Bio5M", "95CO2/5CH4", 148.46635, 0.9951191, 42.61145, 165, 1088, -5618, -13, 81,
                    new GasMenu(GasStub.Bioreactor, 1), null),

                new Gas(146, "Bio10M", "90CO2/10CH4", 147.54809, 0.9952838, 41.2131, 159, 1036, -5585, -12, 80,
                    new GasMenu(GasStub.Bioreactor, 2), null),

                new Gas(147, "Bio15M", "85CO2/15CH4", 146.55859, 0.9954484, 39.81475, 154, 983, -5553, -12, 79,
                    new GasMenu(GasStub.Bioreactor, 3), null),

                new Gas(148, "Bio20M", "80CO2/20CH4", 145.49238, 0.995613, 38.4164, 148, 931, -5520, -11, 79,
                    new GasMenu(GasStub.Bioreactor, 4), null),

                new Gas(149, "Bio25M", "75CO2/25CH4", 144.34349, 0.9957777, 37.01805, 143, 879, -5488, -11, 78,
                    new GasMenu(GasStub.Bioreactor, 5), null),

                new Gas(150, "Bio30M", "70CO2/30CH4", 143.10541, 0.9959423, 35.6197, 137, 827, -5455, -10, 77,
                    new GasMenu(GasStub.Bioreactor, 6), null),

                new Gas(151, "Bio35M", "65CO2/35CH4", 141.77101, 0.9961069, 34.22135, 132, 774, -5423, -10, 76,
                    new GasMenu(GasStub.Bioreactor, 7), null),

                new Gas(152, "Bio40M", "60CO2/40CH4", 140.3325, 0.9962716, 32.823, 126, 722, -5390, -9, 75,
                    new GasMenu(GasStub.Bioreactor, 8), null),

                new Gas(153, "Bio45M", "55CO2/45CH4", 138.78134, 0.9964362, 31.42465, 121, 670, -5358, -9, 74,
                    new GasMenu(GasStub.Bioreactor, 9), null),

                new Gas(154, "Bio50M", "50CO2/50CH4", 137.10815, 0.9966009, 30.0263, 115, 618, -5325, -8, 74,
                    new GasMenu(GasStub.Bioreactor, 10), null),

                new Gas(155, "Bio55M", "55CH4/45CO2", 135.30261, 0.9967655, 28.62795, 110, 565, -5293, -8, 73,
                    new GasMenu(GasStub.Bioreactor, 11), null),

                new Gas(156, "Bio60M", "60CH4/40CO2", 133.35338, 0.9969301, 27.2296, 104, 513, -5260, -7, 72,
                    new GasMenu(GasStub.Bioreactor, 12), null),

                new Gas(157, "Bio65M", "65CH4/35CO2", 131.24791, 0.9970948, 25.83125, 99, 461, -5228, -7, 71,
                    new GasMenu(GasStub.Bioreactor, 13), null),

                new Gas(158, "Bio70M", "70CH4/30CO2", 128.97238, 0.9972594, 24.4329, 93, 409, -5195, -6, 70,
                    new GasMenu(GasStub.Bioreactor, 14), null),

                new Gas(159, "Bio75M", "75CH4/25CO2", 126.51146, 0.997424, 23.03455, 88, 356, -5163, -6, 69,
                    new GasMenu(GasStub.Bioreactor, 15), null),

                new Gas(160, "Bio80M", "80CH4/20CO2", 123.84817, 0.9975887, 21.6362, 82, 304, -5130, -5, 68,
                    new GasMenu(GasStub.Bioreactor, 16), null),

                new Gas(161, "Bio85M", "85CH4/15CO2", 120.9636, 0.9977533, 20.23785, 77, 252, -5098, -5, 68,
                    new GasMenu(GasStub.Bioreactor, 17), null),

                new Gas(162, "Bio90M", "90CH4/10CO2", 117.83674, 0.9979179, 18.8395, 71, 200, -5065, -4, 67,
                    new GasMenu(GasStub.Bioreactor, 18), null),

                new Gas(163, "Bio95M", "95CH4/5CO2", 114.44413, 0.9980826, 17.44115, 66, 147, -5033, -4, 66,
                    new GasMenu(GasStub.Bioreactor, 19), null),

                new Gas(164, "EAN-32", "68N2/32O2", 186.86315, 0.999658, 29.288782, 12, -130, -4494, 0, 54,
                    new GasMenu(GasStub.Breathing, 1), null),

                new Gas(165, "EAN-36", "64N2/36O2", 187.96313, 0.9996401, 29.448195, 12, -128, -4502, 0, 55,
                    new GasMenu(GasStub.Breathing, 2), null),

                new Gas(166, "EAN-40", "60N2/40O2", 189.06268, 0.9996222, 29.607608, 13, -126, -4509, 0, 55,
                    new GasMenu(GasStub.Breathing, 3), null),

                new Gas(167, "HeOx20", "80He/20O2", 217.88794, 1.0002482, 9.60184, -8, -137, -4028, 1, 40,
                    new GasMenu(GasStub.Breathing, 4), null),

                new Gas(168, "HeOx21", "79He/21O2", 218.15984, 1.000237, 9.881802, -8, -136, -4035, 1, 40,
                    new GasMenu(GasStub.Breathing, 5), null),

                new Gas(169, "HeOx30", "70He/30O2", 219.24536, 1.0001363, 12.40146, -5, -131, -4102, 1, 43,
                    new GasMenu(GasStub.Breathing, 6), null),

                new Gas(170, "HeOx40", "60He/40O2", 218.59913, 1.0000244, 15.20108, -1, -126, -4176, 1, 45,
                    new GasMenu(GasStub.Breathing, 7), null),

                new Gas(171, "HeOx50", "50He/50O2", 216.9531, 0.9999125, 18.0007, 3, -121, -4250, 1, 48,
                    new GasMenu(GasStub.Breathing, 8), null),

                new Gas(172, "HeOx60", "60O2/40He", 214.82626, 0.9998006, 20.80032, 7, -116, -4324, 1, 51,
                    new GasMenu(GasStub.Breathing, 9), null),

                new Gas(173, "HeOx80", "80O2/20He", 210.11726, 0.9995768, 26.39956, 14, -105, -4472, 1, 56,
                    new GasMenu(GasStub.Breathing, 10), null),

                new Gas(174, "HeOx99", "99O2/1He", 205.72469, 0.9993642, 31.718838, 22, -96, -4613, 1, 61,
                    new GasMenu(GasStub.Breathing, 11), null),

                new Gas(175, "EA-40", "Enri_Air_40-O2", 189.42518, 0.9996177, 29.696581, 13, -125, -4512, 0, 55,
                    new GasMenu(GasStub.Breathing, 12), null),

                new Gas(176, "EA-60", "Enri_Air_60-O2", 194.79159, 0.9995295, 30.463987, 16, -115, -4548, 1, 57,
                    new GasMenu(GasStub.Breathing, 13), null),

                new Gas(177, "EA-80", "Enri_Air_80-O2", 200.1506, 0.9994412, 31.231393, 19, -105, -4584, 1, 59,
                    new GasMenu(GasStub.Breathing, 14), null),

                new Gas(178, "Metab", "Metabolic_Exh", 180.95936, 0.9994833, 29.565519, 18, -73, -4529, 0, 54,
                    new GasMenu(GasStub.Breathing, 15), null),

                new Gas(179, "LG-4.5", "Laser_4.5CO2", 199.243, 1.0001332, 9.044393, -5, -89, -4035, 0, 39,
                    new GasMenu(GasStub.Laser, 1), null),

                new Gas(180, "LG-6", "Laser_6CO2", 197.87765, 1.0000471, 9.764555, -2, -70, -4064, 0, 40,
                    new GasMenu(GasStub.Laser, 2), null),

                new Gas(181, "LG-7", "Laser_7CO2", 197.00519, 0.9999919, 10.164627, 0, -57, -4082, 0, 41,
                    new GasMenu(GasStub.Laser, 3), null),

                new Gas(182, "LG-9", "Laser_9CO2", 195.06655, 0.9998749, 11.20488, 4, -31, -4123, 0, 42,
                    new GasMenu(GasStub.Laser, 4), null),

                new Gas(183, "HeNe-9", "91He/9Ne", 224.68017, 1.0004728, 5.458476, -16, -146, -3862, 1, 35,
                    new GasMenu(GasStub.Laser, 5), null),

                new Gas(184, "LG-9.4", "Laser_9.4CO2", 193.78311, 0.9998243, 12.385371, 6, -26, -4153, -1, 42,
                    new GasMenu(GasStub.Laser, 6), null),

                new Gas(185, "SynG-1", "Synth_Gas_1", 155.64744, 0.9989315, 19.495973, 36, 104, -4483, -3, 53,
                    new GasMenu(GasStub.Fuel, 1), null),

                new Gas(186, "SynG-2", "Synth_Gas_2", 151.98915, 1.0001064, 10.696124, -4, -162, -4100, 0, 43,
                    new GasMenu(GasStub.Fuel, 2), null),

                new Gas(187, "SynG-3", "Synth_Gas_3", 147.33686, 0.9991225, 13.69444, 30, 141, -4358, -3, 48,
                    new GasMenu(GasStub.Fuel, 3), null),

                new Gas(188, "SynG-4", "Synth_Gas_4", 133.63682, 1.0003901, 6.075928, -13, -187, -3981, 1, 39,
                    new GasMenu(GasStub.Fuel, 4), null),

                new Gas(189, "NatG-1", "Natural_Gas_1", 111.77027, 0.9979255, 17.263199, 71, 182, -5020, -4, 65,
                    new GasMenu(GasStub.Fuel, 5), null),

                new Gas(190, "NatG-2", "Natural_Gas_2", 111.5557, 0.9980544, 16.862964, 66, 142, -5016, -4, 65,
                    new GasMenu(GasStub.Fuel, 6), null),

                new Gas(191, "NatG-3", "Natural_Gas_3", 111.49608, 0.998041, 16.843029, 67, 148, -5013, -4, 65,
                    new GasMenu(GasStub.Fuel, 7), null),

                new Gas(192, "CoalG", "Coal_Gas", 123.68517, 0.9993603, 10.826648, 22, -38, -4410, -1, 50,
                    new GasMenu(GasStub.Fuel, 8), null),

                new Gas(193, "Endo", "75H2/25N2", 141.721, 1.000521, 8.515325, -13, -182, -4008, 1, 38,
                    new GasMenu(GasStub.Fuel, 9), null),

                new Gas(194, "HHO", "66.67H2/33.33O2", 180.4619, 1.0001804, 12.009227, -6, -162, -4133, 1, 44,
                    new GasMenu(GasStub.Fuel, 10), null),

                new Gas(195, "HD-5", "HD-5_LPG", 81.45829, 0.9836781, 44.143711, 557, 4408, -5955, -42, 65,
                    new GasMenu(GasStub.Fuel, 11), null),

                new Gas(196, "HD-10", "HD-10_LPG", 81.41997, 0.9832927, 44.595361, 570, 4532, -6003, -44, 66,
                    new GasMenu(GasStub.Fuel, 12), null),

                new Gas(197, "OCG-89", "89O2/7N2/4Ar", 204.53313, 0.9993849, 32.037796, 21, -97, -4614, 1, 60,
                    new GasMenu(GasStub.O2Concentrator, 1), null),

                new Gas(198, "OCG-93", "93O2/3N2/4Ar", 205.62114, 0.999367, 32.197208, 21, -95, -4621, 1, 61,
                    new GasMenu(GasStub.O2Concentrator, 2), null),

                new Gas(199, "OCG-95", "95O2/1N2/4Ar", 206.16497, 0.999358, 32.276915, 22, -94, -4625, 1, 61,
                    new GasMenu(GasStub.O2Concentrator, 3), null),

                new Gas(200, "FG-1", "Flue_Gas_2.5O2", 175.22575, 0.9992625, 29.960061, 25, -6, -4574, -1, 55,
                    new GasMenu(GasStub.Stack, 1), null),

                new Gas(201, "FG-2", "Flue_Gas_2.9O2", 174.18002, 0.9991056, 30.487884, 30, 36, -4614, -2, 56,
                    new GasMenu(GasStub.Stack, 2), null),

                new Gas(202, "FG-3", "Flue_Gas_3.7O2", 174.0284, 0.9990536, 30.67973, 32, 49, -4628, -2, 56,
                    new GasMenu(GasStub.Stack, 3), null),

                new Gas(203, "FG-4", "Flue_Gas_7O2", 175.952, 0.9991842, 30.331356, 28, 12, -4597, -2, 55,
                    new GasMenu(GasStub.Stack, 4), null),

                new Gas(204, "FG-5", "Flue_Gas_10O2", 177.65729, 0.9992919, 30.051008, 24, -19, -4572, -1, 55,
                    new GasMenu(GasStub.Stack, 5), null),

                new Gas(205, "FG-6", "Flue_Gas_13O2", 179.39914, 0.9993996, 29.770659, 20, -49, -4548, -1, 55,
                    new GasMenu(GasStub.Stack, 9), null),

                new Gas(206, "P-10", "90Ar/10CH4", 221.4181, 0.9992857, 37.55748, 24, -32, -4740, -1, 50,
                    new GasMenu(GasStub.Chromatography, 2), null),

                new Gas(210, "D2", "Deuterium", 126.59836, 1.000597, 4.0282, -20, -197, -3850, 1, 36,
                    new GasMenu(GasStub.PureNonCorrosive, 8), null)
            };
        }
    }
}
