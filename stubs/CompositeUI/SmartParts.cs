// A stand-in for the Composite UI Application Block's smart parts, Windows Forms workspace and
// event data, used here because the original library cannot be had; written from the calls in
// modules 006-009.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    /// <summary>Marks a view class; metadata only.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SmartPartAttribute : Attribute { }

    public interface ISmartPartInfo
    {
        string Title { get; set; }
        string Description { get; set; }
    }

    public class SmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A smart part that describes how it wants to be shown.</summary>
    public interface ISmartPartInfoProvider
    {
        ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType);
    }

    public interface IWorkspace
    {
        void Show(object smartPart);
        void Show(object smartPart, ISmartPartInfo smartPartInfo);
        void Close(object smartPart);
    }
}

namespace Microsoft.Practices.CompositeUI.WinForms
{
    public class WindowSmartPartInfo : SmartPartInfo
    {
        /// <summary>Client size of the window; 0 keeps the part's own size.</summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public Icon Icon { get; set; }
    }

    /// <summary>Shows each smart part (a Control) in its own Form.</summary>
    public class WindowWorkspace : IWorkspace
    {
        private readonly Form _owner;
        private readonly Dictionary<Control, Form> _windows = new Dictionary<Control, Form>();

        public WindowWorkspace() { }

        /// <summary>The windows are owned by this form (null: none).</summary>
        public WindowWorkspace(Form owner) { _owner = owner; }

        public void Show(object smartPart) => Show(smartPart, null);

        /// <summary>Activates the part's window when it is shown already; else opens one, sized and
        /// titled by the given info or, when none, the part's own WindowSmartPartInfo, which is
        /// asked for before the part is put in the window.</summary>
        public void Show(object smartPart, ISmartPartInfo smartPartInfo)
        {
            var part = (Control)smartPart;
            if (_windows.TryGetValue(part, out var open))
            {
                open.Activate();
                return;
            }
            var info = smartPartInfo ?? (part as ISmartPartInfoProvider)?.GetSmartPartInfo(typeof(WindowSmartPartInfo));
            var window = info as WindowSmartPartInfo;
            var form = new Form { Text = info?.Title ?? "" };
            if (window?.Icon != null) form.Icon = window.Icon;
            form.ClientSize = window != null && window.Width > 0 && window.Height > 0
                ? new Size(window.Width, window.Height) : part.Size;
            part.Dock = DockStyle.Fill;
            form.Controls.Add(part);
            _windows.Add(part, form);
            form.FormClosed += (s, e) =>
            {
                if (_windows.Remove(part)) part.Dispose();
            };
            part.Disposed += (s, e) =>
            {
                if (_windows.TryGetValue(part, out var f) && _windows.Remove(part)) f.Close();
            };
            if (_owner != null) form.Show(_owner);
            else form.Show();
        }

        /// <summary>Closes the part's window, which disposes the part.</summary>
        public void Close(object smartPart)
        {
            if (smartPart is Control part && _windows.TryGetValue(part, out var form)) form.Close();
        }
    }
}

namespace Microsoft.Practices.CompositeUI.Utility
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data) { Data = data; }

        public T Data { get; }
    }
}
