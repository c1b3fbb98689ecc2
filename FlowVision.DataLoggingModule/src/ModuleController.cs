/*
 * Drives the log list window over the log collection that the view item factory holds. Run adds
 * Start/Stop and Open File/Folder buttons, attaches the error handler to each log and tells each
 * log the application started. Logging is toggled by the Start/Stop button or by selecting an
 * item. Both paths attach Item_OnError before starting and detach it after stopping. An error on a
 * running log stops that log, records the error and shows a message. Terminating the work item
 * stops every log before the base teardown runs.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Exceptions;
using FlowVision.DataLoggingModule.Properties;
using System.Collections.Generic;
using Cyvira.Devices;
using Cyvira.Devices.Common.Events;
using FlowVision.DataLoggingModule.WorkItems;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;
using Cyvira.Logging;
using System.ComponentModel;
using Microsoft.Practices.CompositeUI.Collections;

namespace FlowVision.DataLoggingModule
{
    public class ModuleController : BasicModuleController<LogWrapper>
    {
        /// <summary>
        /// Status labels, each tagged with its LogWrapper so Item_StoppedLogging can find the label
        /// that belongs to a log.
        /// </summary>
        private readonly List<ToolStripStatusLabel> LoggingMenu = new List<ToolStripStatusLabel>();

        public ModuleController()
            : base("Logs", "Logs")
        {
            WindowTitle = "Logs";
            WindowIcon = Resources.log;
            // A constant GUID, so the window gets the same id on every run.
            WindowId = Guid.Parse("7c313167-9143-46af-bf41-d10f73242dd7");
        }

        /// <summary>
        /// Always returns the factory's list, and the setter discards any assignment, so reads and
        /// writes of Items all go to that one shared list.
        /// </summary>
        public override List<LogWrapper> Items
        {
            get { return ViewItemFactory.Factory.Logs; }
            protected set { }
        }

        public override void Run()
        {
            base.Run();

            // Toggles the selected log, and does nothing when no row is selected. The handler is
            // attached before StartLogging and detached only after StopLogging, so it is in place
            // for the whole time the log runs.
            DockableWindow.AddButton("Start/Stop", Resources.clock, () =>
            {
                if (DockableWindow.SelectedItem != null)
                {
                    try
                    {
                        var log = (LogWrapper)DockableWindow.SelectedItem;
                        if (log.IsLogging)
                        {
                            log.StopLogging();
                            log.OnError -= Item_OnError;
                        }
                        else
                        {
                            log.OnError += Item_OnError;
                            log.StartLogging();
                        }
                        // Redraws the list so the row shows the log's new logging state.
                        OnItemsRefreshing();
                    }
                    catch (Exception ex)
                    {
                        ExceptionViewer.GlobalExceptionViewer.Show(ex);
                        DebugLogger.Log("Failed to start/stop the data logger:", ex);
                    }
                }
            });

            // File-system logs open their LogToDirectory path and Access logs open their database
            // FilePath, each passed to Process.Start. Any other log type does nothing.
            DockableWindow.AddButton("Open File/Folder", Resources.folder, () =>
            {
                if (DockableWindow.SelectedItem != null)
                {
                    try
                    {
                        var log = (LogWrapper)DockableWindow.SelectedItem;

                        if (log.LogType == PredefinedLogType.MultiFileSystem || log.LogType == PredefinedLogType.SingleFileSystem)
                        {
                            var textLog = log.Log as TextFileLog;
                            // The as casts mean a log object of an unexpected type is skipped
                            // silently rather than throwing.
                            if (textLog != null)
                            {
                                var process = new Process { StartInfo = { FileName = textLog.LogToDirectory } };
                                process.Start();
                            }
                        }
                        else if (log.LogType == PredefinedLogType.Access)
                        {
                            var sinkedLog = log.Log as SinkedLog;
                            if (sinkedLog != null)
                            {
                                var accessSink = sinkedLog.DataSink as AccessDataSink;
                                if (accessSink != null)
                                {
                                    var process = new Process { StartInfo = { FileName = accessSink.FilePath } };
                                    process.Start();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionViewer.GlobalExceptionViewer.Show("Unable to open log folder.", ex);
                        DebugLogger.Log("Failed to open log folder:", ex);
                    }
                }
            });

            // A failure in one log is reported and logged, and the loop goes on, so the remaining
            // logs still get their handler and ApplicationStarted call.
            foreach (var item in Items)
            {
                try
                {
                    item.OnError += Item_OnError;
                    item.ApplicationStarted();
                }
                catch (Exception ex)
                {
                    ExceptionViewer.GlobalExceptionViewer.Show("Unable to start logging.", ex);
                    DebugLogger.Log("Failed to start logs:", ex);
                }
            }
        }

        protected override void CreateAndPopulateItems()
        {
            // Refresh the view whenever a log's online or logging state changes, logs added since
            // the last refresh included.
            Items.ForEach(i => { i.PropertyChanged -= OnPropertyChanged; i.PropertyChanged += OnPropertyChanged; });

            // The -= then += pair above leaves every log with exactly one OnPropertyChanged
            // handler however often this runs, and it is done before the base populates the view.
            base.CreateAndPopulateItems();
        }

        protected override void OnItemAdding()
        {
            // A single add dialog, stored under "NewLog", is reused if it already exists instead
            // of creating a second one.
            var logWorkItem = WorkItem.Items.Get<NewDataLogWorkItem>("NewLog");
            if (logWorkItem == null)
                logWorkItem = WorkItem.Items.AddNew<NewDataLogWorkItem>("NewLog");

            logWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], null);
        }

        protected override void OnItemEditing(LogWrapper item)
        {
            // A running log cannot be edited. The user is told, and no dialog opens.
            if (item.IsLogging)
            {
                MessageBox.Show("Cannot edit log while its running! Stop the log and try again.");
                return;
            }

            // Edit dialogs are keyed by log name, so each name gets its own reusable dialog. The
            // log is passed to Show, where the add path passes null.
            var logWorkItem = WorkItem.Items.Get<NewDataLogWorkItem>("EditLog-" + item.Name);
            if (logWorkItem == null)
                logWorkItem = WorkItem.Items.AddNew<NewDataLogWorkItem>("EditLog-" + item.Name);

            logWorkItem.Show(WorkItem.Workspaces["MainWorkspace"], item);
        }

        protected override void OnItemRemoving(LogWrapper item)
        {
            // The log is stopped before the base removes it, so a removed log does not keep
            // writing.
            item.StopLogging();
            base.OnItemRemoving(item);
        }

        /// <summary>
        /// Does the same toggle as the Start/Stop button, but reports failures in a message box
        /// instead of the exception viewer.
        /// </summary>
        protected override void OnItemSelected(LogWrapper item)
        {
            try
            {
                if (item.IsLogging)
                {
                    item.StopLogging();
                    item.OnError -= Item_OnError;
                }
                else
                {
                    item.OnError += Item_OnError;
                    item.StartLogging();
                }
                OnItemsRefreshing();
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error logging. " + ex.Message, "Logging Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DebugLogger.Log("Failed to open log:", ex);
            }
        }

        /// <summary>
        /// Removes the first label tagged with the sender. Returning right after Remove stops the
        /// foreach from continuing over a list it has just changed, which would throw. The refresh
        /// below runs only when no label matched.
        /// </summary>
        private void Item_StoppedLogging(object sender, EventArgs<string> e)
        {
            foreach (var label in LoggingMenu)
            {
                if (((LogWrapper)label.Tag) == ((LogWrapper)sender))
                {
                    LoggingMenu.Remove(label);
                    return;
                }
            }

            OnItemsRefreshing();
        }

        private void Item_StartedLogging(object sender, EventArgs<string> e)
        {
            // The label text is "Logging " followed by the event's string. Tag holds the sender as
            // a LogWrapper, or null if it is some other type.
            var label = new ToolStripStatusLabel("Logging " + e.Data) { Tag = (sender as LogWrapper) };
            LoggingMenu.Add(label);

            OnItemsRefreshing();
        }

        private void Item_OnError(object sender, EventArgs<Exception> e)
        {
            // Errors reported after the log has already stopped are ignored, so later errors from
            // a stopped log produce no further stop or message.
            if (!((LogWrapper)sender).IsLogging)
                return;

            ((LogWrapper)sender).StopLogging();            
            // ExceptionLogger may be unset, in which case the error is only shown and written to
            // the debug log.
            if (ExceptionLogger != null)
                ExceptionLogger.LogException(e.Data);
            // Shown on the list window's thread: this is the devices' polling thread, which the
            // other logs still need while the message is open.
            DockableWindow.BeginInvoke((Action)(() => MessageBox.Show("There was an error logging. " + e.Data.Message, "Logging Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
            // The debug log entry is written on the calling thread right away, without waiting for
            // the queued message box.
            DebugLogger.Log("Log error occurred:", e.Data);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to IsOnline or IsLogging cause a refresh. All other property changes
            // are ignored.
            if(e.PropertyName == "IsOnline" || e.PropertyName == "IsLogging")
                OnItemsRefreshing();
        }

        protected override void OnWorkItemTerminating()
        {
            try
            {
                // Any exception from StopLogging propagates, which skips the remaining logs and
                // the base teardown.
                Items.ForEach(i => i.StopLogging());
            }
            catch
            {
                throw;
            }

            base.OnWorkItemTerminating();
        }
    }
}
