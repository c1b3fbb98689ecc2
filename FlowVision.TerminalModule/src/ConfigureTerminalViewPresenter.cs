/*
 * Backs the dialog that edits or creates a terminal by pulling services from the root work item:
 * the COM port factory for port choices and the communication provider factory when a provider is
 * saved. Saving raises the global "DataProvidersUpdated" and "RefreshItems" events so other
 * modules can reload. It then closes the view and the owning form. The window title and icon come
 * from the terminal resolved through the work item's "TerminalName" state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cyvira.Devices.CommunicationProviders;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.TerminalModule.Properties;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.WinForms;

namespace FlowVision.TerminalModule {
	public class ConfigureTerminalViewPresenter : Presenter<IConfigureTerminalView> {

		[EventPublication("DataProvidersUpdated", PublicationScope.Global)]
		public event EventHandler<DataEventArgs<string>> DataProviderUpdate;

		[EventPublication("RefreshItems", PublicationScope.Global)]
		public event EventHandler<DataEventArgs<string>> RefreshItems;

        public Terminal Terminal {
            get; set;
        }
        
        /// <summary>
        /// Lists the ports the root work item's "COMPortFactory" service reports, for the port
        /// picker.
        /// </summary>
        public IEnumerable<COMPort> GetCOMPorts() {
            var factory = WorkItem.RootWorkItem.Items.Get<ICOMPortFactory>("COMPortFactory");

			return factory.GetPorts();
		}
		
		/// <summary>
		/// True when the root work item holds any item under this name, whatever its type.
		/// </summary>
		public bool CheckProvider(string name) {
            return WorkItem.RootWorkItem.Items.Get(name) != null;
		}
		
		/// <summary>
		/// The port text has "COM" stripped before parsing, so "COM12" asks the factory for port 12
		/// at the given baud rate; text that leaves no integer makes int.Parse throw before any
		/// event fires. Both events carry an empty string, and the view closes before the owner
		/// form.
		/// </summary>
		public void SaveDataProvider(string comPort, int baudRate, Form owner) {
            var factory = WorkItem.RootWorkItem.Items.Get<ICommunicationProviderFactory>("CommunicationProviderFactory");

            var provider = factory.GetProvider(int.Parse(comPort.Replace("COM", "")), baudRate);
			
			if(DataProviderUpdate != null)
    			DataProviderUpdate(this, new DataEventArgs<string>(""));
				
			if (RefreshItems != null)
				RefreshItems(this, new DataEventArgs<string>(""));
			
			CloseView();
			
			if (owner != null) {
				owner.Close();
			}
		}
		
        /// <summary>
        /// Terminal is looked up once, by matching WorkItemIdentifier to the "TerminalName" state.
        /// A WindowSmartPartInfo gets a 400 by 400 window with the terminal icon. Any other type is
        /// built through its parameterless constructor and gets only the title and description.
        /// </summary>
        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType) {
            if(Terminal == null && WorkItem != null) {
                Terminal = ViewItemFactory.Factory.Terminals.FirstOrDefault(t => t.WorkItemIdentifier == WorkItem.State["TerminalName"].ToString());
            }

			if (smartPartInfoType == typeof(WindowSmartPartInfo)) {
                var windowPartInfo = new WindowSmartPartInfo() {
                    Width = 400, Height = 400,
                    Icon = Resources.terminal_icon,
                };

                if(Terminal != null) {
                    windowPartInfo.Description = windowPartInfo.Title = "Edit Terminal - " + Terminal.Name;
                }
                else {
                    windowPartInfo.Description = windowPartInfo.Title = "New Terminal";
                }

				return windowPartInfo;

			}

			ISmartPartInfo smartPart = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);

            if(Terminal != null) {
                smartPart.Description = smartPart.Title = "Edit Terminal - " + Terminal.Name;
            }
            else {
                smartPart.Description = smartPart.Title = "New Terminal";
            }

			return smartPart;
		}
		
		public void DoCloseView() {
			CloseView();
		}
		
		/// <summary>
		/// Terminates the whole work item rather than just closing the view as DoCloseView does.
		/// </summary>
		public void Cancel() {
			WorkItem.Terminate();
		}
	}
}
