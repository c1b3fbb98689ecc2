/*
 * Adds a scripting area to a Composite UI shell. On load, Module starts ModuleController inside a
 * controlled work item. The controller lists the shared script collection held by
 * ViewItemFactory.Factory and opens the new, edit and run windows as child work items cached under
 * string keys. It also imports and exports scripts as DataContract XML files. NewScriptWorkItem
 * records which script is being edited in its "ScriptName" state. NewScriptViewPresenter reads
 * that state to choose between editing and adding, then publishes RefreshItems so the list is
 * redrawn.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.ObjectBuilder;
using System.Windows.Forms;
using Cyvira.Scripting;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using FlowVision.ScriptingModule.Properties;
using Cyvira.Infrastructure.Exceptions;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Microsoft.Practices.CompositeUI.Collections;
using Cyvira.Logging;
using Cyvira.Infrastructure;
using Cyvira.Devices;

namespace FlowVision.ScriptingModule
{
    public class Module : ModuleInit
    {
        private readonly WorkItem _rootWorkItem;

        /// <summary>
        /// The root work item is supplied by the ObjectBuilder container through the service
        /// dependency, so the module needs no other setup before Load.
        /// </summary>
        [InjectionConstructor]
        public Module([ServiceDependency]WorkItem rootWorkItem)
        {
            _rootWorkItem = rootWorkItem;
        }

        public override void Load()
        {
            // The controller is created and run only after the base load, so the controller work
            // item becomes a child of the root work item that was injected.
            base.Load();

            // add controller work item to main work item controller
            _rootWorkItem.WorkItems.AddNew<ControlledWorkItem<ModuleController>>().Controller.Run();
        }
    }

    public class ModuleController : BasicModuleController<Script>
    {
        /// <summary>
        /// Items returns the factory's list itself, so Items.Add here and Scripts.Add in the
        /// presenter change the same collection; the empty setter makes any assignment by the base
        /// class do nothing.
        /// </summary>
        public override List<Script> Items
        {
            get { return ViewItemFactory.Factory.Scripts; }
            protected set { }
        }

        public ModuleController()
            : base("Scripts", "ScriptingModule")
        {
            WindowTitle = "Scripts";
            WindowIcon = Resources.scripts;
            WindowId = Guid.Parse("574787ae-8bdf-4778-b741-00199c64829b");
        }

        public override void Run()
        {
            try
            {
                // The Export and Import buttons are added after base.Run, and their lambdas call
                // back into this controller.
                base.Run();

                DockableWindow.AddButton("Export", null, () => ExportScript());
                DockableWindow.AddButton("Import", null, () => ImportScript());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Runs on each refresh, so scripts added later by import or the new-script window are
        // watched too.
        protected override void CreateAndPopulateItems()
        {
            // Removing the handler before adding it keeps one subscription per script, even though
            // this runs again for scripts it has already seen.
            Items.ForEach(i => { i.PropertyChanged -= ScriptPropertyChanged; i.PropertyChanged += ScriptPropertyChanged; });
        }

        private void ScriptPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of IsOnline redraws the list; other property changes on a script are
            // ignored here.
            if (e.PropertyName == "IsOnline")
                OnItemsRefreshing();
        }

        protected override void OnItemAdding()
        {
            try
            {
                // A single "NewScript" child work item is reused, being created only when Get
                // returns null; passing a null script makes the window start empty.
                var workItem = WorkItem.Items.Get<NewScriptWorkItem>("NewScript") ?? WorkItem.Items.AddNew<NewScriptWorkItem>("NewScript");
                workItem.Show(WorkItem.Workspaces["MainWorkspace"], null);
            }
            catch (Exception e)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to launch the script add window.", e);
                DebugLogger.Log("Failed to launch add-script view:", e);
            }
        }

        protected override void OnItemEditing(Script item)
        {
            // A running script cannot be edited, and no window is opened for it.
            if (item.IsRunning)
            {
                MessageBox.Show("Cannot edit script while its running! Stop the script and try again.");
                return;
            }
            try
            {
                // Edit windows are keyed by "Edit-" plus the name, so editing the same script
                // twice reuses one work item; OnItemRemoving disposes it under the same key.
                var workItem = WorkItem.Items.Get<NewScriptWorkItem>("Edit-" + item.Name) ?? WorkItem.Items.AddNew<NewScriptWorkItem>("Edit-" + item.Name);
                workItem.Show(WorkItem.Workspaces["MainWorkspace"], item);
            }
            catch (Exception e)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to launch the script edit window.", e);
                DebugLogger.Log("Failed to launch edit-script view:", e);
            }
        }

        protected override void OnItemSelected(Script item)
        {
            try
            {
                var workItem = WorkItem.Items.Get<ScriptWorkItem>(item.WorkItemIdentifier) ?? WorkItem.Items.AddNew<ScriptWorkItem>(item.WorkItemIdentifier);
                // Each selection stores a new ScriptExecutor in the state, replacing any earlier
                // one held by a reused work item.
                workItem.State["ScriptExecutor"] = new ScriptExecutor(item);
                workItem.Show(WorkItem.Workspaces["MainWorkspace"]);
            }
            catch (Exception e)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to launch the script execution window.", e);
                DebugLogger.Log("Failed to launch run-script view:", e);
            }
        }

        protected override void OnItemRemoving(Script item)
        {
            try
            {
                // The run and edit work items are disposed before the base removal; if either
                // dispose throws, base.OnItemRemoving is skipped and the script stays listed.
                var workItem = WorkItem.Items.Get<ScriptWorkItem>(item.WorkItemIdentifier);
                workItem?.Dispose();
                var editWorkItem = WorkItem.Items.Get<NewScriptWorkItem>("Edit-" + item.Name);
                editWorkItem?.Dispose();

                base.OnItemRemoving(item);
            }
            catch (Exception e)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to remove the script.", e);
                DebugLogger.Log("Failed to remove script:", e);
            }
        }

        private void ImportScript()
        {
            var ofd = new OpenFileDialog { Filter = "Exported Scripts (*.sxp)|*.sxp" };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                FileStream fs = null;
                try
                {
                    // A missing or locked file makes this throw, which the catch below reports;
                    // the finally block then disposes the stream.
                    fs = new FileStream(ofd.FileName, FileMode.Open);
                    var dcs = new DataContractSerializer(typeof(Script));
                    using (var reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                    {
                        // The script is added to the list after Rebuild, so if Rebuild throws,
                        // the list is left as it was.
                        var script = (Script)dcs.ReadObject(reader, true);
                        // Run and edit windows are keyed by the identifier, so a script with the
                        // identifier of a listed one is not added, as in the new-script window.
                        if (Items.Any(s => s.WorkItemIdentifier == script.WorkItemIdentifier))
                        {
                            MessageBox.Show("Script with same name already exists. Please rename or remove it and import again.");
                            // Returning from inside the try still runs the finally block, so the
                            // stream is closed on this path.
                            return;
                        }
                        // Rebuild is passed the factory's current logs and devices before the
                        // script joins the list.
                        script.Rebuild(ViewItemFactory.Factory.Logs, ViewItemFactory.Factory.DeviceFactory.Devices);
                        Items.Add(script);
                        // The refresh lets CreateAndPopulateItems attach the IsOnline handler to
                        // the imported script.
                        OnItemsRefreshing();
                    }
                }
                catch (Exception e)
                {
                    ExceptionViewer.GlobalExceptionViewer.Show("Unable to load the script.", e);
                    DebugLogger.Log("Failed to load script:", e);
                }
                finally
                {
                    fs?.Dispose();
                }
            }
        }

        private void ExportScript()
        {
            FileStream fs = null;
            try
            {
                // With nothing selected, export returns before any dialog is shown.
                if (DockableWindow.SelectedItem == null) return;
                var sfd = new SaveFileDialog { AddExtension = true, Filter = "Exported Scripts (*.sxp)|*.sxp", DefaultExt = "sxp" };
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // FileMode.Create overwrites an existing file of the same name.
                    fs = new FileStream(sfd.FileName, FileMode.Create);
                    var dcs = new DataContractSerializer(typeof(Script));
                    // The selected item is cast to Script, so a selected item of any other type
                    // throws and is reported by the catch.
                    dcs.WriteObject(fs, (Script)DockableWindow.SelectedItem);
                }
            }
            catch (Exception e)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to save the script.", e);
                DebugLogger.Log("Failed to save script:", e);
            }
            finally
            {
                fs?.Dispose();
            }
        }
    }

    /// <summary>
    /// Presenter for the New Script View. Responsible for converting UI events to an
    /// Object in the Model, and vice-versa. 
    /// </summary>
    public class NewScriptViewPresenter : Presenter<INewScriptView>
    {
        /// <summary>
        /// The event broker passes this to every subscriber of the "RefreshItems" topic.
        /// </summary>
        [EventPublication("RefreshItems")]
        public event EventHandler<Microsoft.Practices.CompositeUI.Utility.DataEventArgs<string>> RefreshItems;

        public Script Script { get; set; }

        /// <summary>
        /// The script is found once from the "ScriptName" state and then cached. When that name is
        /// empty, as for a new script, the lookup normally finds nothing and returns null, which
        /// means add mode.
        /// </summary>
        public Script GetTargetScript()
        {
            if (Script == null && WorkItem != null)
            {
                Script = ViewItemFactory.Factory.Scripts.FirstOrDefault(d => d.WorkItemIdentifier == WorkItem.State["ScriptName"].ToString());
            }

            return Script;
        }

        public ObservableCollection<ILog> GetLogs()
        {
            // Each call builds a new collection, so later changes to the factory's logs are not
            // reflected in one already returned.
            return new ObservableCollection<ILog>(ViewItemFactory.Factory.Logs.Select(l => l.Log));
        }

        public ObservableCollection<IDeviceExtended> GetDeviceList()
        {
            return new ObservableCollection<IDeviceExtended>(ViewItemFactory.Factory.Devices.Select(device => device.InternalDevice));
        }

        public void SaveScript(Script script, Form owner)
        {
            if (Script == null && WorkItem != null)
            {
                Script = ViewItemFactory.Factory.Scripts.FirstOrDefault(d => d.WorkItemIdentifier == WorkItem.State["ScriptName"].ToString());
            }

            // A null Script means add mode. A script whose identifier is already taken is refused,
            // and the window stays open so the user can rename it. In edit mode the argument is
            // not added again.
            if (Script == null)
            {
                if (ViewItemFactory.Factory.Scripts.Where(s => s.WorkItemIdentifier == script.WorkItemIdentifier).Any())
                {
                    MessageBox.Show("Script with same name already exists. Please select a different name.");
                    return;
                }
                ViewItemFactory.Factory.Scripts.Add(script);
            }
            // The empty string payload carries no data; subscribers only need to know that a
            // refresh is due.
            RefreshItems?.Invoke(this, new Microsoft.Practices.CompositeUI.Utility.DataEventArgs<string>(""));
            this.CloseView();
            owner?.Close();
        }

        public List<KeyValuePair<Assembly, Type>> GetScriptableObjects()
        {
            var list = new List<KeyValuePair<Assembly, Type>>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                System.Diagnostics.Debug.WriteLine(assembly.FullName);
                foreach (var type in assembly.GetTypes())
                {
                    // The interface is matched by its full name as a string, so a class qualifies
                    // whichever assembly declares that interface.
                    if (type.IsClass && type.GetInterface("FlowVision.Infrastructure.Interface.IScriptableObjects") != null)
                    {
                        list.Add(new KeyValuePair<Assembly, Type>(assembly, type));
                    }
                }
            }
            return list;
        }

        public IDevice FindDevice(string workItemIdentifier)
        {
            return null;
        }

        public List<KeyValuePair<string, string>> GetRegisteredObjects()
        {
            return null;
        }

        /// <summary>
        /// The title reads "Edit Script - " plus the name when a script was resolved, otherwise
        /// "New Script".
        /// </summary>
        internal Microsoft.Practices.CompositeUI.SmartParts.ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            if (Script == null && WorkItem != null)
            {
                Script = ViewItemFactory.Factory.Scripts.FirstOrDefault(d => d.WorkItemIdentifier == WorkItem.State["ScriptName"].ToString());
            }

            // A window part gets a fixed 555 by 630 size and the scripts icon. Any other info type
            // is created through Activator.CreateInstance and so needs a public parameterless
            // constructor.
            if (smartPartInfoType == typeof(Microsoft.Practices.CompositeUI.WinForms.WindowSmartPartInfo))
            {
                var info = new Microsoft.Practices.CompositeUI.WinForms.WindowSmartPartInfo
                {
                    Width = 555,
                    Height = 630,
                    Icon = Resources.scripts_icon
                };
                if (Script != null)
                {
                    info.Title = info.Description = "Edit Script - " + Script.Name;
                }
                else
                {
                    info.Title = info.Description = "New Script";
                }

                return info;
            }

            var Smartpartinfo = (Microsoft.Practices.CompositeUI.SmartParts.ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            if (Script != null)
            {
                Smartpartinfo.Title = Smartpartinfo.Description = "Edit Script - " + Script.Name;
            }
            else
            {
                Smartpartinfo.Title = Smartpartinfo.Description = "New Script";
            }

            return Smartpartinfo;
        }
    }

    public class NewScriptWorkItem : WorkItem
    {
        private NewScriptView _mainView;

        public void Show(Microsoft.Practices.CompositeUI.SmartParts.IWorkspace parentWorkspace, Script script)
        {
            // The identifier is stored before the view is shown so the presenter's lookup can find
            // it; a new script stores "", which puts the presenter in add mode.
            State["ScriptName"] = script == null ? "" : script.WorkItemIdentifier;
            _mainView = _mainView ?? Items.AddNew<NewScriptView>();
            // A closed form is disposed and cannot be shown again, so it is removed from Items and
            // replaced by a new view.
            if (_mainView.IsDisposed)
            {
                Items.Remove(_mainView);
                _mainView = Items.AddNew<NewScriptView>();
            }
            parentWorkspace.Show(_mainView);
        }
    }
}
