/*
 * Unit subtype that declares no members of its own.
 */
using Cyvira.Devices.Common;

namespace Cyvira.Devices
{
    public class ConfigurableUnits : Unit
    {
    }
}
