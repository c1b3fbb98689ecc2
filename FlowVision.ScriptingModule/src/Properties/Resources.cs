using System.Drawing;
using FlowVision.Infrastructure.Interface;

namespace FlowVision.ScriptingModule.Properties
{
    /// <summary>
    /// The module's art: blank placeholders, as the images and icons are not at hand.
    /// </summary>
    internal static class Resources
    {
        internal static Image scripts => BlankArt.Image;

        internal static Icon scripts_icon => BlankArt.Icon;
    }
}
