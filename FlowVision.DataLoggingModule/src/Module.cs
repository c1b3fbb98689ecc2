/*
 * When the composite UI loads this module, it creates a child work item under the injected root
 * work item and immediately runs that work item's ModuleController, which sets up the log list
 * window.
 */
using Cyvira.Infrastructure;
using FlowVision.DataLoggingModule.Properties;
using FlowVision.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;

namespace FlowVision.DataLoggingModule
{
    public class Module : ModuleInit
    {
        private readonly WorkItem _rootWorkItem;

        [InjectionConstructor]
        public Module([ServiceDependency] WorkItem rootWorkItem)
        {
            _rootWorkItem = rootWorkItem;
        }

        public override void Load()
        {
            base.Load();

            _rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>().Controller.Run();
        }
    }
}
