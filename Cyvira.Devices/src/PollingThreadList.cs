/*
 * Keeps one PollingThread per device plus one shared update thread. Add starts a device's loop at
 * once. StartPolling restarts every device loop and launches the update thread unless one is still
 * running. StopPolling clears the flags, so all loops end after their current pass. While
 * monitoring, the update thread copies the device list under CollectionMutex, calls FireDataEvents
 * on each device outside the lock, then sleeps for UpdateThrottleMS.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cyvira.Devices
{
	// Simple wrapper on a list with some functions to help manage polling start/stop/add/remove
	internal class PollingThreadList : List<PollingThread>
	{
		/// <summary>
		/// Guards changes to the list and every walk over it, the update thread's snapshot included.
		/// </summary>
		private readonly object CollectionMutex = new object();

		private Thread UpdateThread { get; set; }

		private bool IsMonitoring { get; set; }

		public int UpdateThrottleMS { get; set; }

		public bool IsAlive { get { lock (CollectionMutex) return this.Any(t => t.IsAlive); } }

		public void AbortAll()
		{
			if (UpdateThread != null && UpdateThread.IsAlive)
			{
				UpdateThread.Abort();
			}	
			lock (CollectionMutex)
			{
				this.ForEach(t => t.Abort());
			}
		}

		public void Add(IDeviceExtended device, int pollingThrottle)
		{
			PollingThread newThread = null;
			lock (CollectionMutex)
			{
				newThread = new PollingThread(device) { ThrottleMilliseconds = pollingThrottle };
				base.Add(newThread);
			}
			newThread.StartPolling();
		}

		public void Remove(IDeviceExtended device)
		{
			lock (CollectionMutex)
			{
				// Devices are matched by UniqueIdentifier; an untracked device is ignored, and the
				// removed thread exits after its current pass.
				var thread = this.FirstOrDefault(d => d.Device.UniqueIdentifier == device.UniqueIdentifier);
				if (thread != null)
				{
					thread.StopPolling();
					base.Remove(thread);
				}
			}
		}

		private void StartPolling(IDeviceExtended device)
		{
			// Reads the list without locking, so it is only called from inside the lock in the
			// public StartPolling.
			var thread = this.FirstOrDefault(d => d.Device.UniqueIdentifier == device.UniqueIdentifier);
			if (thread != null)
			{
				thread.StartPolling();
			}
		}

		public void StartPolling()
		{
			IsMonitoring = true;
			// The device threads are started each time, also when the update thread still runs.
			lock (CollectionMutex)
			{
				this.ForEach(d => StartPolling(d.Device));
			}
			// An update thread that is still running is kept, even one sleeping after StopPolling;
			// since IsMonitoring is true again, its loop carries on.
			if (UpdateThread != null && UpdateThread.ThreadState != ThreadState.Stopped)
				return;

			UpdateThread = new Thread(() =>
			{
				while (IsMonitoring)
				{
					var all = new List<IDeviceExtended>();
					lock (CollectionMutex)
					{
						// Copied so FireDataEvents runs without holding the lock, which lets Add
						// and Remove proceed meanwhile.
						all = this.Select(p => p.Device).ToList();
					}

					foreach (var device in all)
					{
						((DeviceExtended)device).FireDataEvents();
					}
					Thread.Sleep(UpdateThrottleMS);
				}
			});

			UpdateThread.Start();
			UpdateThread.IsBackground = true;
		}

		public void StopPolling()
		{
			IsMonitoring = false;
			lock (CollectionMutex)
			{
				this.ForEach(d => d.StopPolling());
			}
		}

	}
}
