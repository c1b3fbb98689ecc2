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

		public bool IsAlive => Thread != null && Thread.IsAlive;

		public PollingThread(IDeviceExtended device)
		{
			Device = device;
			IsMonitoring = false;

			Thread = new Thread(() =>
			{
				do
				{
					try
					{
						lock (Device)
						{
							Device.Poll();
						}

						// Waits at least 10 ms, so a zero or negative throttle cannot make the
						// loop spin.
						Thread.Sleep(System.Math.Max(ThrottleMilliseconds, 10));
					}
					catch (System.Exception e )
					{
						DebugLogger.Log("Poll failed(" + Device?.DeviceIdentifier + "::"  + Device?.COMPort + "::" +  Device?.Baud + ")", e);
					}
				}
				while (IsMonitoring);
			})
			{IsBackground = true, Name = Device.DeviceIdentifier + "@COM" + Device.COMPort};
		}

		public void StartPolling()
		{
			// A Thread cannot be restarted once it finishes, so after StopPolling ends the loop
			// this call does nothing.
			if (!Thread.IsAlive)
			{
				IsMonitoring = true;
				Thread.Start();
			}
		}

		public void StopPolling()
		{
			IsMonitoring = false;
		}
	}
}
