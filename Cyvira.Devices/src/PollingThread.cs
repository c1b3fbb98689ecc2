using System.Threading;
using Cyvira.Infrastructure;

namespace Cyvira.Devices
{
	/// <summary>
	/// One background thread per device. Polls under a lock on the device so that other holders of
	/// that lock do not run at the same time as a poll.
	/// </summary>
	internal class PollingThread
	{
		public IDeviceExtended Device { get; private set; }

		public int ThrottleMilliseconds { get; set; }

		private bool IsMonitoring { get; set; }

		private Thread Thread { get; set; }

		private ThreadStart Loop { get; set; }

		public bool IsAlive => Thread != null && Thread.IsAlive;

		public PollingThread(IDeviceExtended device)
		{
			Device = device;
			IsMonitoring = false;

			Thread = new Thread(Loop = () =>
			{
				do
				{
					try
					{
						lock (Device)
						{
							Device.Poll();
						}
					}
					catch (System.Exception e )
					{
						DebugLogger.Log("Poll failed(" + Device?.DeviceIdentifier + "::"  + Device?.COMPort + "::" +  Device?.Baud + ")", e);
					}

					// Waits at least 10 ms, also after a failed poll, so a zero or negative throttle
					// or a poll that keeps failing cannot make the loop spin.
					Thread.Sleep(System.Math.Max(ThrottleMilliseconds, 10));
				}
				while (IsMonitoring);
			})
			{IsBackground = true, Name = Device.DeviceIdentifier + "@COM" + Device.COMPort};
		}

		public void StartPolling()
		{
			// A loop that has not ended yet simply goes on. A Thread cannot be restarted once it
			// finishes, so after StopPolling ends the loop a new thread runs it.
			IsMonitoring = true;
			if (!Thread.IsAlive)
			{
				if (Thread.ThreadState.HasFlag(ThreadState.Stopped))
					Thread = new Thread(Loop) {IsBackground = true, Name = Thread.Name};
				Thread.Start();
			}
		}

		public void StopPolling()
		{
			IsMonitoring = false;
		}

		public void Abort()
		{
			Thread.Abort();
		}
	}
}
