using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyvira.Devices;

namespace Cyvira.Logging
{
    public interface ILog : IDisposable, INotifyPropertyChanged
    {
        Guid Id { get; }

        /// <summary>
        /// The physical recording device (Flowmeter, flow controller, etc)
        /// </summary>
        List<ICanBePolled> Devices { get; }

        string Label { get; set; }


        /// <summary>
        /// NeedsRebuild compares the current DeviceKeys with those the log was created with.
        /// </summary>
        bool IsLogging { get; }

        /// <summary>
        /// Returns true if there iis a different list of DeviceKeys on this log then
        /// what it was created with
        /// </summary>
        bool NeedsRebuild { get; }


        Exception LoggingError { get; }

        bool AllDevicesOnline { get; }

        /// <summary>
        /// DeviceKeys need to get agged with the log, that way we could tell, if the 
        /// DeviceKeys on the log have changed, therefore the log needs to be rebuilt
        /// </summary>
        List<string> DeviceKeys { get; }

        void StartLogging();

        void StopLogging();

        /// <summary>
        /// Rebuild receives a DeviceFactory with which to recreate the devices.
        /// </summary>
        void Rebuild(DeviceFactory factory);

        void ApplicationStarted();

        void AddDevice(ICanBePolled device);

        /// <summary>
        /// Will discupple the device from the log, and remove it from the device keys
        ///  for rebuilding
        /// </summary>
        void RemoveDevice(ICanBePolled device);
    }
}
