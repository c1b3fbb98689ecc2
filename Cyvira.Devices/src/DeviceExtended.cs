/*
 * Extends the base device with a display label, serial-port settings and identity details that are
 * read from the device on first use. Manufacturer, Model, SerialNumber, MfgDate and CalibratedBy
 * each read an "M" configuration entry through the base ReadConfig, strip echoed prefix text and
 * cache the result in a backing field. Later gets skip the device unless the cached value is still
 * empty or, for the serial number, not positive. Label falls back to Model, and Model falls back
 * to text built from the identifier and COM port. The two averaging settings share address 47 as
 * its high and low bytes.
 */
using Cyvira.Devices.CommunicationProviders;
using System;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [DataContract]
    public class DeviceExtended : Device, IDeviceExtended
    {
        [IgnoreDataMember]
        public string UniqueIdentifier
        {
            // Joins identifier, COM port and baud with '|'; e.g. identifier "A", port 3 and baud
            // 19200 give "A|3|19200". The key is rebuilt on each get and kept out of
            // serialization.
            get { return this.DeviceIdentifier + "|" + this.COMPort.ToString() + "|" + this.Baud.ToString(); }
        }


        string _Label = "";
        [DataMember]
        public string Label
        {
            get
            {
                // An empty label means none was set, so the model text is shown instead, which can
                // trigger a device read through Model.
                if (!string.IsNullOrEmpty(this._Label))
                    return this._Label;
                return Model;
            }
            set
            {
                if (this._Label != value)
                    this._Label = value;

            }
        }

        [DataMember]
        public int COMPort { get; set; }
        [DataMember]
        public int Baud { get; set; }
        private string _Manufacturer;
        [IgnoreDataMember]
        public string Manufacturer
        {
            get
            {
                // The value is cached only while non-empty. A read that yields nothing becomes
                // "NA", but a reply holding only "M00" and spaces strips to empty and is read
                // again on the next get.
                if (string.IsNullOrEmpty(_Manufacturer))
                {
                    this._Manufacturer = this.ReadConfig("M", 0);
                    if (string.IsNullOrEmpty(this._Manufacturer))
                        _Manufacturer = "NA";
                    this._Manufacturer = this._Manufacturer.Replace("M00", "");
                    this._Manufacturer = this._Manufacturer.Trim();
                }

                return _Manufacturer;
            }
            protected set { _Manufacturer = value; }
        }
        private string _Model;
        [IgnoreDataMember]
        public string Model
        {
            get
            {
                if (string.IsNullOrEmpty(_Model))
                {
                    this._Model = this.ReadConfig("M", 4).Replace("Mdl ", "");
                    // Used when the device gives no model text; e.g. identifier "A" on port 3
                    // gives "A@COM3". The result still passes through the removal and trim below.
                    if (string.IsNullOrEmpty(this._Model))
                        _Model = DeviceIdentifier + "@COM" + COMPort.ToString();
                    this._Model = this._Model.Replace("Model Number", "");
                    this._Model = this._Model.Trim();
                }
                return _Model;
            }
            protected set { _Model = value; }
        }

        private int _SerialNumber = -1;
        [IgnoreDataMember]
        public int SerialNumber
        {
            get
            {
                // Zero or a negative value counts as not yet read; the field starts at -1.
                if (this._SerialNumber <= 0)
                {
                    string serialText = this.ReadConfig("M", 5).Replace("Serial No. ", "");
                    serialText = serialText.Replace("M05", "");
                    serialText = serialText.Trim();
                    if (!string.IsNullOrEmpty(serialText))
                        int.TryParse(serialText, out this._SerialNumber);
                    if (_SerialNumber <= 0)
                        _SerialNumber = ReadAddress(76);
                }
                return _SerialNumber;
            }
            // Stores any value; a value of 0 or less makes the next get read from the device.
            set { _SerialNumber = value; ; }
        }


        private string _MfgDate;
        [IgnoreDataMember]
        public string MfgDate
        {
            get
            {
                if (string.IsNullOrEmpty(_MfgDate))
                {
                    // Both label variants are stripped, so either prefix form leaves only the
                    // value text.
                    this._MfgDate = this.ReadConfig("M", 6).Replace("Date Mfg.", "").Replace("Date Manufactured", "");
                    this._MfgDate = _MfgDate.Replace("M06", "");
                    this._MfgDate = this._MfgDate.Trim();
                    if (string.IsNullOrEmpty(this._MfgDate))
                        _MfgDate = "NA";
                }
                return _MfgDate;
            }
            protected set { _MfgDate = value; }
        }
        private string _CalibratedBy;
        [IgnoreDataMember]
        public string CalibratedBy
        {
            get
            {
                if (string.IsNullOrEmpty(_CalibratedBy))
                {
                    this._CalibratedBy = this.ReadConfig("M", 7).Replace("Calibrated By ", "");
                    this._CalibratedBy = _CalibratedBy.Replace("M07", "");
                    this._CalibratedBy = this._CalibratedBy.Trim();
                    if (string.IsNullOrEmpty(this._CalibratedBy))
                        _CalibratedBy = "NA";
                }
                return _CalibratedBy;
            }
            protected set { _CalibratedBy = value; }
        }

        public virtual int PressureAveraging
        {
            // High byte of address 47; e.g. a register value of 0x0A05 gives 10 here and 5 for
            // FlowAveraging.
            get { return this.GetAddress(47, false).Value >> 8; }
            // Shifts the value into the high byte and passes mask 0xFF00, the bits this setting
            // occupies, to the base IntegrateIntoAddress.
            set { this.IntegrateIntoAddress(47, value << 8, 0xFF00); }
        }

        public virtual int FlowAveraging
        {
            get { return this.GetAddress(47, false).Value & 0xFF; }
            // Passes mask 0x00FF, the low byte that this setting occupies in address 47.
            set { this.IntegrateIntoAddress(47, value, 0x00FF); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceExtended"/> class.
        /// </summary>
        /// <param name="deviceIdentifier">The device identifier.</param>
        /// <param name="possibleUnitValues">The possible unit values.</param>
        /// <param name="lowLevelDeviceCommunicationProvider">The low level device communication provider.</param>
        /// <param name="statusUpdateCallback">The status update callback.</param>
        public DeviceExtended(string deviceIdentifier,
                              UnitList possibleUnitValues,
                              ILowLevelDeviceCommunicationProvider lowLevelDeviceCommunicationProvider,
                              Action<string> statusUpdateCallback) : base(deviceIdentifier, possibleUnitValues, lowLevelDeviceCommunicationProvider, statusUpdateCallback)
        {

        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool AuditSerialization() => true;

        public void ClearLine()
        {
            // Sends the "$$R16" command, prefixed with the device identifier, and the next line
            // sends it a second time. With no communication provider, neither line sends anything.
            this.LowLevelDeviceCommunicationProvider?.SendData(this.DeviceIdentifier + "$$R16\r");
            this.LowLevelDeviceCommunicationProvider?.SendData(this.DeviceIdentifier + "$$R16\r");
        }

        /// <summary>
        /// Shows the label, or the model text when no label is set.
        /// </summary>
        public override string ToString() => Label;
    }
}
