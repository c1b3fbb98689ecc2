/*
 * Tracks serial devices by identifier and COM port, giving each one a PollingThread in
 * PollingThreads and listing it in the observable Devices collection. GetDevice reuses a tracked
 * device, retunes its baud rate, or builds, polls once and starts a new one; RemoveDevice undoes
 * those steps. SaveDevices stops polling and serializes the devices through an IFileStore.
 * LoadDevices reattaches providers, starts a thread per device and then the shared update loop.
 * Device online and offline changes are forwarded as factory events, and status text goes to Trace
 * and OnStatusChange.
 */
using System;
using Cyvira.Devices.CommunicationProviders;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyvira.Devices.Common.Events;
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Storage;

namespace Cyvira.Devices
{
	/// <summary>
	/// Aggregate class used to handle all device interaction
	/// </summary>
	public class DeviceFactory
	{
		#region Events
		public event EventHandler<EventArgs<string>> OnStatusChange;
		public event EventHandler<EventArgs<IDeviceExtended>> OnDeviceAdded;
		public event EventHandler<EventArgs<IDeviceExtended>> OnDeviceRemoved;
		public event EventHandler<EventArgs<IDeviceExtended>> OnDeviceOnline;
		public event EventHandler<EventArgs<IDeviceExtended>> OnDeviceOffline;
		#endregion

		#region Constructor
		public DeviceFactory(ICommunicationProviderFactory providerFactory, UnitList availableMeasurmentUnits)
		{
			StopMoitoring = false;
			ProviderFactory = providerFactory;
			AvailableMeasurmentUnits = availableMeasurmentUnits;
			// In this class this serves only as the lock in GetDevice, so concurrent GetDevice
			// calls cannot both create a device for the same identifier and port.
			DevicesByCOMPort = new Dictionary<int, List<DeviceExtended>>();
			PollingThreads = new PollingThreadList();

			Devices = new ObservableCollection<IDeviceExtended>();

			// Set only after PollingThreads exists, because both throttle setters use
			// PollingThreads and would throw on a null list.
			PollingThrottleMS = 250;
			UpdateThrottleMS = 100;
			DebugLogger.Log("Creating DeviceFactory...");
		}
		#endregion

		#region Public Methods
		public IDeviceExtended GetDevice(string identifier, int comPort, int baudRate)
		{
			DebugLogger.Log("Getting device: " + identifier + "::" + comPort + "::" + baudRate);
			lock (DevicesByCOMPort)
			{
				// Matches identifier and COM port only, so a tracked device requested at another
				// baud rate is found and retuned below instead of duplicated. The cast yields null
				// for an IDeviceExtended that is not a DeviceExtended, and a new device is then
				// built.
				var device = PollingThreads.Select(p => p.Device).FirstOrDefault(d => d.DeviceIdentifier == identifier && d.COMPort == comPort) as DeviceExtended;

				var provider = ProviderFactory.GetProvider(comPort, baudRate);

				// A device that fails its serialization audit is removed as RemoveDevice does and
				// rebuilt below as a new device.
				if (device != null && !device.AuditSerialization()) // PROBLEM DEVICE
				{
					RemoveDevice(device);
					device = null;
				}

				// E.g. a device tracked at 9600 and requested at 19200 keeps its instance and
				// polling thread and is switched to 19200.
				if (device != null && device.Baud != baudRate)
				{
					UpdateStatus("Changing baud rate on " + identifier + " to " + baudRate);
					device.Baud = baudRate;
					device.ChangeBaudRate(baudRate);
					DebugLogger.Log("Found it.");
					return device;
				}
				
				if (device != null && device.Baud == baudRate)
				{
					UpdateStatus("Found existing device " + identifier);
					DebugLogger.Log("Found it.");
					return device;
				}

				try
				{
					UpdateStatus("Loading new device " + identifier);
					// Status messages from the device are routed through UpdateStatus, so they
					// reach Trace and OnStatusChange.
					var newDevice = new DeviceExtended(identifier, AvailableMeasurmentUnits, provider, status => UpdateStatus(status))
					{
						COMPort = comPort,
						Baud = baudRate
					};

					newDevice.Poll(); // This will hang the UI if the device is unreachable

					// Subscribers hear about the device only after its first poll, as a device whose
					// poll throws is never added.
					if (OnDeviceAdded != null)
						OnDeviceAdded(this, new EventArgs<IDeviceExtended>(newDevice));

					// Subscribed before PollingThreads.Add, which starts the device's thread at
					// once, so online changes raised from that thread reach this factory.
					newDevice.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;

					PollingThreads.Add(newDevice, PollingThrottleMS);

					Devices.Add(newDevice);
					DebugLogger.Log("Found it.");
					return newDevice;
				}
				catch (Exception ex)
				{
					DebugLogger.Log("Unable to laod device: ", ex);
					// If the first poll fails, nothing has been registered yet, and the caller
					// gets an InvalidOperationException.
					throw new InvalidOperationException("Unable to load the device.", ex);
				}
			}
		}

		/// <summary>
		/// A key is read as identifier-serial-COMport-baud, as Device.RepositoryKey builds it.
		/// </summary>
		public IDeviceExtended GetDeviceByRepositoryKey(string repoKey)
		{
			DebugLogger.Log("Getting device by repo key...");
			// E.g. "A-1234-COM3-19200" splits into four parts, giving port 3 and baud 19200, and
			// the serial part is not used; GetDevice may then build and poll a new device. A key
			// with any other part count or unparsable numbers is only matched exactly against
			// tracked devices. That lookup yields null when nothing matches.
			var variables = repoKey.Split('-');
			if (variables.Length == 4)
			{
				int comPort;
				int baudRate;
				if (int.TryParse(variables[2].Replace("COM", ""), out comPort) && int.TryParse(variables[3],
						out baudRate))
				{
					DebugLogger.Log("Found it.");
					return GetDevice(variables[0], comPort, baudRate);
				}
			}
			DebugLogger.Log("Found it.");
			return PollingThreads.Select(p => p.Device).FirstOrDefault(d => d.RepositoryKey == repoKey);
		}
		
		public void RemoveDevice(IDeviceExtended device)
		{
			DebugLogger.Log("Removing device...");
			if (device == null)
				return;

			// Raised first, while the device is still listed, so handlers can still find it.
			if (OnDeviceRemoved != null)
				OnDeviceRemoved(this, new EventArgs<IDeviceExtended>(device));

			device.OnDeviceOnlineChanged -= Device_OnDeviceOnlineChanged;

			// Matches by UniqueIdentifier and only clears the thread's loop flag, so a poll
			// already in progress may finish after this returns.
			PollingThreads.Remove(device);

			Devices.Remove(device);

			device.StopUnitPoller();
			device.StopRegisterPoller();

			UpdateStatus("Removing device " + device.DeviceIdentifier);
			DebugLogger.Log("Removed.");
		}
		
		public bool IsExistingDevice(int COMPort, string identifier, int baudRate)
		{
			// Unlike GetDevice, this also requires the baud rate to match, so a device tracked at
			// 9600 is reported as not existing at 19200.
			return PollingThreads.Any(p => p.Device.DeviceIdentifier == identifier &&
												p.Device.COMPort == COMPort &&
												p.Device.Baud == baudRate);
		}

		public bool IsDeviceOnline(int COMPort, string identifier, int baudRate)
		{
			var existingDevice = PollingThreads.FirstOrDefault(p => p.Device.DeviceIdentifier == identifier &&
												p.Device.COMPort == COMPort &&
												p.Device.Baud == baudRate);

			// A tracked device counts as online without any traffic, whatever its current online
			// state.
			if (existingDevice != null)
				return true;
			
			var provider = ProviderFactory.GetProvider(COMPort, baudRate);

			try
			{
				// Otherwise the identifier plus a carriage return is sent once. Any non-empty
				// reply means online, and an empty or null reply means offline. A communication
				// error is rethrown wrapped.
				var response = provider.TransactData(identifier + "\r");
				if (!string.IsNullOrEmpty(response))
					return true;
			}
			catch (Exception ex)
			{
				DebugLogger.Log("Failed to see if device was online: ", ex);
				throw new Exception("Failed to communicate with device", ex);
			}
			return false;
		}

		public void SaveDevices(IFileStore fileStore, string fileName)
		{
			try
			{
				// Polling stays stopped after saving; StartPollingDevices must be called to resume
				// it.
				StopPollingDevices();
				UpdateStatus("Saving devices to disc");
				var allDevices = PollingThreads.Select(p => p.Device).ToList();
				var devs = new List<DeviceExtended>();
				// A device that is not a DeviceExtended makes this cast throw, which surfaces as
				// the InvalidOperationException below.
				allDevices.ForEach(t => devs.Add((DeviceExtended) t));
				fileStore.Serialize(fileName, devs);
			}
			catch (Exception ex)
			{
				DebugLogger.Log("Failed to save device: ", ex);
				throw new InvalidOperationException("Unable to save devices to disc.", ex);
			}
		}

		public void LoadDevices(IFileStore fileStore, string fileName)
		{
			UpdateStatus("Loading devices from file");
			// Deserialization errors are not caught here and reach the caller before any device is
			// added.
			var deserializedDevices = fileStore.Deserialize<List<DeviceExtended>>(fileName);
			UpdateStatus("Loaded " + deserializedDevices.Count + " existing devices");
			
			var problemDevices = new List<DeviceExtended>();

			foreach (var dev in deserializedDevices)
			{
				UpdateStatus("Checking " + dev);
				var deviceProvider = ProviderFactory.GetProvider(dev.COMPort, dev.Baud);
				try
				{
					// A device whose provider reattachment fails is still tracked and polled, but
					// is marked for a forced offline event after the loop.
					dev.LoadPostSerialization(deviceProvider);
				}
				catch
				{
					problemDevices.Add(dev);
				}

				// This starts the device's thread at once; the shared update loop starts only at
				// the end.
				PollingThreads.Add(dev, PollingThrottleMS);

				if (OnDeviceAdded != null)
					OnDeviceAdded(this, new EventArgs<IDeviceExtended>(dev));

				dev.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;
			}

			// Calls the handler directly with false, which only raises OnDeviceOffline; the device
			// keeps its polling thread.
			problemDevices.ForEach(r => Device_OnDeviceOnlineChanged(r, new EventArgs<bool>(false))); // Force this device off.

			// Devices are added to the observable list only after every device has been set up.
			foreach (var loadedDevice in deserializedDevices)
			{
				Devices.Add(loadedDevice);
			}

			UpdateStatus("Starting polling service");
			PollingThreads.StartPolling();
			UpdateStatus("Done loading devices from file");
		}

		public void StartPollingDevices()
		{
			PollingThreads.StartPolling();
		}

		public void StopPollingDevices()
		{
			StopMoitoring = true;
			PollingThreads.StopPolling();
		}
		#endregion

		#region Private functions
		private void Device_OnDeviceOnlineChanged(object sender, EventArgs<bool> e)
		{
			// Threads are matched by instance here, not by UniqueIdentifier as
			// PollingThreadList.Remove does.
			var device = sender as IDeviceExtended;
			var thread = PollingThreads.FirstOrDefault(t => t.Device == device);

			if (e.Data)
			{
				// A device coming back online gets the factory's current throttle on its thread.
				if (thread != null)
					thread.ThrottleMilliseconds = PollingThrottleMS;

				if (OnDeviceOnline != null)
					OnDeviceOnline(this, new EventArgs<IDeviceExtended>(device));
			}
			else
			{
				if (OnDeviceOffline != null)
					OnDeviceOffline(this, new EventArgs<IDeviceExtended>(device));
			}
		}

		protected void UpdateStatus(string newStatus)
		{
			System.Diagnostics.Trace.WriteLine(newStatus);
			if (OnStatusChange != null)
				OnStatusChange(this, new EventArgs<string>(newStatus));
		}
		#endregion

		#region Properties
		/// <summary>
		/// The list of found devices
		/// </summary>
		public ObservableCollection<IDeviceExtended> Devices { get; protected set; }

		private int _PollingThrottleMS { get; set; }

		/// <summary>
		/// Setting this changes every existing thread's throttle at once; devices added later get
		/// the value through PollingThreads.Add.
		/// </summary>
		public int PollingThrottleMS
		{
			get { return _PollingThrottleMS; }
			set
			{
				_PollingThrottleMS = value;
				lock (PollingThreads)
				{
					PollingThreads.ForEach(t => t.ThrottleMilliseconds = value);
				}
			}
		}

		/// <summary>
		/// Held by PollingThreads and passed to the update loop's sleep on each cycle, so a change
		/// applies from the next cycle.
		/// </summary>
		public int UpdateThrottleMS
		{
			get { return PollingThreads.UpdateThrottleMS; }
			set { PollingThreads.UpdateThrottleMS = value; }
		}

		private bool StopMoitoring { get; set; }

		private ICommunicationProviderFactory ProviderFactory { get; set; }

		private UnitList AvailableMeasurmentUnits { get;  set; }

		private Dictionary<int, List<DeviceExtended>> DevicesByCOMPort { get; set; }

		private PollingThreadList PollingThreads { get; set; }
		#endregion
	}
}
