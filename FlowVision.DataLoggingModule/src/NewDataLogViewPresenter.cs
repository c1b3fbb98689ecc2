/*
 * Keeps one log being created or edited and saves it into the shared log list. GetLog,
 * GetSmartPartInfo and SaveLog each look up the log whose WorkItemIdentifier matches the work
 * item's "LogName" state entry, and they cache the first match in DataLog. SaveLog adds the given
 * log only when that lookup finds nothing. It then raises the global "RefreshItems" event and
 * closes both the view and its owner form.
 */
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FlowVision.DataLoggingModule.Properties;
using FlowVision.Infrastructure.Interface;
using FlowVision.Infrastructure.Interface.ViewItems;

namespace FlowVision.DataLoggingModule
{
	/// <summary>
	/// ToString returns Desc, so list controls show the description while LogType holds the chosen
	/// value.
	/// </summary>
	public class TypeCombo
	{
		public string Desc { get; set; }
		public PredefinedLogType LogType { get; set; }

		public TypeCombo(PredefinedLogType logType, string desc)
		{
			LogType = logType;
			Desc = desc;
		}

		public override string ToString()
		{
			return Desc;
		}
	}

	public class NewDataLogViewPresenter : Presenter<INewDataLogView>
	{
		private LogWrapper DataLog { get; set; }

		[EventPublication("RefreshItems", PublicationScope.Global)]
		public event EventHandler<DataEventArgs<string>> LogAdded;

		public List<DeviceWrapper> GetDeviceList()
		{
			return ViewItemFactory.Factory.Devices.ToList();
		}

		public LogWrapper GetLog()
		{
			// A failed lookup leaves DataLog null, so every later call searches again until a
			// match appears.
			if (DataLog == null && WorkItem != null)
			{
				DataLog = ViewItemFactory.Factory.Logs.FirstOrDefault(d => d.WorkItemIdentifier == WorkItem.State["LogName"].ToString());
			}

			return DataLog;
		}

		internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
		{
			if (DataLog == null && WorkItem != null)
			{
				DataLog = ViewItemFactory.Factory.Logs.FirstOrDefault(d => d.WorkItemIdentifier == WorkItem.State["LogName"].ToString());
			}

			// Only WindowSmartPartInfo gets the fixed 630 by 640 size and the log icon. Other
			// types are built through their parameterless constructor and get just a title and
			// description.
			if (smartPartInfoType == typeof (WindowSmartPartInfo))
			{
				WindowSmartPartInfo info = new WindowSmartPartInfo
				                           	{
				                           		Title = "New Log",
				                           		Description = "New Log",
				                           		Width = 630,
				                           		Height = 640,
                                                Icon = Resources.log_icon
                                            };

				return info;
			}

			ISmartPartInfo spInfo = (ISmartPartInfo) Activator.CreateInstance(smartPartInfoType);
			spInfo.Title = "New Log";
			spInfo.Description = "New Log";

			return spInfo;
		}

		public void SaveLog(LogWrapper log, Form owner)
		{
			if (DataLog == null && WorkItem != null)
			{
				DataLog = ViewItemFactory.Factory.Logs.FirstOrDefault(d => d.WorkItemIdentifier == WorkItem.State["LogName"].ToString());
			}

			// When a log already matches LogName, nothing is added, so saving an existing log
			// never inserts a second copy.
			if (DataLog == null)
			{  
				ViewItemFactory.Factory.Logs.Add(log);
			}

			if (LogAdded != null)
			{
				// Subscribers in every scope receive RefreshItems with an empty string payload.
				LogAdded(this, new DataEventArgs<string>(""));
			}

			CloseView();

			// The owner form is optional, and a null owner skips this close.
			if (owner != null)
			{
				owner.Close();
			}
		}
	}
}
