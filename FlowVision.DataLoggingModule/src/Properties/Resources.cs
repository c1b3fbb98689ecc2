using System.Drawing;
using FlowVision.Infrastructure.Interface;

namespace FlowVision.DataLoggingModule.Properties
{
    /// <summary>
    /// The module's images and icon: blank placeholders, as the art is missing.
    /// </summary>
    internal static class Resources
    {
        internal static Image log => BlankArt.Image;

        internal static Image clock => BlankArt.Image;

        internal static Image folder => BlankArt.Image;

        internal static Icon log_icon => BlankArt.Icon;
    }
}
