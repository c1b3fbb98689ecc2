/*
 * Builds the application around a root work item. The constructor sets up error reporting, the
 * provider and device factories, and registers them under fixed names. It then loads the saved
 * devices, starts polling, loads the lists and finally the modules. Closing saves first, then
 * terminates the work items, then removes devices and providers. ShowStatus, ShowError and OnUi
 * let other threads reach the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyvira.Devices;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Exceptions;
using Cyvira.Infrastructure.Storage;
using Cyvira.Logging;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.WinForms;

namespace FlowVision.Shell
{
    /// <summary>
    /// The main window: the modules' lists side by side, a status line, and the root work item
    /// that holds what the modules share.
    /// </summary>
    public class ShellForm : Form
    {
        /// <summary>
        /// The modules, loaded in this order.
        /// </summary>
        private static readonly Action<WorkItem>[] Modules =
        {
            root => root.LoadModule<TerminalModule.Module>(),
            root => root.LoadModule<ChartingModule.Module>(),
            root => root.LoadModule<DataLoggingModule.Module>(),
            root => root.LoadModule<ScriptingModule.Module>(),
        };

        private const string DevicesFile = "Devices.xml";

        private const string LogsFile = "Logs.xml";

        /// <summary>
        /// All saved files are read and written through this store, relative to the data directory.
        /// </summary>
        private readonly IFileStore store;
        private readonly LowLevelDeviceCommunicationProviderFactory providers;
        private readonly DeviceFactory devices;
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();

        public WorkItem RootWorkItem { get; } = new WorkItem();

        /// <summary>
        /// Everything after the licence check: builds the main window from the data directory's
        /// saved devices and lists, and loads the modules.
        /// </summary>
        public static ShellForm Start(string dataDirectory)
        {
            return new ShellForm(dataDirectory);
        }

        private ShellForm(string dataDirectory)
        {
            Text = "FlowVision";
            ClientSize = new Size(1080, 480);
            var dock = new DockWorkspace();
            Controls.Add(dock);
            Controls.Add(new StatusStrip { Items = { status } });

            store = new StandardFileStore(dataDirectory);
            DebugLogger.SetLocation(Path.Combine(dataDirectory, "debug.log"));
            var logger = new ExceptionLogger("errors.txt", Application.ProductVersion, store);
            // Set before any loading, so load errors below already reach ShowError.
            ExceptionViewer.GlobalExceptionViewer = new ExceptionViewer(logger, ShowError);

            providers = new LowLevelDeviceCommunicationProviderFactory(false);
            devices = new DeviceFactory(providers, new StaticUnitProvider().GetUnits());
            devices.OnStatusChange += (s, e) => ShowStatus(e.Data);
            ViewItemFactory.Factory.DeviceFactory = devices;
            // The same factory is registered under two names, so lookups by either name get the
            // one instance.
            RootWorkItem.Items.Add(providers, "CommunicationProviderFactory");
            RootWorkItem.Items.Add(providers, "COMPortFactory");
            RootWorkItem.Items.Add(devices, "DeviceFactory");
            RootWorkItem.Items.Add(logger, "ExceptionLogger");
            RootWorkItem.Workspaces.Add(new WindowWorkspace(this), "MainWorkspace");
            RootWorkItem.Workspaces.Add(dock, "DockWorkspace");

            // The device list is shared and static, so it is cleared to hold only what this load
            // brings.
            ViewItemFactory.Factory.Devices.Clear();
            try
            {
                devices.LoadDevices(store, DevicesFile);
            }
            catch (Exception ex)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to load the saved devices.", ex);
            }
            // Wrappers are built from whatever devices did load, even after a failed load.
            ViewItemFactory.Factory.Devices.AddRange(devices.Devices.Select(d => new DeviceWrapper(d)));
            devices.StartPollingDevices();
            LoadLists();
            // Built after the devices are loaded: its constructor marks the ports open now as
            // searched, so only ports added later are scanned.
            RootWorkItem.Items.Add(new DeviceFinder(this, devices, providers), "DeviceFinder");

            // The modules come last, after everything they share is registered.
            foreach (var load in Modules)
                load(RootWorkItem);
        }

        /// <summary>
        /// The kept lists, loaded after the devices (which they name) and before the modules.
        /// </summary>
        private void LoadLists()
        {
            Load(ViewItemFactory.Factory.Terminals, "Terminals.xml");
            Load(ViewItemFactory.Factory.Charts, "Charts.xml");
            // Logs are read by hand, not through Load, because each one must first find its
            // devices.
            ViewItemFactory.Factory.Logs.Clear();
            try
            {
                // Each log finds its devices among the loaded ones; one it cannot is kept all the same.
                foreach (var log in store.Deserialize<LogCollection>(LogsFile))
                {
                    try
                    {
                        log.Rebuild(devices);
                    }
                    catch (Exception ex)
                    {
                        // Only logged, not shown, so one bad log brings no dialog of its own.
                        ExceptionViewer.GlobalExceptionViewer.Log("Unable to find the devices of log " + log.Label + ".", ex);
                    }
                    ViewItemFactory.Factory.Logs.Add(new LogWrapper(log));
                }
            }
            catch (Exception ex)
            {
                // If the file itself fails partway, logs added before the failure stay in the
                // list.
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to load " + LogsFile + ".", ex);
            }
            Load(ViewItemFactory.Factory.Scripts, "Scripts.xml");
            // Scripts are rebuilt against both logs and devices, so they must load after both.
            ViewItemFactory.Factory.Scripts.ForEach(s => s.Rebuild(ViewItemFactory.Factory.Logs, devices.Devices));
        }

        private void SaveLists()
        {
            store.Serialize("Terminals.xml", ViewItemFactory.Factory.Terminals);
            store.Serialize("Charts.xml", ViewItemFactory.Factory.Charts);
            // The logs are saved unwrapped as a LogCollection, the same type LoadLists reads back.
            var logs = new LogCollection();
            logs.AddRange(ViewItemFactory.Factory.Logs.Select(l => l.Log));
            store.Serialize(LogsFile, logs);
            store.Serialize("Scripts.xml", ViewItemFactory.Factory.Scripts);
        }

        private void Load<T>(List<T> list, string fileName)
        {
            // Cleared first: a file that fails to read leaves the list empty and shows the error.
            list.Clear();
            try
            {
                list.AddRange(store.Deserialize<List<T>>(fileName));
            }
            catch (Exception ex)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to load " + fileName + ".", ex);
            }
        }

        /// <summary>
        /// Saves the devices and lists, ends the work items (logs stop), then stops polling and
        /// closes the ports.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // If saving the devices throws, SaveLists is skipped and nothing else is saved.
                devices.SaveDevices(store, DevicesFile);
                SaveLists();
            }
            catch (Exception ex)
            {
                ExceptionViewer.GlobalExceptionViewer.Show("Unable to save.", ex);
            }
            RootWorkItem.Terminate();
            // ToList takes a copy, because RemoveDevice changes the collection being walked.
            devices.Devices.ToList().ForEach(devices.RemoveDevice);
            providers.Providers.ToList().ForEach(providers.RemoveProvider);
            base.OnFormClosed(e);
        }

        public void ShowStatus(string text)
        {
            // Goes through OnUi so that background work, such as the device search, can set the
            // status.
            OnUi(() => status.Text = text);
        }

        private void ShowError(ExceptionDisplayData error)
        {
            OnUi(() => MessageBox.Show(error.SimpleMessage.Trim(), "FlowVision", MessageBoxButtons.OK, MessageBoxIcon.Error));
        }

        /// <summary>
        /// Runs the action on the window's thread: now when called there, else queued. Nothing
        /// runs once the window is gone.
        /// </summary>
        public void OnUi(Action action)
        {
            try
            {
                // The window can still close between this check and BeginInvoke. The
                // InvalidOperationException that follows is caught and logged below instead of
                // thrown.
                if (IsDisposed)
                    return;
                if (InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
            catch (InvalidOperationException ex)
            {
                DebugLogger.Log("The window is gone:", ex);
            }
        }
    }
}
