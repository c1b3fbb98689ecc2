using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Devices.Common.Events;
using Cyvira.Devices.Common.Extensions;
using Cyvira.Devices.Common.Exceptions;

namespace Cyvira.Devices
{
    /// <summary>
    /// This class is used to recognize a device being added or removed from the system.
    /// </summary>
    public class DeviceMonitor : IDisposable
    {
        private Task monitoringTask { get; set; }

        public ILowLevelDeviceCommunicationProvider LowLevelDeviceCommunicationProvider { get; set; }

        /// <summary>
        /// Gets or sets the device identifiers being monitored. 
        /// To add or remove an identifier use the Add and Remove methods; not the property directly.
        /// </summary>
        public List<string> DeviceIdentifiers { get; set; }
        /// <summary>
        /// Pause between polling cycles, in milliseconds; zero or less polls back to back.
        /// </summary>
        public int ThrottleMS { get; set; }//Prevent the device from locking-up..

        private bool StopMoitoring { get; set; }
        public bool IsMoitoring
        {
            // Only the Running status counts, so a task that was created but not yet scheduled
            // reads as not monitoring.
            get { return monitoringTask != null && monitoringTask.Status == TaskStatus.Running; }
        }

        private bool IsDeviceLoaded { get; set; }

        /// <summary>
        /// Cleanup.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Blocks until the polling task leaves the Running state before the provider is
                // dropped.
                UnloadDevice();
                LowLevelDeviceCommunicationProvider = null;
            }
            catch { }
        }

        public DeviceMonitor()
        {
            ThrottleMS = 100;//Prevent the device from locking-up..
            DeviceIdentifiers = new List<string>();
        }

        public event EventHandler<EventArgs> OnDeviceConnected;
        public event EventHandler<EventArgs> OnDeviceDisconnected;

        /// <summary>
        /// Begins monitoring the DeviceIdentificationString until the UnloadDevice or StopMonitoring methods are called or the device becomes responsive.
        /// </summary>
        /// <exception cref="NullReferenceException"></exception>
        /// <exception cref="Exception"></exception>
        public void StartMonitoring()
        {
            if( LowLevelDeviceCommunicationProvider == null )
                throw new NullReferenceException( "The communication provider has not been set." );
            // DeviceIdentifiers[0] names the polling thread below, so an empty list must be
            // rejected here.
            if( DeviceIdentifiers.Count <= 0 )
                throw new NullReferenceException( "The device identifier has not been set." );

            // Cleared before the running check so that a call during an active poll cancels a
            // pending stop.
            StopMoitoring = false;
            if( monitoringTask != null && monitoringTask.Status == TaskStatus.Running )
                return;
            // Captured by the task so the notification after the loop fires only when a state
            // change ended the loop, not when StopMonitoring did.
            bool hasDeviceStatusChanged = false;
            monitoringTask = Task.Factory.StartNew( () =>
            {
                try
                {
                    Thread.CurrentThread.Name = "Polling " + DeviceIdentifiers[ 0 ] + " Thread";

                    // Try to make contact with the device up to 4 times per polling cycle
                    do
                    {

                        // Reset every cycle so a response from a previous cycle never counts as
                        // presence now.
                        string pingResponse = "";
                        // Query the serial port, searching for matching device identifiers.
                        for( int i = 0; i < 4; i++ )
                        {
                            try
                            {
                                // The first identifier that answers wins; later ones are not
                                // queried in that attempt.
                                foreach( var deviceIdentifier in DeviceIdentifiers )
                                {
                                    pingResponse = LowLevelDeviceCommunicationProvider.Query( deviceIdentifier );
                                    if( !pingResponse.IsEmpty() )
                                        break;
                                }
                            }
                            catch { /* This should not throw any exceptions */ }

                            if( !pingResponse.IsEmpty() )
                                break; //Found one. Break from inner for-loop.
                        }
                        // A transition is recorded only when a handler is attached, otherwise
                        // polling keeps going without changing IsDeviceLoaded.
                        if( !pingResponse.IsEmpty() && OnDeviceConnected != null && !IsDeviceLoaded && !StopMoitoring )
                        {
                            // Device recognized
                            IsDeviceLoaded = true;
                            // One state change ends this task; StartMonitoring must be called
                            // again to watch for the next change.
                            StopMoitoring = true;
                            hasDeviceStatusChanged = true;
                        }
                        else if( pingResponse.IsEmpty() && OnDeviceDisconnected != null && IsDeviceLoaded && !StopMoitoring )
                        {
                            // Device changed to unrecognized.
                            IsDeviceLoaded = false;
                            StopMoitoring = true;
                            hasDeviceStatusChanged = true;
                        }

                        if( ThrottleMS > 0 )
                            // Allow the device to handle com requests.
                            Thread.Sleep( ThrottleMS );

                    } while( !StopMoitoring );

                    // Invoke the event handlers.
                    if( hasDeviceStatusChanged )
                    {
                        // Handlers are started asynchronously so a slow subscriber does not hold
                        // this thread.
                        if( IsDeviceLoaded && OnDeviceConnected != null )
                            OnDeviceConnected.BeginInvokeHandlerAsync( this, EventArgs.Empty );
                        else if( !IsDeviceLoaded && OnDeviceDisconnected != null )
                            OnDeviceDisconnected.BeginInvokeHandlerAsync( this, EventArgs.Empty );
                    }
                }
                catch( Exception ex )
                {
                    new EmailExceptionHandler( "alerts@monitor.example", "203.0.113.4" )
                        .HandleException( new Exception( "An error occurred within the polling routine.", ex ) );
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default );
            // Runs only if the task itself faults, which the catch inside normally prevents.
            monitoringTask.ContinueWith( ExceptionHandler, TaskContinuationOptions.OnlyOnFaulted );
        }

        void ExceptionHandler( Task task )
        {
            try
            {
                new EmailExceptionHandler( "alerts@monitor.example", "203.0.113.4" ).HandleException(
                        new Exception( "An error occurred during polling.", task.Exception ) );
            }
            catch { /*Don't throw*/ }
        }

        /// <summary>
        /// Stops monitoring the DeviceIdentificationString if the device has not yet been recognized.
        /// The StatusChange event will be issued in this case, so be sure you are listening for it.
        /// </summary>
        public void StopMonitoring()
        {
            StopMoitoring = true;
        }

        /// <summary>
        /// Stops monitoring the DeviceIdentificationString (and indirectly the ComPort) even if the 
        /// device was found. This should be run before calling StartMonitoring again.
        /// </summary>
        public void UnloadDevice()
        {
            // Repeated inside the loop because the task may read the flag between cycles; this
            // busy-waits for at most one cycle plus the sleep.
            StopMoitoring = true;
            //Make sure that monitoring has stopped before returning, to ensure that the subsequent loading can proceed.
            while( IsMoitoring )
            {
                //Really, the monitoring should stop immediately upon this call, but we still have to wait for the call to happen.
                StopMoitoring = true;
            }
            // Reset after the task stops so the next StartMonitoring treats the device as not yet
            // connected.
            IsDeviceLoaded = false;
        }
    }
}
