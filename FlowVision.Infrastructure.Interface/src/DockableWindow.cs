/*
 * Shows a list box of items under a flow-layout tool strip whose buttons callers add with
 * AddButton, and reports title, size and icon to the workspace through GetSmartPartInfo. Callers
 * refill the list with ShowItems; opening the selection raises ItemOpened with empty arguments, so
 * handlers read SelectedItem themselves.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;

namespace FlowVision.Infrastructure.Interface
{
    /// <summary>
    /// A module's list window: its items, with a button bar above them. Opening an item (double
    /// click or Enter) raises ItemOpened.
    /// </summary>
    [SmartPart]
    public class DockableWindow : UserControl, ISmartPartInfoProvider
    {
        private readonly ToolStrip buttons = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow };
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly string title;
        private readonly Image icon;

        public DockableWindow(string title, Image icon)
        {
            this.title = title;
            this.icon = icon;
            Size = new Size(260, 320);
            // The fill list is added before the strip, which docks at the top by default, so the
            // layout gives the list only the space below the strip.
            Controls.Add(list);
            Controls.Add(buttons);
            list.DoubleClick += (s, e) => OpenSelected();
            list.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) OpenSelected(); };
        }

        public event EventHandler<EventArgs> ItemOpened;

        public object SelectedItem
        {
            get { return list.SelectedItem; }
            set { list.SelectedItem = value; }
        }

        public ToolStripItemCollection Buttons => buttons.Items;

        public void AddButton(string text, Image image, Action action)
        {
            buttons.Items.Add(new ToolStripButton(text, image, (s, e) => action())
            {
                DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText
            });
        }

        /// <summary>
        /// Shows the items again, keeping the selection, and redraws their text.
        /// </summary>
        public void ShowItems(IEnumerable items)
        {
            var selected = list.SelectedItem;
            list.BeginUpdate();
            // Clearing and adding again makes the list call each item's ToString anew, which is
            // how changed labels appear.
            list.Items.Clear();
            list.Items.AddRange(items.Cast<object>().ToArray());
            // Contains uses Equals, so the selection survives only when the same or an equal item
            // is among the new ones.
            if (selected != null && list.Items.Contains(selected))
                list.SelectedItem = selected;
            list.EndUpdate();
        }

        public void OpenSelected()
        {
            // Enter or a double click with nothing selected does nothing.
            if (list.SelectedItem != null)
                ItemOpened?.Invoke(this, EventArgs.Empty);
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // The image is scaled to 16 by 16 and a new icon is built on each call.
            return new WindowSmartPartInfo
            {
                Title = title, Description = title, Width = Width, Height = Height,
                Icon = icon == null ? null : Icon.FromHandle(new Bitmap(icon, 16, 16).GetHicon())
            };
        }
    }
}
