/*
 * Each part is wrapped in a GroupBox titled from its smart part info, or else from its Text. parts
 * maps the control to its box so Close and resizing can find it. Boxes flow left to right without
 * wrapping and scroll when wider than the panel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace FlowVision.Shell
{
    /// <summary>
    /// The main window's panel for the modules' list windows: each is shown side by side under
    /// its title, as tall as the panel.
    /// </summary>
    public class DockWorkspace : FlowLayoutPanel, IWorkspace
    {
        private readonly Dictionary<Control, GroupBox> parts = new Dictionary<Control, GroupBox>();

        public DockWorkspace()
        {
            Dock = DockStyle.Fill;
            WrapContents = false;
            AutoScroll = true;
        }

        public void Show(object smartPart)
        {
            Show(smartPart, null);
        }

        public void Show(object smartPart, ISmartPartInfo smartPartInfo)
        {
            var part = (Control)smartPart;
            // Showing a part again adds no second box.
            if (parts.ContainsKey(part))
                return;
            var info = smartPartInfo ?? (part as ISmartPartInfoProvider)?.GetSmartPartInfo(typeof(SmartPartInfo));
            // The box leaves 8 pixels below it; a panel 400 high gives boxes 392 high.
            var box = new GroupBox { Text = info?.Title ?? part.Text, Width = part.Width, Height = ClientSize.Height - 8 };
            part.Dock = DockStyle.Fill;
            box.Controls.Add(part);
            parts.Add(part, box);
            Controls.Add(box);
        }

        public void Close(object smartPart)
        {
            if (smartPart is Control part && parts.TryGetValue(part, out var box))
            {
                parts.Remove(part);
                Controls.Remove(box);
                // Disposing the box disposes the part it contains too.
                box.Dispose();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The same margin as in Show, so boxes follow the panel's height.
            foreach (var box in parts.Values)
                box.Height = ClientSize.Height - 8;
        }
    }
}
