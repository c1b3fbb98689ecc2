using Cyvira.Devices.CommunicationProviders;
using System;
using System.Collections.Generic;

namespace Cyvira.Devices
{
    public interface IDevice : IDisposable, ICanBePolled
    {
        /// <summary>
        /// Keyed by an integer code, such as the AddressValue of a unit.
        /// </summary>
        Dictionary<int, Scale> Units { get; }
        bool Is6VOrHigher { get; }
        bool IsFP { get; }
        event Action<FPDataFrame> FPMeasurementUpdated;
        event Action<FPDataFrame, int, int> FPMeasurementCompleted;
        event Action<string> FPMeasurementFailed;

        /// <summary>
        /// Gets or sets a value indicating whether or not the device is capturing mass.
        /// </summary>
        bool MassEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the device is using a custom gas list.
        /// </summary>
        bool HasCustomGasList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the device is capturing gas.
        /// </summary>
        bool GasSelectEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the device is capturing volume.
        /// </summary>
        bool VolumetricEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the device is capturing temperature.
        /// </summary>
        bool TemperatureEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the device is capturing pressure.
        /// </summary>
        bool PressureEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether not to hide the mass measurement on the display.
        /// </summary>
        bool HideMass { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide the gas on the display.
        /// </summary>
        bool HideGas { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide the volumetric measurement on the display.
        /// </summary>
        bool HideVolumetric { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide the temperature measurement on the display.
        /// </summary>
        bool HideTemperature { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide the pressure measurement on the display.
        /// </summary>
        bool HidePressure { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not to hide the totalizer on the display.
        /// </summary>
        bool HideTotalizer { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of measuring pressure.
        /// </summary>
        bool HasPressure { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of measuring temperature.
        /// </summary>
        bool HasTemperature { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of measuring volumetric flow.
        /// </summary>
        bool HasVolumetricFlow { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of measuring mass flow.
        /// </summary>
        bool HasMassFlow { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of providing setpoint.
        /// </summary>
        bool HasSetPoint { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of providing total flow.
        /// </summary>
        bool HasTotal { get; }

        /// <summary>
        /// Gets a value indicating whether or not the device is capable of using multiple gasses.
        /// </summary>
        bool HasGas { get; }

        /// <summary>
        /// Control tuning settings that apply to controller devices.
        /// </summary>
        bool ValveDriveEnabled { get; set; }

        bool InvertedControlOption { get; set; }

        /// <summary>
        /// Null when no control type is set.
        /// </summary>
        MeasurementType? ControlType { get; set; }

        int? ProportionalControlVariable { get; set; }

        int? DifferentialControlVariable { get; set; }

        int? IntegralControlVariable { get; set; }

        PIDType PIDType { get; set; }

        /// <summary>
        /// Gets or sets the volumetric scale.
        /// </summary>
        Scale VolumetricScale { get; set; }

        /// <summary>
        /// Gets the baro pressure scale.
        /// </summary>
        Scale BaroPressureScale { get; }

        /// <summary>
        /// Gets or sets the pressure scale.
        /// </summary>
        Scale PressureScale { get; set; }

        /// <summary>
        /// Gets or sets the mass scale.
        /// </summary>
        Scale MassScale { get; set; }

        /// <summary>
        /// Gets or sets the pressure units.
        /// </summary>
        string PressureUnits { get; set; }

        /// <summary>
        /// Gets or sets the volumetric units.
        /// </summary>
        string VolumetricUnits { get; set; }

        /// <summary>
        /// Gets or sets the mass units.
        /// </summary>
        string MassUnits { get; set; }

        /// <summary>
        /// Gets or sets the temperature units.
        /// </summary>
        string TemperatureUnits { get; set; }

        /// <summary>
        /// Gets or sets the gas.
        /// </summary>
        Gas SelectedGas { get; set; }

        /// <summary>
        /// Gets or sets the measurement type for the device's totalizer.
        /// </summary>
        MeasurementType? TotalizerInput { get; set; }

        /// <summary>
        /// Gets or sets the totalizer scale.
        /// </summary>
        Scale TotalizerScale { get; set; }

        /// <summary>
        /// Gets or sets the max difference between the live measurement and the setpoint value to control the valve to a constant level.
        /// </summary>
        int ValveOffset { get; set; }

        /// <summary>
        /// Gets or sets the devices's sales order number. Useful for mass updating the configuration of devices of the same sales order.
        /// </summary>
        int SalesOrderNumber { get; set; }

        /// <summary>
        /// Gets or sets the devices's serial number. 
        /// </summary>
        int SerialNumber { get; set; }

        /// <summary>
        /// Gets the temperature scale.
        /// </summary>
        Scale TemperatureScale { get; }

        /// <summary>
        /// Gets the setpoint scale.
        /// </summary>
        Scale SetPointScale { get; }

        /// <summary>
        /// Gets a value indicating whether or not the employing assembly should provide setpoint editing capabilities.
        /// </summary>
        bool IsController { get; }

        /// <summary>
        /// Gets or sets the device's available gasses.
        /// </summary>
        GasList AvailableGasses { get; set; }

        /// <summary>
        /// Gets the current gas of the device.
        /// </summary>
        string CurrentGas { get; }

        /// <summary>
        /// Gets the latest reading for pressure.
        /// </summary>
        decimal? LastPressure { get; }

        /// <summary>
        /// Gets the latest reading for temperature.
        /// </summary>
        decimal? LastTemperature { get; }

        /// <summary>
        /// Gets the latest reading for MassFlow.
        /// </summary>
        decimal? LastMassFlow { get; }

        /// <summary>
        /// Gets the latest reading for volumetric flow.
        /// </summary>
        decimal? LastVolumetricFlow { get; }

        /// <summary>
        /// Gets the latest reading for setpoint.
        /// </summary>
        decimal? LastSetPoint { get; }

        /// <summary>
        /// Gets the latest reading for total.
        /// </summary>
        decimal? LastTotal { get; }

        /// <summary>
        /// Gets the name of the latest gas reading.
        /// </summary>
        string LastGas { get; }

        FPDataFrame LastDataFrameFP { get; }

        FPDataFrame LastMeasurementDataFrameFP { get; }

        bool IsFPMeasurementRunning { get; }

        /// <summary>
        /// Starts a timed measurement of the given number of seconds. Progress, completion and
        /// failure are reported through the FP events.
        /// </summary>
        void FPStartMeasurement(int seconds);

        void FPAbortMeasurement();

        /// <summary>
        /// Reads one frame of a running measurement on demand.
        /// </summary>
        FPDataFrame PollFPMeasurementFrame();

        /// <summary>
        /// Stops the poller which frequently asks for gas and capability changes.
        /// </summary>
        void StopUnitPoller();

        /// <summary>
        /// Stops the poller which asks for live measurements.
        /// </summary>
        void StopRegisterPoller();

        /// <summary>
        /// Method for after the device obejct is serialized and rebuilt.
        /// </summary>
        /// <param name="lowLevelDeviceCommunicationProvider">The new communication proivder.</param>
        void LoadPostSerialization(ILowLevelDeviceCommunicationProvider lowLevelDeviceCommunicationProvider);

        /// <summary>
        /// The major read method.  Does the physical reading from the communication provider.
        /// </summary>
        /// <param name="location">
        /// Where to read from.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        int ReadAddress(int location);

        /// <summary>
        /// The major write method.  Does the physical writing to the communication provider.
        /// </summary>
        /// <param name="location">
        /// The location.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        void WriteAddress(int location, int value);

        /// <summary>
        /// Polls the device for the latest measurements.
        /// </summary>
        DataFrame Poll();

        /// <summary>
        /// <para>
        /// Tares the mass flow of the device if it is a controller device. 
        /// </para>
        /// <para>
        /// Tares the pressure of the device if it is an eop device.
        /// </para>
        /// </summary>
        void Tare();

        void FPTare();

        /// <summary>
        /// Resets the device's internal totalizer.
        /// </summary>
        void ResetTotalizer();

        /// <summary>
        /// Changes the device's setpoint.
        /// </summary>
        /// <param name="percentage">
        /// The percentage.
        /// </param>
        void ChangeSetPointPercentage(double percentage);

        /// <summary>
        /// Gas names keyed by integer code.
        /// </summary>
        Dictionary<int, string> GetGasList();

        /// <summary>
        /// Changes the device's setpoint.
        /// </summary>
        /// <param name="units">
        /// The units.
        /// </param>
        void ChangeSetPointUnits(decimal units);

        /// <summary>
        /// Reads a string configuration from the device's memory.
        /// </summary>
        /// <param name="type">Measurement type.</param>
        /// <param name="location">The location.</param>
        /// <returns>The configuration string on the device.</returns>
        string ReadConfig(string type, int location);

        /// <summary>
        /// The change rate.
        /// </summary>
        /// <param name="baudRate">The baud rate.</param>
        void ChangeBaudRate(int baudRate);

        /// <summary>
        /// Method to call to explicitly lock a display.
        /// </summary>
        void LockScreen();

        /// <summary>
        /// Method to call to explicitly unlock a display.
        /// </summary>
        void UnlockScreen();

        /// <summary>
        /// Reads an analog input and returns it in volts, given the low and high voltage bounds of
        /// the range.
        /// </summary>
        double ReadAnalogInputVolts(double lowVolts, double highVolts);

        /// <summary>
        /// Sets an analog output to the given voltage within the range set by the low and high
        /// bounds.
        /// </summary>
        void SetPrimaryAnalogOutputVolts(double lowVolts, double highVolts, double volts);
        void SetSecondaryAnalogOutputVolts(double lowScale, double highScale, double volts);
    }
}
