/*
 * Pairs a gas with its percentage; the empty constructor leaves both unset for later assignment.
 */
namespace Cyvira.Devices
{
    public class GasMix
    {
        public GasMix( Gas gas, double gasPercentage )
        {
            Gas = gas;
            Percentage = gasPercentage;
        }

        public GasMix() { }

        public Gas Gas { get; set; }

        public double Percentage { get; set; }
    }
}
