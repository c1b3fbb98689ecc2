/*
 * Narrow contract for display devices: four capability flags, a poll-completed event carrying a
 * DataFrame, and tare.
 */
using Cyvira.Devices.Common.Events;
using System;

namespace Cyvira.Devices
{
    /// <summary>
    /// For to support display devices
    /// </summary>
    public interface IDisplayDevice
    {
        bool HasMassFlow { get; }
        bool HasVolumetricFlow { get; }
        bool HasPressure { get; }
        bool HasTemperature { get; }

        event EventHandler<EventArgs<DataFrame>> OnPollCompleted;

        void Tare();
    }
}
