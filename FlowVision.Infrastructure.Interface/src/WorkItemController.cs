using System;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;

namespace FlowVision.Infrastructure.Interface
{
    /// <summary>
    /// The logic of a work item; built inside it by ControlledWorkItem.
    /// </summary>
    public class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public virtual void Run()
        {
        }
    }

    /// <summary>
    /// A work item that builds its controller when it is built.
    /// </summary>
    public class ControlledWorkItem<TController> : WorkItem
    {
        public TController Controller { get; private set; }

        protected override void OnBuiltUp()
        {
            base.OnBuiltUp();
            Controller = Items.AddNew<TController>();
        }
    }

    /// <summary>
    /// Base of the views' presenters: the view is handed in by the view itself.
    /// </summary>
    public abstract class Presenter<TView> : IDisposable
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public TView View { get; set; }

        public virtual void OnViewReady()
        {
        }

        /// <summary>
        /// Closes the window that holds the view.
        /// </summary>
        protected void CloseView()
        {
            var form = (View as Control)?.FindForm();
            if (form != null && !form.IsDisposed && !form.Disposing)
                form.Close();
        }

        public virtual void Dispose()
        {
        }
    }
}
