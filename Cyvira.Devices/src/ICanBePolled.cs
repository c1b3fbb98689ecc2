using Cyvira.Devices.Common.Events;
using System;

namespace Cyvira.Devices
{
    /// <summary>
    /// Events raised by pollers: regular frames, frames from devices marked IsFP, and
    /// online/offline changes.
    /// </summary>
    public interface ICanBePolled
    {
        /// <summary>
        /// Event raised when the device has been polled for it's current meaurements.
        /// </summary>
        event EventHandler<EventArgs<DataFrame>> OnPollCompleted;

        event Action<FPDataFrame> FPPollCompleted;

        event EventHandler<EventArgs<bool>> OnDeviceOnlineChanged;

        /// <summary>
        /// Key for finding this device in a repository.
        /// </summary>
        string RepositoryKey { get; }

        bool IsOnline { get; }
    }
}
