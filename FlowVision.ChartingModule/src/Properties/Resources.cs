using System.Drawing;
using FlowVision.Infrastructure.Interface;

namespace FlowVision.ChartingModule.Properties
{
    /// <summary>
    /// The module's art: blank placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Image chart => BlankArt.Image;

        internal static Icon chart_icon => BlankArt.Icon;
    }
}
