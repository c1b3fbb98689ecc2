using System.Drawing;
using FlowVision.Infrastructure.Interface;

namespace FlowVision.TerminalModule.Properties
{
    /// <summary>
    /// The module's art; blank placeholders, as the art files are missing.
    /// </summary>
    internal static class Resources
    {
        internal static Image terminal => BlankArt.Image;

        internal static Icon terminal_icon => BlankArt.Icon;
    }
}
