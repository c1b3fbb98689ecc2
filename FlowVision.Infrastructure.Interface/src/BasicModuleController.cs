using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Exceptions;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace FlowVision.Infrastructure.Interface
{
    /// <summary>
    /// The controller of a module that keeps a list of items: Run shows the list window with Add,
    /// Edit and Remove, and each action is handed to the module through the virtual methods.
    /// </summary>
    public class BasicModuleController<T> : WorkItemController where T : class
    {
        public BasicModuleController(string name, string moduleId)
        {
            Name = name;
            ModuleId = moduleId;
            Items = new List<T>();
        }

        public string Name { get; }

        public string ModuleId { get; }

        public virtual List<T> Items { get; protected set; }

        public string WindowTitle { get; set; }

        public Image WindowIcon { get; set; }

        public Guid WindowId { get; set; }

        /// <summary>
        /// False hides the Edit button.
        /// </summary>
        public bool CanModify { get; set; } = true;

        public DockableWindow DockableWindow { get; private set; }

        /// <summary>
        /// Set by the program; may be null.
        /// </summary>
        public ExceptionLogger ExceptionLogger { get; set; }

        /// <summary>
        /// Shows the module's list window in the program's "DockWorkspace" (else in
        /// "MainWorkspace") and fills it.
        /// </summary>
        public override void Run()
        {
            ExceptionLogger = ExceptionLogger ?? WorkItem.RootWorkItem.Items.Get<ExceptionLogger>("ExceptionLogger");
            WorkItem.Terminating += (s, e) => OnWorkItemTerminating();
            DockableWindow = new DockableWindow(WindowTitle ?? Name, WindowIcon) { Name = WindowId.ToString() };
            DockableWindow.AddButton("Add", null, () => Guard(OnItemAdding));
            if (CanModify)
                DockableWindow.AddButton("Edit", null, () => WithSelected(OnItemEditing));
            DockableWindow.AddButton("Remove", null, () => WithSelected(OnItemRemoving));
            DockableWindow.ItemOpened += (s, e) => WithSelected(OnItemSelected);
            (WorkItem.Workspaces["DockWorkspace"] ?? WorkItem.Workspaces["MainWorkspace"]).Show(DockableWindow);
            OnItemsRefreshing();
        }

        private void WithSelected(Action<T> action)
        {
            var item = DockableWindow.SelectedItem as T;
            if (item != null)
                Guard(() => action(item));
        }

        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                DebugLogger.Log(Name + " action failed:", ex);
                ExceptionViewer.GlobalExceptionViewer.Show(ex);
            }
        }

        protected virtual void OnItemSelected(T item)
        {
        }

        protected virtual void OnItemAdding()
        {
        }

        protected virtual void OnItemEditing(T item)
        {
        }

        /// <summary>
        /// Removes the item and shows the list again.
        /// </summary>
        protected virtual void OnItemRemoving(T item)
        {
            Items.Remove(item);
            OnItemsRefreshing();
        }

        protected virtual void CreateAndPopulateItems()
        {
        }

        protected virtual void OnWorkItemTerminating()
        {
        }

        [EventSubscription("RefreshItems")]
        public void OnRefreshItems(object sender, EventArgs e)
        {
            OnItemsRefreshing();
        }

        /// <summary>
        /// Builds the items again and redraws the list, on the list window's thread.
        /// </summary>
        protected void OnItemsRefreshing()
        {
            if (DockableWindow == null || DockableWindow.IsDisposed)
                return;
            if (DockableWindow.InvokeRequired)
            {
                DockableWindow.BeginInvoke((Action)OnItemsRefreshing);
                return;
            }
            Guard(() =>
            {
                CreateAndPopulateItems();
                DockableWindow.ShowItems(Items.ToArray());
            });
        }
    }
}
