/*
 * A list of mixtures with lookups by name or by number. Each lookup returns the first match in
 * list order, or null when there is none, and nothing stops two entries from sharing a name or a
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [CollectionDataContract]
    public class GasMixtureList : List<GasMixture>
    {
        public GasMixtureList()
        { }

        public GasMixtureList(IEnumerable<GasMixture> existing)
        {
            AddRange(existing);
        }

        public GasMixture this[string name]
        {
            get
            {
                // Uses an ordinal, case-sensitive name match and gives the same result as
                // FindByShortGasName.
                return this.FirstOrDefault(x => x.GasName == name);
            }
        }

        public void Add(string shortGasName, int gasNumber, GasMenuList gasMenuList, GasProperty gas1Properties, GasProperty gas2Properties, GasProperty gas3Properties = null, GasProperty gas4Properties = null, GasProperty gas5Properties = null)
        {
            // Builds the mixture from the same arguments and appends it, even when an entry with
            // that name or number already exists.
            base.Add(new GasMixture(shortGasName, gasNumber, gasMenuList, gas1Properties, gas2Properties, gas3Properties, gas4Properties, gas5Properties));
        }

        public GasMixture FindByShortGasName(string shortName)
        {
            return Find(x => x.GasName == shortName);
        }

        public GasMixture FindByGasNumber(int gasNumber)
        {
            return Find(x => x.GasNumber == gasNumber);
        }
    }
}
