/*
 * Shows the shared terminal list from ViewItemFactory and keeps it matched to the communication
 * provider factory. On refresh, terminals without a provider are rebound by id, each unclaimed
 * provider becomes a new terminal, and terminals still without one are dropped. Each terminal's
 * "IsOnline" change triggers a list refresh. Selecting or adding a terminal opens a work item in
 * "MainWorkspace", and removing one tears down its devices, work item and provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule.Properties;
using FlowVision.TerminalModule.WorkItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;

namespace FlowVision.TerminalModule {
    public class ModuleController : BasicModuleController<Terminal> {

        /// <summary>
        /// Reads and changes the factory's list in place, so other users of ViewItemFactory see
        /// every add and remove; assignments are ignored.
        /// </summary>
        public override List<Terminal> Items { 
			get { return ViewItemFactory.Factory.Terminals; }
			protected set { } 
		}
		
		public ModuleController()
			: base("Terminals", "TerminalModule") {

			WindowTitle = "Terminals";
			WindowIcon = Resources.terminal;
				WindowId = new Guid("12db43f6-74f8-4514-bdd4-53ef163c0177");
				CanModify = false;
			}

        public override void Run() {
            // Subscribes the terminals present at Run; CreateAndPopulateItems hooks up the ones it
            // adds later and unhooks the ones it removes.
            Items.ForEach(t => t.PropertyChanged += Terminal_PropertyChanged);

            base.Run();
        }

        private void Terminal_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == "IsOnline") {
                OnItemsRefreshing();
            }
        }

		/// <summary>
		/// Reuses the terminal's work item, keyed by its WorkItemIdentifier, so selecting the same
		/// terminal twice shows one work item.
		/// </summary>
		protected override void OnItemSelected(Terminal item) {
			var terminalWorkItem = WorkItem.Items.Get<TerminalWorkItem>(item.WorkItemIdentifier);

			if (terminalWorkItem == null) {
				terminalWorkItem = WorkItem.Items.AddNew<TerminalWorkItem>(item.WorkItemIdentifier);
			}

			terminalWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], item.WorkItemIdentifier);
		}

		/// <summary>
		/// Terminating the old "NewTerminal" work item first means at most one new-terminal window
		/// exists at a time.
		/// </summary>
		protected override void OnItemAdding() {
            var newTerminalWorkItem = WorkItem.Items.Get<NewTerminalWorkItem>("NewTerminal");

			if (newTerminalWorkItem != null) {
				newTerminalWorkItem.Terminate();
			}

			newTerminalWorkItem = WorkItem.Items.AddNew<NewTerminalWorkItem>("NewTerminal");

            newTerminalWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], null);
		}

		protected override void OnItemRemoving(Terminal item) {
            var providerFactory = WorkItem.RootWorkItem.Items.Get<ICommunicationProviderFactory>("CommunicationProviderFactory");

            // The port's devices and console go first, or their polling would open it again; a
            // provider left in the factory would come back as a terminal on the next refresh.
            var devices = ViewItemFactory.Factory.DeviceFactory;
            // Devices match by port name: a device with COMPort 3 matches a provider named "COM3".
            // A terminal with no provider matches only devices whose port text is null.
            devices.Devices.Where(d => "COM" + d.COMPort == item.CommunicationProvider?.Name).ToList().ForEach(devices.RemoveDevice);
            // Drops each view wrapper whose internal device the factory no longer holds.
            ViewItemFactory.Factory.Devices.RemoveAll(w => !devices.Devices.Contains(w.InternalDevice));
            WorkItem.Items.Get<TerminalWorkItem>(item.WorkItemIdentifier)?.Terminate();
            providerFactory.RemoveProvider(item.CommunicationProvider);
            item.PropertyChanged -= Terminal_PropertyChanged;

            base.OnItemRemoving(item);
		}

		protected override void CreateAndPopulateItems() {
			try {
                ICommunicationProviderFactory providerFactory = WorkItem.RootWorkItem.Items.Get<ICommunicationProviderFactory>("CommunicationProviderFactory");

                // Attempt to add provider to any terminals that lost communication due to closing of the port.
                foreach (var t in Items.Where(t => t.CommunicationProvider == null)) {
                    // One terminal's failure is logged and skipped, so the rest still get rebound.
                    try {
                        t.SetCommunicationProvider(providerFactory.GetProviderById(t.CommunicationProviderId));
                    }
                    catch(Exception e) { DebugLogger.Log("Failed to bind communication providers to terminals:", e); }
                }

				foreach (var p in providerFactory.Providers.Where(p => !Items.Any(i => i.CommunicationProvider == p))) {
					var terminal = new Terminal(p);
					terminal.PropertyChanged += Terminal_PropertyChanged;
					Items.Add(terminal);
				}

            // Terminals that still lack a provider after rebinding are unsubscribed and removed,
            // so they vanish from the list.
            Items.Where(t => t.CommunicationProvider == null).ToList().ForEach(r => { r.PropertyChanged -= Terminal_PropertyChanged; Items.Remove(r); });
            }
            catch (Exception e) {
                throw new Exception("Unable to refresh terminals.", e);
            }
		}
	}
}
