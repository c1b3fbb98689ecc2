namespace Cyvira.Devices
{
    /// <summary>
    /// Extends the properties of a device for a device code editor.
    /// </summary>
    public interface IDeviceExtended : IDevice
    {
        /// <summary>
        /// Device details for display and editing, including the COM port and baud rate the device
        /// uses.
        /// </summary>
        string UniqueIdentifier { get; }

        string Label { get; set; }

        string DeviceIdentifier { get; }

        int COMPort { get; }

        int Baud { get; }

        string Manufacturer { get; }

        string Model { get; }

        string MfgDate { get; }

        string CalibratedBy { get; }

        int PressureAveraging { get; set; }

        int FlowAveraging { get; set; }

        void ClearLine();

        /// <summary>
        /// Reports whether the device can be serialized.
        /// </summary>
        bool AuditSerialization();
    }
}
