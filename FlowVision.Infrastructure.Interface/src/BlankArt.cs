using System.Drawing;

namespace FlowVision.Infrastructure.Interface
{
    /// <summary>
    /// Blank placeholders for the modules' missing images and icons.
    /// </summary>
    public static class BlankArt
    {
        public static Image Image => new Bitmap(16, 16);

        public static Icon Icon => Icon.FromHandle(new Bitmap(16, 16).GetHicon());
    }
}
