/*
 * Holds an error message for one EPROM address and formats both together as one line.
 */
namespace Cyvira.Devices
{
    public class EPROMAddressError
    {
        public EPROMAddressError( EPROMAddress owner, string error )
        {
            Owner = owner;
            Error = error;
        }

        private EPROMAddress Owner { get; set; }
        public string Error { get; private set; }

        public override string ToString()
        {
            // A null owner makes this throw.
            return "Address " + Owner.Location + ": " + Error;
        }
    }
}
