using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule.Properties;
using FlowVision.TerminalModule.WorkItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.ObjectBuilder;

namespace FlowVision.TerminalModule {
	public class Module : ModuleInit {

		private readonly WorkItem _rootWorkItem;

		[InjectionConstructor]
		public Module([ServiceDependency] WorkItem rootWorkItem) {
			_rootWorkItem = rootWorkItem;
		}

		/// <summary>
		/// Creates the module's child work item with its ModuleController and runs it, which is
		/// what makes the terminal list appear.
		/// </summary>
		public override void Load() {
			base.Load();

			_rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>().Controller.Run();
		}
	}
}
