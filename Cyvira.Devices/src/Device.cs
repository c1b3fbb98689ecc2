/*
 * Models one instrument behind a communication provider: it loads its configuration registers at
 * construction, exposes them as typed properties, and turns poll replies into data frames.
 * Property getters read through GetAddress, which caches register values, and setters write
 * through SetAddress or IntegrateIntoAddress, which update the cache and then the device. On
 * 6V-or-higher units several scales and units come instead from the Units dictionary, which a
 * background task refreshes every 5 seconds; a second task re-reads register 20 on the same
 * period. The parsers store each frame in the Last* properties, which FireDataEvents hands to
 * subscribers. LoadPostSerialization rebuilds this state after deserialization and checks that the
 * serial number still matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics.Contracts;
using Cyvira.Infrastructure.Exceptions;
using System.Runtime.Serialization;
using Cyvira.Infrastructure;
using System.Threading;
using Cyvira.Devices.Common.Attributes;
using System.Collections.Immutable;
using Cyvira.Devices.CommunicationProviders;
using Cyvira.Devices.Common.Events;

namespace Cyvira.Devices
{
    [DataContract]
    public partial class Device : IDevice, IDisposable, ICanBePolled
    {
        #region Private Member Fields

        #region Pollers
        /// <summary>
        /// Each source is created by its Init method and cancelled by its Stop method. The poller
        /// loops check it only at the top of each pass.
        /// </summary>
        private CancellationTokenSource UnitPollerCancel, RegisterPollerCancel;
        #endregion
        #endregion

        #region Properties

        #region Public Properties

        #region Device Properties
        /// <summary>
        /// Joins the identifier, the serial number and the provider id with dashes. For device "A"
        /// with serial 1234 the key starts "A-1234-". While offline the serial part is empty,
        /// giving "A--" followed by the id.
        /// </summary>
        public String RepositoryKey
        {
            get
            {
                return DeviceIdentifier + '-' + (IsOnline ? SerialNumber.ToString() : "") + '-' + LowLevelDeviceCommunicationProvider.Id;
            }
        }

        /// <summary>
        /// Not a data member, so after deserialization it stays null until LoadPostSerialization
        /// sets it. The command methods below check for null before sending anything.
        /// </summary>
        protected ILowLevelDeviceCommunicationProvider LowLevelDeviceCommunicationProvider { get; set; }

        /// <summary>
        /// Register cache keyed by register number. It is serialized, which lets
        /// LoadPostSerialization compare the stored register 76 with a fresh read.
        /// </summary>
        [DataMember]
        protected EPROMAddressCollection Addresses { get; set; }

        /// <summary>
        /// Table that maps unit labels to the bit codes stored in registers 45 and 48. The unit
        /// properties look labels up here by code or by label.
        /// </summary>
        [DataMember]
        protected UnitList PossibleUnitValues { get; set; }

        [Browsable(false)]
        [DataMember]
        public string DeviceIdentifier { get; protected set; }

        /// <summary>
        /// Set by Poll when a reply parses or all tries fail, and set to true at the end of
        /// LoadPostSerialization.
        /// </summary>
        [Browsable(false)]
        public bool IsOnline { get; protected set; }

        [Browsable(false)]
        [DataMember]
        public GasList AvailableGasses { get; set; }
        #endregion

        #region Events
        public event EventHandler<EventArgs<DataFrame>> OnPollCompleted;
        public event Action<FPDataFrame> FPPollCompleted;
        public event Action<FPDataFrame> FPMeasurementUpdated;
        public event Action<FPDataFrame, int, int> FPMeasurementCompleted;
        public event Action<string> FPMeasurementFailed;
        public event EventHandler<EventArgs<bool>> OnDeviceOnlineChanged;
        #endregion

        /// <summary>
        /// The constructor sets this when the loaded gas table holds any count of entries other
        /// than 30.
        /// </summary>
        public bool HasCustomGasList { get; set; }

        /// <summary>
        /// This sends a full poll on every read, and it returns null when gas is not shown or the
        /// poll gives no frame (a flow prover, or a failed poll).
        /// </summary>
        [Browsable(false)]
        public virtual string CurrentGas
        {
            get
            {
                if (!HasGas)
                    return null;
                return Poll()?.Gas;
            }
        }

        /// <summary>
        /// Register 16 is a bit field. Each Enabled or Hide property reads one bit and writes it
        /// through IntegrateIntoAddress, using its bit as the mask, so no other flag changes. For
        /// example, setting this to true writes 128 under mask 128, and setting it to false writes
        /// 0 under the same mask.
        /// </summary>
        [Category("Functions")]
        [DisplayName("Mass Enable")]
        [Description("Enables mass flow.")]
        [Addressed(16)]
        [BitSetValue(128)]
        public virtual bool MassEnabled { get { return (GetAddress(16)).BitIsSet(128); } set { IntegrateIntoAddress(16, value ? 128 : 0, 128); } }

        [Category("Functions")]
        [DisplayName("Gas Select Enable")]
        [Addressed(16)]
        [BitSetValue(64)]
        public virtual bool GasSelectEnabled { get { return (GetAddress(16)).BitIsSet(64); } set { IntegrateIntoAddress(16, value ? 64 : 0, 64); } }

        [Category("Functions")]
        [DisplayName("Volumetric Enable")]
        [Addressed(16)]
        [BitSetValue(4)]
        public virtual bool VolumetricEnabled { get { return (GetAddress(16)).BitIsSet(4); } set { IntegrateIntoAddress(16, value ? 4 : 0, 4); } }

        [Category("Functions")]
        [DisplayName("Temperature Enable")]
        [Addressed(16)]
        [BitSetValue(2)]
        public virtual bool TemperatureEnabled { get { return (GetAddress(16)).BitIsSet(2); } set { IntegrateIntoAddress(16, value ? 2 : 0, 2); } }

        [Category("Functions")]
        [DisplayName("Pressure Enable")]
        [Addressed(16)]
        [BitSetValue(1)]
        public virtual bool PressureEnabled { get { return (GetAddress(16)).BitIsSet(1); } set { IntegrateIntoAddress(16, value ? 1 : 0, 1); } }

        /// <summary>
        /// The Hide flags use bits 256 to 32768 of register 16, and the enable flags use the low
        /// bits. The Has properties further down combine each pair.
        /// </summary>
        [Category("Functions")]
        [DisplayName("Hide Mass")]
        [Addressed(16)]
        [BitSetValue(32768)]
        public virtual bool HideMass { get { return (GetAddress(16)).BitIsSet(32768); } set { IntegrateIntoAddress(16, value ? 32768 : 0, 32768); } }

        [Category("Functions")]
        [DisplayName("Hide Gas")]
        [Addressed(16)]
        [BitSetValue(16384)]
        public virtual bool HideGas { get { return (GetAddress(16)).BitIsSet(16384); } set { IntegrateIntoAddress(16, value ? 16384 : 0, 16384); } }

        [Category("Functions")]
        [DisplayName("Hide Volume")]
        [Addressed(16)]
        [BitSetValue(1024)]
        public virtual bool HideVolumetric { get { return (GetAddress(16)).BitIsSet(1024); } set { IntegrateIntoAddress(16, value ? 1024 : 0, 1024); } }

        [Category("Functions")]
        [DisplayName("Hide Temperature")]
        [Addressed(16)]
        [BitSetValue(512)]
        public virtual bool HideTemperature { get { return (GetAddress(16)).BitIsSet(512); } set { IntegrateIntoAddress(16, value ? 512 : 0, 512); } }

        [Category("Functions")]
        [DisplayName("Hide Pressure")]
        [Addressed(16)]
        [BitSetValue(256)]
        public virtual bool HidePressure { get { return (GetAddress(16)).BitIsSet(256); } set { IntegrateIntoAddress(16, value ? 256 : 0, 256); } }

        /// <summary>
        /// Uses bit 256 of register 18, with the same masked write as the register 16 flags.
        /// </summary>
        [Category("Functions")]
        [DisplayName("Inverted Control Option")]
        [Addressed(18)]
        [BitSetValue(256)]
        public virtual bool InvertedControlOption { get { return (GetAddress(18)).BitIsSet(256); } set { IntegrateIntoAddress(18, value ? 256 : 0, 256); } }

        /// <summary>
        /// Compares the whole of register 48 with 8192, not one bit, so any units, places or input
        /// bits set in that register make this false.
        /// </summary>
        [Browsable(false)]
        [Addressed(48)]
        [BitSetValue(8192)]
        public virtual bool HideTotalizer { get { return (GetAddress(48)).Value == 8192; } }

        /// <summary>
        /// True only when the quantity is enabled and not hidden. HasParameter uses these flags to
        /// decide which tokens a poll reply carries, so changing one shifts how
        /// ParsePollStringIntoDataFrame reads the reply.
        /// </summary>
        [Browsable(false)]
        [Addressed(16)]
        public virtual bool HasPressure
        {
            get { return PressureEnabled && !HidePressure; }
        }

        [Browsable(false)]
        [Addressed(16)]
        public virtual bool HasTemperature
        {
            get { return TemperatureEnabled && !HideTemperature; }
        }

        [Browsable(false)]
        [Addressed(16)]
        public virtual bool HasVolumetricFlow
        {
            get { return VolumetricEnabled && !HideVolumetric; }
        }

        [Browsable(false)]
        [Addressed(16)]
        public virtual bool HasMassFlow
        {
            get { return MassEnabled && !HideMass; }
        }

        /// <summary>
        /// True whenever a control type is read, which is the same test IsController uses.
        /// </summary>
        [Browsable(false)]
        public virtual bool HasSetPoint
        {
            get { return ControlType.HasValue; }
        }
        
        /// <summary>
        /// Requires a totalizer input in register 48 and the hide test to be false. Both come from
        /// the same register.
        /// </summary>
        [Browsable(false)]
        public virtual bool HasTotal
        {
            get { return TotalizerInput.HasValue && !HideTotalizer; }
        }

        [Browsable(false)]
        [Addressed(16)]
        public virtual bool HasGas
        {
            get { return GasSelectEnabled && !HideGas; }
        }

        /// <summary>
        /// Bit 32768 of register 19. HasParameter uses it to decide whether the poll reply carries
        /// a valve drive token.
        /// </summary>
        [Browsable(false)]
        [Addressed(19)]
        public virtual bool ValveDriveEnabled { get { return (GetAddress(19)).BitIsSet(32768); } set { IntegrateIntoAddress(19, value ? 32768 : 0, 32768); } }

        [Category("\t\t\tController")]
        [DisplayName("Control Type")]
        [Addressed(20)]
        [Addressed(122)]
        [Addressed(38)]
        public virtual MeasurementType? ControlType 
        { 
            // Tests register 20 in the order mass, volumetric, temperature, pressure and returns
            // the first match, or null when none match. The register poller refreshes this entry
            // every 5 seconds.
            get 
            {
                EPROMAddress controlSetup = GetAddress(20);
                if (controlSetup.BitIsSet(1024))
                    return MeasurementType.MassFlow;
                if (controlSetup.BitIsSet(768))
                    return MeasurementType.VolumetricFlow;
                if (controlSetup.BitIsSet(512))
                    return MeasurementType.Temperature;
                if (controlSetup.BitIsSet(256))
                    return MeasurementType.Pressure;
                return null;
            } set
            {
                // Register 38 is read even when the pressure branch is not taken, so this setter
                // always needs that register.
                EPROMAddress pressureType = GetAddress(38);
                var controlCode = 0;
                switch (value)
                {
                    case null:
                        controlCode = 0;
                        break;
                    case MeasurementType.MassFlow:
                        controlCode = Is6VOrHigher ? 37 : 1024;
                        break;
                    case MeasurementType.VolumetricFlow:
                        controlCode = Is6VOrHigher ? 36 : 768;
                        break;
                    case MeasurementType.Temperature:
                        controlCode = 512;
                        break;
                    case MeasurementType.Pressure:
                        // On 6V units the pressure code follows bits 0 and 14 of register 38: 0
                        // gives 38, bit 0 alone gives 34, bit 14 alone gives 39, and both bits
                        // give 34. PressureScale maps the same bits to Units 6, 2 and 7.
                        if (Is6VOrHigher)
                            switch (pressureType.Value & 16385)
                            {
                                case 0:
                                    controlCode = 38;
                                    break;
                                case 1:
                                    controlCode = 34;
                                    break;
                                case 16384:
                                    controlCode = 39;
                                    break;
                                default:
                                    controlCode = 34;
                                    break;
                            }
                        else
                            controlCode = 256;
                        break;
                    default:
                        throw new ArgumentException("Unable to set the control type to " + value.ToString() + ". It is not a recognized control type value.");
                }
                // On 6V units every control type but temperature is written whole to register 122,
                // leaving register 20 as it was. Otherwise the code is merged into bits 8 to 10 of
                // register 20 (mask 0x700). For example, 1024 for mass flow sets bit 10 and clears
                // bits 8 and 9.
                if (Is6VOrHigher && value != MeasurementType.Temperature)
                    SetAddress(122, controlCode);
                else
                    IntegrateIntoAddress(20, controlCode, 0x700);
            } 
        }

        /// <summary>
        /// Assigning null throws, because the setter reads value.Value.
        /// </summary>
        [Category("\t\t\tController")]
        [DisplayName("P")]
        [Addressed(21)]
        public virtual int? ProportionalControlVariable { get { return (GetAddress(21)).Value; } set { SetAddress(21, value.Value); } }

        [Category("\t\t\tController")]
        [DisplayName("D")]
        [Addressed(22)]
        public virtual int? DifferentialControlVariable { get { return (GetAddress(22)).Value; } set { SetAddress(22, value.Value); } }

        /// <summary>
        /// When register 85 was loaded, the value is written as given. Otherwise its lowest bit is
        /// forced to match the PID type, because PIDType reads bit 0 of register 23 in that case.
        /// For example, 10 becomes 11 under PD2I, and 11 becomes 10 under PDF.
        /// </summary>
        [Category("\t\t\tController")]
        [DisplayName("I")]
        [Addressed(23)]
        public virtual int? IntegralControlVariable
        {
            get { return (GetAddress(23)).Value; }
            set
            {
                if (Addresses.Contains(85))
                {
                    // If reading register 85 throws, the error is logged and the parity rule below
                    // is applied instead.
                    try { var Address85 = GetAddress(85); SetAddress(23, value.Value); return; }
                    catch (Exception ex) { DebugLogger.Log("Failed to set acceleration control variable: ", ex); }
                }
                if (PIDType == PIDType.PD2I && value % 2 == 0) value += 1;
                if (PIDType == PIDType.PDF && value % 2 == 1) value -= 1;
                SetAddress(23, value.Value);
            }
        }

        [Category("\t\t\tController")]
        [DisplayName("PID Type")]
        [Addressed(23)]
        public virtual PIDType PIDType
        {
            get
            {
                if (Addresses.Contains(85))
                {
                    // With register 85, a low-two-bit value of 2 means PD2I and 0 or 1 means PDF.
                    // A value of 3 falls through to bit 0 of register 23.
                    try { var Address85 = GetAddress(85); if ((Address85 & 3) == 2) return PIDType.PD2I; if ((Address85 & 3) == 0 || (Address85 & 3) == 1) return PIDType.PDF; }
                    catch (Exception ex) { DebugLogger.Log("Failed to get PIDType: ", ex);  }
                }
                if ((GetAddress(23) & 1) == 1)
                    return PIDType.PD2I;
                return PIDType.PDF;
            }
            set
            {
                if(Addresses.Contains(85))
                {
                    // Writes 2 for PD2I or 1 for PDF into the low two bits of register 85. A
                    // failed write is logged and bit 0 of register 23 is set instead.
                    try { IntegrateIntoAddress(85, value == PIDType.PD2I ? 2 : 1, 3); return; }
                    catch (Exception ex) { DebugLogger.Log("Failed to set PIDType: ", ex); }
                }
                IntegrateIntoAddress(23, value == PIDType.PDF ? 0 : 1, 1);
            }
        }

        /// <summary>
        /// Uses entry 15 of the 6V Units dictionary. When Units is null or lacks that key, the
        /// exception is logged and the pressure scale is returned instead.
        /// </summary>
        public virtual Scale BaroPressureScale
        {
            get
            {
                try
                { return Units[15]; }
                catch (Exception ex)
                { DebugLogger.Log("Failed to get baro pressure.", ex); }
                return PressureScale;
            }
        }

        [Category("\t\t\t\t\tScales")]
        [DisplayName("Pressure Scale")]
        [TypeConverter(typeof(ScaleTypeConverter))]
        [Addressed(40)]
        public virtual Scale PressureScale {
            // The try statement is the whole body of the if. On units below 6V, or when reading
            // Units throws, control falls through to the register 40 decode below.
            get {
                if (Is6VOrHigher)
                    try
                    {
                        var pressType = GetAddress(38).Value & 16385;
                        switch(pressType)
                        {
                            case 0:
                                return Units[6];
                            case 1:
                                return Units[2];
                            case 16384:
                                return Units[7];
                            default:
                                return Units[2];
                        }

                    } catch(Exception ex) { DebugLogger.Log("Failed to get pressure type indicator (address 38) for 6V: ", ex); }
                int addValue = GetAddress(40).Value;
                // The low three bits hold the decimal places, capped at 4, so stored values 5 to 7
                // read as 4. For register value 10243, the places are 3, the masked value is
                // 10240, 10240 / 2.048 = 5000, and 5000 / 1000 gives a range of 5.
                int places = (addValue & 0x0007) > 4 ? 4 : (addValue & 0x0007);
                return new Scale(((decimal)(addValue & 0xFFF0) / 2.048m) / (decimal)Math.Pow(10, places), PressureUnits, places);
            }
            set {
                // The units go into register 45 before the range goes into register 40, so the two
                // are separate device writes.
                PressureUnits = value.Units;
                // Encodes the inverse of the getter. For a range of 100 at 2 places, 10000 * 2.048
                // = 20480, plus 8 + 2 gives 20490. The added 8 sets bit 3, which the decode mask
                // leaves out. The product is cut to the bits from 0x0010 up, so it cannot run into
                // the places: the range is kept to a step of 16 / 2.048 / 10^places.
                var bin = 8 + value.DecimalPlaces;
                // Only the pressure setter takes the absolute value here, so a negative range is
                // stored as positive.
                var range = Math.Abs((int)(value.Range * (decimal)Math.Pow(10, value.DecimalPlaces)));
                bin += (int)(range * 2.048) & 0xFFF0;
                SetAddress(40, bin);
            }
        }

        [Category("\t\t\t\t\tScales")]
        [DisplayName("Mass Scale")]
        [TypeConverter(typeof(ScaleTypeConverter))]
        [Addressed(44)]
        public virtual Scale MassScale {
            // 6V units take the scale from entry 5 of Units. Other units, or a failed lookup,
            // decode register 44 the same way pressure decodes register 40.
            get {
                if (Is6VOrHigher)
                    try { return Units[5]; }
                    catch (Exception ex) { DebugLogger.Log("Failed to get mass units for 6V: ", ex); }
                int addValue = GetAddress(44).Value;
                int places = (addValue & 0x0007) > 4 ? 4 : (addValue & 0x0007);
                return new Scale(((decimal)(addValue & 0xFFF0) / 2.048m) / (decimal)Math.Pow(10, places), MassUnits, places);
            }
            set {
                MassUnits = value.Units;
                var bin = 8 + value.DecimalPlaces;
                // Same encoding as the pressure scale: 8 + places + ((int)(range * 10^places *
                // 2.048) & 0xFFF0).
                var range = (int)(value.Range * (decimal)Math.Pow(10, value.DecimalPlaces));
                bin += (int)(range * 2.048) & 0xFFF0;
                SetAddress(44, bin);
            }
        }

        [Category("\t\t\t\t\tScales")]
        [DisplayName("Volumetric Scale")]
        [TypeConverter(typeof(ScaleTypeConverter))]
        [Addressed(32)]
        public virtual Scale VolumetricScale {
            // 6V units use entry 4 of Units. Otherwise register 32 is decoded like register 40.
            get {
                if (Is6VOrHigher)
                    try { return Units[4]; }
                    catch (Exception ex) { DebugLogger.Log("Failed to get volumetric units for 6V: ", ex); }
                int addValue = GetAddress(32).Value;
                int places = (addValue & 0x0007) > 4 ? 4 : ((addValue & 0x0007));
                return new Scale(((decimal)(addValue & 0xFFF0) / 2.048m) / (decimal)Math.Pow(10, places), VolumetricUnits, places);
            }
            set {
                VolumetricUnits = value.Units;
                // For a range of 50 at 1 place: bin starts at 9, range becomes 500, 500 * 2.048 =
                // 1024 stays 1024 under the mask, and 1033 is written. Reading it back gives
                // places 1 and 1024 / 2.048 / 10 = 50.
                var bin = 8 + value.DecimalPlaces;
                var range = (int)(value.Range * (decimal)Math.Pow(10, value.DecimalPlaces));
                bin += (int)(range * 2.048) & 0xFFF0;
                SetAddress(32, bin);
            }
        }

        [Category("\t\t\t\t\t\tUnits")]
        [DisplayName("Pressure Units")]
        [Addressed(45)]
        [Addressed(38)]
        public virtual string PressureUnits { 
            // Register 45 packs the unit codes: pressure in mask 0x0F, temperature in 0x30,
            // volumetric in 0xF40 and mass in 0xF080. Each property reads and writes only its own
            // mask.
            get {
                if (Is6VOrHigher)
                    try 
                    {
                        var pressType = GetAddress(38).Value & 16385;
                        switch (pressType)
                        {
                            case 0:
                                return Units[6].Units;
                            case 1:
                                return Units[2].Units;
                            case 16384:
                                return Units[7].Units;
                            default:
                                return Units[2].Units;
                        }
                    }
                    catch (Exception ex) { DebugLogger.Log("Failed to get pressure type indicator (address 38) for 6V: ", ex); }
                // On units below 6V, or after a failed Units lookup, the low nibble of register 45
                // is looked up as a pressure unit. A code with no match throws.
                var addValue = (GetAddress(45)) & 0x0F;
                Unit u = PossibleUnitValues.FindByAddressValue(addValue, MeasurementType.Pressure);
                if(u == null)
                    throw new NullReferenceException("Unable to get the pressure units.  There are no units that have a value of " + addValue.ToString() + " in the list of available units.");
                return u.Label;
            } 
            set {
                // An unknown label throws before anything is written. A known label's code is
                // merged into the low nibble of register 45.
                Unit u = PossibleUnitValues.FindByLabel(value, MeasurementType.Pressure);
                if(u == null)
                    throw new Exception("Unknown pressure units " + value + ".");
                IntegrateIntoAddress(45, u.AddressValue, 0x0F);
            } 
        }

        [Category("\t\t\t\t\t\tUnits")]
        [DisplayName("Mass Units")]
        [Addressed(45)]
        public virtual string MassUnits {
            get {
                if (Is6VOrHigher)
                    try { return Units[5].Units; }
                    catch (Exception ex) { DebugLogger.Log("Failed to get mass units for 6V: ", ex); }
                // Mass units use mask 0xF080 of register 45. The masked value is looked up as a
                // mass-flow unit.
                var addValue = (GetAddress(45)) & 0xF080;
                Unit u = PossibleUnitValues.FindByAddressValue(addValue, MeasurementType.MassFlow);
                if(u == null)
                    throw new NullReferenceException("Unable to get the mass units.  There are no units that have a value of " + addValue.ToString() + " in the list of available units.");
                return u.Label;
            } 
            set {
                Unit u = PossibleUnitValues.FindByLabel(value, MeasurementType.MassFlow);
                if(u == null)
                    throw new NullReferenceException("Unable to set the mass units to " + value + ".  The units are not in the list of available units.");
                IntegrateIntoAddress(45, u.AddressValue, 0xF080);
            } 
        }

        [Category("\t\t\t\t\t\tUnits")]
        [DisplayName("Volumetric Units")]
        [Addressed(45)]
        public virtual string VolumetricUnits {
            get {
                if (Is6VOrHigher)
                    try { return Units[4].Units; }
                    catch (Exception ex) { DebugLogger.Log("Failed to get volumetric units for 6V: ", ex); }
                // Volumetric units use mask 0xF40 of register 45, and the setter writes under the
                // same mask.
                var addValue = (GetAddress(45)) & 0xF40;
                Unit u = PossibleUnitValues.FindByAddressValue(addValue, MeasurementType.VolumetricFlow);
                if(u == null)
                    throw new NullReferenceException("Unable to get the volumetric units.  There are no units that have a value of " + addValue.ToString() + " in the list of available units.");
                return u.Label;
            } 
            set {
                Unit u = PossibleUnitValues.FindByLabel(value, MeasurementType.VolumetricFlow);
                if(u == null)
                    throw new NullReferenceException("Unable to set the volumetric units to " + value + ".  The units are not in the list of available units.");
                IntegrateIntoAddress(45, u.AddressValue, 0xF40);
            } 
        }

        [Category("\t\t\t\t\t\tUnits")]
        [DisplayName("Temperature Units")]
        [Addressed(45)]
        public virtual string TemperatureUnits {
            get {
                if (Is6VOrHigher)
                    try { return Units[3].Units; }
                    catch (Exception ex) { DebugLogger.Log("Failed to get temperature units for 6v: ", ex); }
                // Bits 4 and 5 of register 45 select the temperature unit: 0 is °C, 16 is K, 32 is
                // °F and 48 is °R.
                var addValue = (GetAddress(45)) & 0x30;
                switch (addValue) {
                    case 0:
                        return "°C";
                    case 16:
                        return "K";
                    case 32:
                        return "°F";
                    case 48:
                        return "°R";
                    default:
                        return "°C";
                }
            } set { } 
        }

        [Category("\t\t\t\t\t\t\tGeneral")]
        [DisplayName("Selected Gas")]
        [Addressed(46)]
        [TypeConverter(typeof(GasTypeConverter))]
        public virtual Gas SelectedGas { 
            // The gas number is the low byte of register 46, looked up in AvailableGasses. With no
            // match, a poll is sent and the gas is matched by the short name in the reply. If that
            // also fails, an exception is thrown.
            get {
                if (!HasGas)
                    return null;
                if (AvailableGasses == null || AvailableGasses.Count == 0)
                    throw new NullReferenceException("The collection of available gases has not been set.");
                var addValue = (GetAddress(46)) & 0xFF;
                Gas g = AvailableGasses.FindByGasNumber(addValue);
                if (g == null) {
                    // Might be a custom gas, try to read the gas from the poll string
                    var readGas = Poll()?.Gas;
                    g = AvailableGasses.FindByShortGasName(readGas);
                    if(g == null)
                        throw new Exception("Could not find a gas that matches the address value of " + addValue.ToString());
                }
                return g;
            }
            set { 
                // Both checks run before any lookup, so a device with gas hidden or disabled
                // throws instead of writing.
                if(!HasGas)
                    throw new InvalidOperationException("Unable to change the gas. The device is not tracking the gas.");
                if(!GasSelectEnabled)
                    throw new InvalidOperationException("Unable to change the gas. The device does not have gas selection enabled.");
                // Check to see if the value was passed by gas number
                Gas g = value;
                // When the number is out of range, the gas is matched by short name, trimmed and
                // case-insensitive. With no match the setter returns and register 46 keeps its
                // value.
                if (value.GasNumber < 0 || value.GasNumber > 65545) {
                    g = AvailableGasses.FirstOrDefault(g2 => g2.ShortGasName.ToLower() == value.ShortGasName.Trim().ToLower());
                    if (g == null)
                        return;
                }
                // Only the low byte of register 46 is replaced (mask 0xFF), which keeps the upper
                // byte. The constructor's legacy gas scan also preserves that byte.
                if (g != null && g.GasNumber >= 0 && g.GasNumber <= 65535)
                    IntegrateIntoAddress(46, g.GasNumber, 0xFF);
                } 
            }

        [Category("Totalizer")]
        [Browsable(false)]
        [Addressed(48)]
        public virtual MeasurementType? TotalizerInput {
            // Bit 512 of register 48 selects mass flow and bit 256 selects volumetric flow; mass
            // is checked first.
            get {
                EPROMAddress ea = GetAddress(48);
                if (ea.BitIsSet(512))
                    return MeasurementType.MassFlow;
                if (ea.BitIsSet(256))
                    return MeasurementType.VolumetricFlow; 
                return null;
            } 
            set {
                int newVal;
                switch (value) {
                    case null:
                        newVal = 0;
                        break;
                    case MeasurementType.MassFlow:
                        newVal = 512;
                        break;
                    case MeasurementType.VolumetricFlow:
                        newVal = 256;
                        break;
                    default:
                        throw new ArgumentException("Invalid parameter type for totalizer.");
                }
                // The write uses mask 0x300, so null clears both input bits and each other value
                // sets exactly one.
                IntegrateIntoAddress(48, newVal, 0x300);  
            } 
        }

        [Category("Totalizer")]
        [Browsable(false)]
        [Addressed(48)]
        public virtual Scale TotalizerScale {
            get {
                // Returns null when no totalizer input is set. The range is fixed at 999999
                // shifted by the places: places 2 gives 9999.99, and places 4 gives 99.9999.
                if (TotalizerInput.HasValue) {
                    string units = null;
                    // On 6V units, entry 8 of Units is used for volumetric totals and entry 9 for
                    // mass totals. A failed lookup leaves units null, and the register lookup
                    // below is used.
                    if (Is6VOrHigher)
                        try {
                            if(TotalizerInput == MeasurementType.VolumetricFlow)
                                units = Units[8].Units;
                            else if(TotalizerInput == MeasurementType.MassFlow)
                                units = Units[9].Units;
                        }
                        catch (Exception ex) { DebugLogger.Log("Failed to get totalizer units for 6V: ", ex); }
                    var addValue = (GetAddress(48)).Value;
                    int places = (addValue & 0x07) > 4 ? 4 : (addValue & 0x07);
                    var range = (decimal)999999 / (decimal)Math.Pow(10, places);
                    if (units == null) {
                        // Bits 4 to 7 of register 48 hold the unit code. The lookup is repeated
                        // with mass flow when the input is mass, and a missing unit throws.
                        Unit u = PossibleUnitValues.FindByAddressValue(addValue & 0xF0, MeasurementType.Total, MeasurementType.VolumetricFlow);
                        if (TotalizerInput == MeasurementType.MassFlow)
                            u = PossibleUnitValues.FindByAddressValue(addValue & 0xF0, MeasurementType.Total, MeasurementType.MassFlow);
                        if(u == null)
                            throw new Exception("Unable to find the correct totalizer units.");
                        return new Scale(range, u.Label, places);
                    } else
                        return new Scale(range, units, places);
                } else
                    return null;
            } 
            set {
                // Writes the units and the places to register 48 as two separate masked writes, so
                // the input and hide bits are untouched.
                int places = value.DecimalPlaces;
                var units = value.Units;
                // SwitchUnits returns -1 for an unmatched label, which is refused. The unit code
                // goes into bits 0xF0, the bits the getter reads.
                var unitCode = SwitchUnits(units);
                if (unitCode < 0)
                    throw new ArgumentException("Unable to set the totalizer units to " + units + ".");
                IntegrateIntoAddress(48, unitCode, 0xF0);
                IntegrateIntoAddress(48, places, 0x07);
            } 
        }

        [Category("\t\t\t\t\t\t\tController")]
        [DisplayName("Valve Offset")]
        [Addressed(53)]
        public virtual int ValveOffset { get { return (GetAddress(53)).Value; } set { SetAddress(53, value); } }

        [Category("\t\t\t\t\t\t\tGeneral")]
        [DisplayName("Sales Order (SO1XXXXX)")]
        [Addressed(67)]
        public virtual int SalesOrderNumber { get { return 300000 + (GetAddress(67)).Value; } set { if (value >= 300000) SetAddress(67, value - 300000); else SetAddress(67, value); } }

        [Category("\t\t\t\t\t\t\tGeneral")]
        [DisplayName("Serial Number")]
        [Addressed(76)]
        public virtual int SerialNumber { get { return (GetAddress(76)).Value; } set { SetAddress(76, value); } }

        [Category("\t\t\t\t\tScales")]
        [DisplayName("Temperature Scale")]
        public virtual Scale TemperatureScale { get { return new Scale(80, TemperatureUnits, 2); } }

        /// <summary>
        /// Returns null for non-controllers. Callers that use .Range must check for null first.
        /// </summary>
        [Browsable(false)]
        public virtual Scale SetPointScale {
            get {
                switch (ControlType) {
                    case MeasurementType.MassFlow:
                        return MassScale;
                    case MeasurementType.VolumetricFlow:
                        return VolumetricScale;
                    case MeasurementType.Pressure:
                        return PressureScale;
                    case MeasurementType.Temperature:
                        return TemperatureScale;
                }
                return null;
            } 
        }

        [Browsable(false)]
        public virtual bool IsController {
            get {
                return ControlType.HasValue;
            } 
        }

        /// <summary>
        /// Matches labels by substring, so the order of tests decides the code. On the mass side
        /// "kscf" is tested before "scf", so "kscf" gives 192 rather than 64, and "sulp" is tested
        /// before "slp". On the volumetric side "mltr" is tested before "ltr", so "mltr" gives 112,
        /// while "lpm" gives 32. With no totalizer input or no match, the result is -1.
        /// </summary>
        private int SwitchUnits(string units) {
            var newUnits = units.ToLower();
            switch (TotalizerInput) {
                case MeasurementType.MassFlow:
                    if (newUnits.Contains("scc"))
                        return 0;
                    if (newUnits.Contains("sulp"))
                        return 16;
                    if (newUnits.Contains("slp"))
                        return 32;
                    if (newUnits.Contains("nlp"))
                        return 32;
                    if (newUnits.Contains("sci"))
                        return 48;
                    if (newUnits.Contains("kscf"))
                        return 192;
                    if (newUnits.Contains("scf"))
                        return 64;
                    if (newUnits.Contains("ncm"))
                        return 80;
                    if (newUnits.Contains("grams"))
                        return 96;
                    if (newUnits.Contains("kg"))
                        return 112;
                    if (newUnits.Contains("lbs"))
                        return 128;
                    if (newUnits.Contains("mg"))
                        return 144;
                    if (newUnits.Contains("scm"))
                        return 160;
                    if (newUnits.Contains("smltr"))
                        return 176;
                    if (newUnits.Contains("smlpm"))
                        return 176;
                    break;
                case MeasurementType.VolumetricFlow:
                    if (newUnits.Contains("cc"))
                        return 0;
                    if (newUnits.Contains("ulp"))
                        return 16; 
                    if(newUnits.Contains("ultr"))
                        return 16; 
                    if (newUnits.Contains("mltr"))
                        return 112;
                    if (newUnits.Contains("lp"))
                        return 32; 
                    if (newUnits.Contains("ltr"))
                        return 32; 
                    if (newUnits.Contains("ci"))
                        return 48;
                    if (newUnits.Contains("cf"))
                        return 64; 
                    if (newUnits.Contains("cm"))
                        return 80;
                    if (newUnits.Contains("gal"))
                        return 96;
                    if (newUnits.Contains("up"))
                        return 128;
                    if (newUnits.Contains("lbs"))
                        return 128;
                    break;
            }
            return -1;
        }

        /// <summary>
        /// These hold the last value each parser read for a field. A field missing from a poll
        /// keeps its earlier value.
        /// </summary>
        public decimal? LastPressure { get; private set; }
        public decimal? LastTemperature { get; private set; }
        public decimal? LastMassFlow { get; private set; }
        public decimal? LastVolumetricFlow { get; private set; }
        public decimal? LastSetPoint { get; private set; }
        public decimal? LastTotal { get; private set; }
        public decimal? LastValveDrive { get; private set; }
        public string LastGas { get; private set; }
        public DataFrame LastDataFrame { get; private set; }
        public FPDataFrame LastDataFrameFP { get; private set; }
        public FPDataFrame LastMeasurementDataFrameFP { get; private set; }
        /// <summary>
        /// False when no measurement frame has been parsed yet, since the null status does not
        /// equal Measuring.
        /// </summary>
        public bool IsFPMeasurementRunning
        {
            get { return LastMeasurementDataFrameFP?.Status == FPDataFrame.MeasurementStatus.Measuring; }
        }
        /// <summary>
        /// Computed from register 20 in the constructor and in LoadPostSerialization only.
        /// </summary>
        public bool AnalogIOSafe { get; private set; }

        /// <summary>
        /// Decides whether scales and units come from the Units dictionary. It is recomputed on
        /// construction, on LoadPostSerialization and each time Poll brings the device back online.
        /// </summary>
        [DataMember]
        public bool Is6VOrHigher { get; private set; }

        [DataMember]
        public bool IsFP { get; private set; }

        /// <summary>
        /// Null when not running. The Init methods return at once if the task is set, so a poller
        /// is never started twice through them.
        /// </summary>
        private Task UnitPoller { get; set; }
        private Task RegisterPoller { get; set; }

        /// <summary>
        /// The 6V+ unit scales by index, refreshed every 5 seconds by the unit poller.
        /// </summary>
        public Dictionary<int, Scale> Units { get; private set; }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new device, reading its registers and gas table off the device.
        /// </summary>
        /// <param name="deviceIdentifier">The id of the unit.</param>
        public Device(string deviceIdentifier, UnitList possibleUnitValues, ILowLevelDeviceCommunicationProvider lowLevelDeviceCommunicationProvider, Action<string> statusUpdateCallback)
        {
            if (String.IsNullOrEmpty(deviceIdentifier))
                throw new ArgumentNullException("The device identifier cannot be empty.");
            // The identifier prefixes every command string and is the prefix the reply checks look
            // for.
            DeviceIdentifier = deviceIdentifier;
            PossibleUnitValues = possibleUnitValues ?? throw new ArgumentNullException("The possible units cannot be null.");
            LowLevelDeviceCommunicationProvider = lowLevelDeviceCommunicationProvider ?? throw new ArgumentNullException("The communication provider cannot be null.");
            // From here on, every reply the provider reports that starts with this identifier is
            // parsed, updating LastDataFrame or LastDataFrameFP.
            LowLevelDeviceCommunicationProvider.OnQueryComplete += LowLeveQueryComplete;

            LastDataFrame = new DataFrame();

            ChangeStatus("Loading device " + DeviceIdentifier, statusUpdateCallback);

            ChangeStatus("Loading registers", statusUpdateCallback);
            Addresses = new EPROMAddressCollection();
            try
            {
                // Registers 16 to 79 are read one at a time, each with up to five tries, and any
                // failure aborts construction. Register 85 is read separately, and a failure there
                // is only logged. As a result, Addresses.Contains(85) tells PIDType and
                // IntegralControlVariable whether that register exists.
                for (var i = 16; i <= 79; i++)
                    Addresses.Add(i, ReadAddress(i));
                // Add 6V+ registers where necessary
                try
                {
                    var addresses = new List<int> { 85 };
                    foreach (var a in addresses)
                        Addresses.Add(a, ReadAddress(a));
                } catch(Exception ex) { DebugLogger.Log("Failed to read addresses during construction: ", ex); }
            }
            catch (Exception ex)
            {
                DebugLogger.Log("Failed to load registers for device: ", ex);
                throw new Exception("Unable to load the registers on device " + DeviceIdentifier + ".", ex);
            }

            ChangeStatus("Loading Gas Table", statusUpdateCallback);
            GasList gases = new GasList();

            // A non-empty reply to the "G" config query means the device can list its gases in one
            // call. Otherwise the legacy scan below is used.
            if (!string.IsNullOrEmpty(ReadConfig("G", 0)))
            {
                var gasTable = GetGasList();
                if (gasTable.Count > 0)
                {
                    foreach (var gas in gasTable)
                        gases.Add(gas.Key, gas.Value);
                }
            }
            else // Legacy gas table query.
            {
                // The scan writes gas numbers 0 to 49 into register 46, keeping the high byte, and
                // polls after each write to read the gas name shown. These writes go straight to
                // the device and leave the Addresses cache as loaded above. The final write
                // restores the original value.
                var origGasMode = ReadAddress(46);
                var highByte = origGasMode & 0xFF00;
                for (var i = 0; i < 50; i++)
                {
                    // Waits 15 ms between steps. The first failure logs the error and ends the
                    // scan, and the restore below still runs.
                    Thread.Sleep(15);
                    try
                    {
                        WriteAddress(46, i + highByte);
                        // CurrentGas returns null when gas is not shown, so nothing is added in
                        // that case. The first successful poll also sets IsOnline and runs the
                        // version checks inside Poll.
                        var gas = CurrentGas;
                        // Empty names and the placeholder reply "??GAS??" are skipped.
                        if (!string.IsNullOrEmpty(gas) && gas != "??GAS??")
                            gases.Add(i, gas);
                    }
                    catch (Exception ex)
                    { DebugLogger.Log("Failed to set gas during legacy gas table query: ", ex); break; }
                }
                WriteAddress(46, origGasMode);
            }
            if (gases.Count > 30 || gases.Count < 30)
                HasCustomGasList = true;
            AvailableGasses = gases;
            
            ChangeStatus("End loading device " + DeviceIdentifier, statusUpdateCallback);
                                  
            // These checks run after the registers and gas table are loaded. CheckAnalogIOSafe
            // reads register 20 from the cache filled above.
            AnalogIOSafe = CheckAnalogIOSafe();

            Is6VOrHigher = Check6VOrHigher();

            IsFP = CheckFP();

            // The units poller runs only on 6V-or-higher units, while the register poller runs on
            // every device.
            if (Is6VOrHigher)
                InitUnitPoller();
            // Start Volatile Register Poller
            InitRegisterPoller();
        }

        /// <summary>
        /// The finalizer only cancels the pollers. Removing the provider handler is left to
        /// Dispose.
        /// </summary>
        ~Device()
        {
            StopUnitPoller();
            StopRegisterPoller();
            
        }

        private bool CheckAnalogIOSafe()
        {
            var controlSetup = GetAddress(20);
            // Requires BitIsSet(14) to be false and both bits 2 and 32 of register 20 to be set,
            // since 34 is 32 + 2.
            return !controlSetup.BitIsSet(14) && (controlSetup & 34) == 34;
        }

        public double ReadAnalogInputVolts(double lowVolts, double highVolts)
        {
            // Register 7 is always re-read. Its raw value 0 to 65535 maps linearly onto lowVolts
            // to highVolts: with 0 to 5 V, a raw 13107 is 0.2 of full scale and returns 1.0 V.
            var analogInput = GetAddress(7, true);
            var range = highVolts - lowVolts;
            return lowVolts + range * ((double)analogInput.Value / 65535.0);
        }

        public void SetPrimaryAnalogOutputVolts(double lowVolts, double highVolts, double volts)
        {
            var range = highVolts - lowVolts;
            // Maps volts onto 0 to 25600 counts and truncates. For a 0 to 10 V range, 2.5 V writes
            // 6400 to register 82. Volts outside the range give counts outside 0 to 25600.
            SetAddress(82, (int)(((volts - lowVolts) / range) * 25600.0));
        }

        public void SetSecondaryAnalogOutputVolts(double lowScale, double highScale, double volts)
        {
            var range = highScale - lowScale;
            // Same mapping as the primary output, written to register 83.
            SetAddress(83, (int)(((volts - lowScale) / range) * 25600.0));
        }

        private bool Check6VOrHigher()
        {
            try
            {
                // Sends the "ve" query and strips a leading identifier from the reply. Leading
                // digits are then parsed, so a body starting "10" gives 10 and passes the test.
                var version = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "ve\r").Trim();
                if (version.StartsWith(DeviceIdentifier))
					version = version.Substring(DeviceIdentifier.Length).Trim();
                // The character set is the digits '0' to '9'. A reply with no leading digit yields
                // an empty string, which makes Int32.Parse throw, and the method returns false.
                var versionNumber = new String(version.TakeWhile(c => Enumerable.Range(0, 10).Select(x => x.ToString()[0] ).Contains(c)).ToArray());
                return Int32.Parse(versionNumber) >= 6;
            }
            catch (Exception ex) { DebugLogger.Log("Failed to check for 6V support: ", ex); return false; }
            
        }

        private bool CheckFP()
        {
            try
            {
                // Sends its own "ve" query and reports true when the reply contains "N" followed
                // by two or more digits. A failed exchange is logged and reported as false.
                return new System.Text.RegularExpressions.Regex(@"N\d\d+").Match(LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "ve\r")).Success;
            }
            catch (Exception ex) { DebugLogger.Log("Failed to check for FP support: ", ex); return false; }

        }

        public void FPStartMeasurement(int seconds)
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            var response = "";

            // Retries only while the reply is empty. A transport exception ends the tries at once
            // and is thrown to the caller.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    // The lock serializes this exchange with the other code in this class that
                    // locks on the provider instance.
                    lock (LowLevelDeviceCommunicationProvider)
                        response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "mb " + seconds.ToString() + "\r");
                }
                catch (Exception ex) { DebugLogger.Log("Failed to start FP measurement: ", ex); throw new Exception("Unable to start FP measurement. The device did not respond.", ex); }
                if (!String.IsNullOrEmpty(response))
                    break;
            }
            
            if (String.IsNullOrEmpty(response))
                throw new NullReferenceException("The device did not respond to " + DeviceIdentifier + "mb " + seconds.ToString());

            // The method returns once the start command is answered. A background loop then polls
            // the measurement frame every 50 ms, raises FPMeasurementUpdated after each poll, and
            // stops when the status is no longer Measuring. FPMeasurementCompleted gets the start
            // and end tick counts only when the last status is Completed.
            var startTime = Environment.TickCount;
            Task.Run(async () =>
            {
                do
                {
                    // A failed poll is shown, logged and reported through FPMeasurementFailed. An
                    // abort is then sent, and the loop ends whether or not the abort succeeds.
                    try { PollFPMeasurementFrame(); }
                    catch (Exception ex)
                    {
                        ExceptionViewer.GlobalExceptionViewer.Show(ex);
                        DebugLogger.Log("Failed to get FP measurement data:", ex);
                        FPMeasurementFailed?.Invoke("Failed to get measurement data. Aborting measurement.");
                        try
                        {
                            FPAbortMeasurement();
                            break;
                        }
                        catch (Exception ex2)
                        {
                            ExceptionViewer.GlobalExceptionViewer.Show(ex2);
                            DebugLogger.Log("Failed to abort measurement:", ex2);
                            break;
                        }
                    }

                    {
                        // Uses the frame the measurement parser stored, so the event fires on
                        // every pass even when the frame has not changed.
                        var nextFrame = LastMeasurementDataFrameFP;
                        if (nextFrame != null)
                            FPMeasurementUpdated?.Invoke(nextFrame);
                    }
                    await Task.Delay(50);

                } while (LastMeasurementDataFrameFP.Status == FPDataFrame.MeasurementStatus.Measuring);
                if (LastMeasurementDataFrameFP.Status == FPDataFrame.MeasurementStatus.Completed)
                    FPMeasurementCompleted?.Invoke(LastMeasurementDataFrameFP, startTime, Environment.TickCount);
            });
            
        }

        public void FPAbortMeasurement()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            var response = "";
            // Same retry rule as the start command: empty replies are retried up to three times,
            // and a transport exception is thrown at once.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    lock (LowLevelDeviceCommunicationProvider)
                        response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "ma\r");
                }
                catch (Exception ex) { DebugLogger.Log("Failed to abort FP measurement: ", ex); throw new Exception("Unable to abort FP measurement. The device did not respond.", ex); }

                if (!String.IsNullOrEmpty(response))
                    break;
            }

            if (String.IsNullOrEmpty(response))
                throw new NullReferenceException("The device did not respond to " + DeviceIdentifier + "ma");
        }

        public FPDataFrame PollFPMeasurementFrame()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            var response = "";

            // Sends the "md" query under the same retry rule. The parser also stores the frame in
            // LastMeasurementDataFrameFP, which the measurement loop reads.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    lock (LowLevelDeviceCommunicationProvider)
                        response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "md\r");
                }
                catch (Exception ex) { DebugLogger.Log("Failed to abort FP measurement: ", ex); throw new Exception("Unable to abort FP measurement. The device did not respond.", ex); }

                if (!String.IsNullOrEmpty(response))
                    break;
            }

            if (String.IsNullOrEmpty(response))
                throw new NullReferenceException("The device did not respond to " + DeviceIdentifier + "md");
            return ParseQueryIntoDataFrameFPMeasurement(response);
        }

        /// <summary>
        /// Stops the 5 second unit poller.
        /// </summary>
        public void StopUnitPoller()
        {
            // The task sees the cancel only at the top of its next pass, which can be up to 5
            // seconds later. Clearing the field lets InitUnitPoller start a fresh task with a new
            // source.
            if(UnitPoller != null)
                UnitPollerCancel.Cancel();
            UnitPoller = null;
        }

        /// <summary>
        /// Initializes a poller for 6V+ units, it should only be run if the device connected is 6V or higher
        /// </summary>
        private void InitUnitPoller()
        {
            // Poll calls this each time the device comes back online, so the guard keeps a single
            // running task.
            if (UnitPoller != null)
                return;
            UnitPollerCancel = new CancellationTokenSource();
            UnitPoller = Task.Run(async () =>
            {
                while (true)
                {
                    if (UnitPollerCancel.IsCancellationRequested) break;
                    // Units is replaced whole on each successful read, and a failure keeps the
                    // previous dictionary. Until the first success Units is null, and the 6V
                    // getters catch the resulting exception and fall back to registers.
                    try { Units = Commands6V.GetDataFrameUnits(LowLevelDeviceCommunicationProvider, DeviceIdentifier); }
                    catch (Exception ex) { DebugLogger.Log("Failed to get 6V units: ", ex); }
                    await Task.Delay(TimeSpan.FromMilliseconds(5000));
                }
            });
        }

        public void StopRegisterPoller()
        {
            if (RegisterPoller != null)
                RegisterPollerCancel.Cancel();
            RegisterPoller = null;
        }

        /// <summary>
        /// Re-reads register 20 every 5 seconds and replaces the cached entry. As a result,
        /// ControlType, SetpointIsAnalog and the other register 20 readers see changes made on the
        /// device itself.
        /// </summary>
        private void InitRegisterPoller()
        {
            if (RegisterPoller != null)
                return;
            RegisterPollerCancel = new CancellationTokenSource();
            RegisterPoller = Task.Run(async () =>
            {
                while (true)
                {
                    if (RegisterPollerCancel.IsCancellationRequested) break;
                    try
                    {
                        var volatile_addrs = new List<int> { 20 }; // Control Setup is the only address that appears to change
                        foreach (var i in volatile_addrs)
                        {
                            var v = ReadAddress(i);
                            if (Addresses.Contains(i))
                                Addresses.Remove(i);
                            var eprom = new EPROMAddress(i, v);
                            Addresses.Add(eprom);
                        }
                    } catch(Exception ex) { DebugLogger.Log("Failed to read volatile addresses: ", ex); }
                    await Task.Delay(TimeSpan.FromMilliseconds(5000));
                }
            });
        }

        public virtual void LoadPostSerialization(ILowLevelDeviceCommunicationProvider lowLevelDeviceCommunicationProvider)
        {
            // Called after deserialization to reattach a provider. The device is marked offline
            // until the registers reload and the serial check passes.
            IsOnline = false;
            LowLevelDeviceCommunicationProvider = lowLevelDeviceCommunicationProvider;
            // Holds the deserialized register 76 entry, which is compared with the freshly read
            // serial below.
            var storedSerial = Addresses[76];
            LastDataFrame = new DataFrame();
            Addresses = new EPROMAddressCollection();
            try
            {
                for (var i = 16; i <= 79; i++)
                    Addresses.Add(i, ReadAddress(i));
                // Add 6V+ registers where necessary
                try
                {
                    var addresses = new List<int> { 85 };
                    foreach (var a in addresses)
                        Addresses.Add(a, ReadAddress(a));
                } catch(Exception ex) { DebugLogger.Log("Failed to read additional addresses: ", ex); }
            }
            catch (Exception ex)
            {
                DebugLogger.Log("Failed to load registers for device: ", ex);
                throw new Exception("Unable to load the registers on device " + DeviceIdentifier + ".", ex);
            }
            // A different serial means another unit answers to this identifier, so loading stops
            // before the handler is attached and before IsOnline is set.
            if (storedSerial != Addresses[76].Value)
            {
                throw new Exception("The serial number of the device has changed. The existing serial number was " + (storedSerial) + ". The new serial number is " + Addresses[76].Value.ToString() + ".");
            }

            if(LowLevelDeviceCommunicationProvider != null)
                LowLevelDeviceCommunicationProvider.OnQueryComplete += LowLeveQueryComplete;

            // IsOnline is set here directly, so the next Poll does not repeat the version checks
            // that follow.
            IsOnline = true;
            AnalogIOSafe = CheckAnalogIOSafe();

            Is6VOrHigher = Check6VOrHigher();

            IsFP = CheckFP();

            if (Is6VOrHigher)
                InitUnitPoller();
            // Start Volatile Register Poller
            InitRegisterPoller();
        }

        public virtual int ReadAddress(int location)
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            Exception error = null;
            // Register 92 is read through the decimal reader and truncated to an int. Every other
            // register is parsed as an integer after the same prefix check, with up to five tries.
            if (location != 92)
            {
                for (var x = 0; x < 5; x++)
                {
                    try
                    {
                        var response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "$$R" + location.ToString() + "\r");
                        var audit = "";
                        response.ToCharArray().ToList().ForEach(c =>
                        {
                            if (Char.IsLetterOrDigit(c) || Char.IsPunctuation(c))
                                audit += c.ToString();
                        });
                        var validation = DeviceIdentifier + location.ToString("000");
                        if (!audit.StartsWith(validation))
                            throw new FormatException("Cannot read address " + location.ToString() + ". The response from the device appears to be invalid (" + response + ").");
                        // SplitAtEquals takes the text after the first '=' with letters removed.
                        // For example, "A005 = 1234" yields "1234".
                        return Int32.Parse(SplitAtEquals(response));
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.Log("Failed to read address: ", ex);
                        error = new Exception("Unable to read address " + location.ToString(), ex);
                    }
                }
            }
            else // Use the decimal address reader
            {
                return (int)ReadAddressAsDecimal(location);
            }

            if (error != null)
                throw error;
            throw new Exception("Cannot lock");
        }

        public virtual void WriteAddress(int location, int value)
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");
            
            Exception error = null;
            // Tries up to three times and returns on the first non-empty reply, without checking
            // its content. If all three replies are empty and nothing throws, the method returns
            // quietly. The Addresses cache is not touched here; SetAddress and
            // IntegrateIntoAddress update it.
            for(var x = 0; x < 3; x++)
            {
                try
                {
                    if (!String.IsNullOrEmpty(LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "$$W" + location.ToString() + "=" + value.ToString() + "\r")))
                        return;
                }
                catch (Exception ex)
                { DebugLogger.Log("Failed to write address(Reg" + location.ToString() + "-->" + value.ToString() + "):", ex); error = new Exception("Unable to write address " + location.ToString() + " to " + value.ToString() + ".", ex); }
            }
            if (error != null)
                throw error;
            
        }

        public virtual DataFrame Poll()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            DataFrame pollResponse = null;
            FPDataFrame pollResponseFP = null;
            // Sends the bare identifier as the poll. The first reply that parses ends the tries,
            // and a parse or transport failure is logged before the next try.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    var data = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "\r");
                    if (IsFP)
                        pollResponseFP = ParseQueryIntoDataFrameFP(data);
                    else
                        pollResponse = ParseQueryIntoDataFrame(data);
                    // On the first success after being offline, the online event is raised
                    // asynchronously. The version and FP checks then run again, and the units
                    // poller starts if needed.
                    if (!IsOnline)
                    {
                        IsOnline = true;
                        if (OnDeviceOnlineChanged != null)
                            EventHelper.BeginInvokeHandlerAsync(OnDeviceOnlineChanged, this, new EventArgs<bool>(IsOnline));
                        Is6VOrHigher = Check6VOrHigher();
                        IsFP = CheckFP();
                        if (Is6VOrHigher)
                            InitUnitPoller();
                    }
                    break;
                }
                catch (Exception ex) { DebugLogger.Log("Failed to poll device: " + ex); }
            }
            // && binds tighter than ||, so this reads: online with no parsed frame of the kind the
            // unit uses. After three failed tries an online device goes offline and the event
            // fires once.
            if (IsFP && pollResponseFP == null && IsOnline || !IsFP && pollResponse == null && IsOnline)
            {
                IsOnline = false;
                if (OnDeviceOnlineChanged != null)
                    EventHelper.BeginInvokeHandlerAsync(OnDeviceOnlineChanged, this, new EventArgs<bool>(IsOnline));
            }
            
            // For FP units this returns null; their frame is held only in LastDataFrameFP.
            return pollResponse;
        }

        public virtual void FireDataEvents()
        {
            // Raises the events with the frames already stored by the parsers, without polling.
            // The FP event fires even when no FP frame has been stored.
            if(IsFP)
            {
                FPPollCompleted?.Invoke(LastDataFrameFP);
                return;

            }
            if(LastDataFrame != null)
                OnPollCompleted?.Invoke(this, new EventArgs<DataFrame>(LastDataFrame));
        }

        public virtual void Tare()
        {
            if(LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            // Flow tare takes priority over pressure tare. A device with neither gets no command,
            // and SendData does not wait for a reply.
            if (HasMassFlow || HasVolumetricFlow)
                LowLevelDeviceCommunicationProvider.SendData(DeviceIdentifier + "$$V\r");
            else if (HasPressure)
                LowLevelDeviceCommunicationProvider.SendData(DeviceIdentifier + "$$P\r");
        }

        public virtual void FPTare()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            // Same choice as Tare, but with the FP command strings.
            if (HasMassFlow || HasVolumetricFlow)
                LowLevelDeviceCommunicationProvider.SendData(DeviceIdentifier + "v\r");
            else if (HasPressure)
                LowLevelDeviceCommunicationProvider.SendData(DeviceIdentifier + "pc\r");
        }

        public virtual void ResetTotalizer()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            // The reply is not examined. A transport exception reaches the caller.
            LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "$$T\r");
        }

        public virtual void LockScreen()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            var response = "";
            // Retries empty replies up to three times. A transport exception is wrapped and thrown
            // at once, and three empty replies end in a NullReferenceException.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    lock (LowLevelDeviceCommunicationProvider)
                        response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "$$L\r");
                }
                catch (Exception ex) { DebugLogger.Log("Failed to lock screen: ", ex); throw new Exception("Unable to lock the screen. The device did not respond.", ex); }

                if (!String.IsNullOrEmpty(response))
                    break;
            }

            if (String.IsNullOrEmpty(response))
                throw new NullReferenceException("The device did not respond to " + DeviceIdentifier + "$$L");
        }

        public virtual void UnlockScreen()
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");

            var response = "";

            // Same retry rule as LockScreen, with the unlock command.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    lock (LowLevelDeviceCommunicationProvider)
                        response = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "$$U\r");
                }
                catch (Exception ex) { DebugLogger.Log("Failed to unlock screen:", ex); throw new Exception("Unable to unlock the screen. The device did not respond.", ex); }

                if (!String.IsNullOrEmpty(response))
                    break;
            }
                
            
            if (String.IsNullOrEmpty(response))
                throw new NullReferenceException("The device did not respond to " + DeviceIdentifier + "$$U");
        }

        public bool SetpointIsAnalog()
        {
            // Reads bit 0x4000 of the cached register 20, which the register poller refreshes
            // every 5 seconds.
            return (GetAddress(20)).BitIsSet(0x4000);
        }

        /// <summary>
        /// Changes the flow of the controller to a percentage from 0, to 100.
        /// </summary>
        /// <param name="percentage">The percentage to change the set point to.</param>
        public virtual void ChangeSetPointPercentage(double percentage)
        {
            // Accepts 0 to 102 percent of the set point range. For a range of 500, 40 percent
            // gives 200 and 102 percent gives 510, both within the 102.1 percent limit checked
            // next.
            if (!IsController)
                throw new InvalidOperationException("Cannot change the set point. The device is not a controller.");
            if (percentage < 0)
                throw new ArgumentOutOfRangeException("Cannot change the set point to less than zero percent.");
            if (percentage > 102)
                throw new ArgumentOutOfRangeException("Cannot change the set point to greater than 100%.");
            decimal flow = (SetPointScale.Range * (decimal)(percentage / 100));
            ChangeSetPointUnits(flow);
        }

        /// <summary>
        /// Changes the set point of the controller to a new value.
        /// </summary>
        /// <param name="units">The value to change the set point to.</param>
        public virtual void ChangeSetPointUnits(decimal units)
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");
            if (!IsController)
                throw new InvalidOperationException("The device is not a controller.");
            if (SetpointIsAnalog())
                throw new InvalidOperationException("Cannot command setpoint for device with analog setpoint.");
            // The limit is 102.1 percent of the range, so a range of 100 accepts up to 102.1.
            var fullScale = SetPointScale.Range;
            if (units < 0)
                throw new ArgumentOutOfRangeException("Cannot change the set point to less than zero.");
            if (units > fullScale * ((decimal)1021 / 1000))
                throw new ArgumentOutOfRangeException("Cannot change the set point to greater than the scale (" + fullScale.ToString() + ").");
            // The set point is sent as counts out of 64000 for full scale. For example, 50 of a
            // range of 100 sends 32000. A transport failure is logged and thrown to the caller.
            var newFlowValue = (int)((units / SetPointScale.Range) * 64000);

            try { LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + " " + newFlowValue.ToString() + "\r"); }
            catch (Exception ex) { DebugLogger.Log("Failed to change set point: ", ex); throw new Exception("Unable to change the set point. The device did not respond.", ex); }
        }

        public virtual string ReadConfig(string type, int location)
        {
            if (LowLevelDeviceCommunicationProvider == null)
                throw new NullReferenceException("The communication provider has not been set.");
            // Retries while the reply is empty, up to 50 times. A transport exception returns an
            // empty string at once, which the constructor takes to mean the gas list query is not
            // supported.
            for (var i = 0; i < 50; i++)
            {
                string resp;
                try { resp = LowLevelDeviceCommunicationProvider.TransactData(DeviceIdentifier + "??" + type + location.ToString() + "\r"); }
                catch (Exception ex)
                { DebugLogger.Log("Failed to read config(" + type + location.ToString() + "):", ex); return ""; }

                if (!String.IsNullOrEmpty(resp))
                {
                    // Backspaces become spaces, runs of whitespace collapse to one space, and the
                    // identifier and the type-and-location echo are stripped. The echo is tried at
                    // three, two and natural digit widths. For device "A", type "G" and location
                    // 5, "A G005 Air" becomes "Air".
                    resp = resp.TrimEnd('\r').Replace('\b', ' ');
                    resp = System.Text.RegularExpressions.Regex.Replace(resp, @"\s+", " ",
                        System.Text.RegularExpressions.RegexOptions.Multiline);
                    resp = System.Text.RegularExpressions.Regex.Replace(resp, "^" + DeviceIdentifier, "").Trim();
                    resp = System.Text.RegularExpressions.Regex.Replace(resp, "^" + type + location.ToString("000"), "").Trim();
                    resp = System.Text.RegularExpressions.Regex.Replace(resp, "^" + type + location.ToString("00"), "").Trim();
                    resp = System.Text.RegularExpressions.Regex.Replace(resp, "^" + type + location.ToString(), "").Trim();
                    return resp;
                }
            }
            return "";
            
        }

        public Dictionary<int, string> GetGasList()
        {
            var gastable = "";
            for (var i = 0; i < 5; i++)
            {
                // Up to five tries under the provider lock; the first read that does not throw
                // ends the loop.
                try { lock (LowLevelDeviceCommunicationProvider) { gastable = LowLevelDeviceCommunicationProvider.ReadGasList(DeviceIdentifier); break; } }
                catch (Exception ex) { DebugLogger.Log("Failed to get gas list: ", ex); }
            }
            var res = new Dictionary<int, string>();
            if (!String.IsNullOrEmpty(gastable))
            {
                // Each line needs more than two tokens. Token 1 with "G" removed is the gas
                // number, and token 2 is the name, so "A G12 Name" maps 12 to "Name". A
                // non-numeric number or a repeated one throws out of this method.
                foreach (var line in gastable.Split('\r'))
                {
                    var cleaned = line.TrimEnd('\r').Replace('\b', ' ');
                    cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"\s+", " ", System.Text.RegularExpressions.RegexOptions.Multiline);
                    var tokens = cleaned.Split(' ');
                    if (tokens.Length > 2)
                        res.Add(Int32.Parse(tokens[1].Replace("G", "")), tokens[2]);
                }
            }
            return res;
        }
        #endregion

        #region Events
        protected void LowLeveQueryComplete(object sender, EventArgs<String> args)
        {
            // Only replies starting with this identifier are parsed. The frame is discarded here
            // and kept through the Last* properties the parser sets.
            if (args.Data.StartsWith(DeviceIdentifier))
                if (IsFP)
                    ParseQueryIntoDataFrameFP(args.Data);
                else
                    ParseQueryIntoDataFrame(args.Data);
        }
        #endregion

        #region Parsing
        protected DataFrame ParseQueryIntoDataFrame(string queryResult)
        {
            return ParsePollStringIntoDataFrame(queryResult);
        }

        protected FPDataFrame ParseQueryIntoDataFrameFP(string response)
        {
            response = response.Trim();
            var res = new FPDataFrame() { Original = response };
            if (String.IsNullOrEmpty(response))
                throw new Exception("Failed to parse FP data frame. Response was null or empty.");
            // Tokens by position: 0 unit id, 1 absolute, 2 gauge and 3 barometric pressure, 4
            // stream and 5 probe temperature, 7 volumetric and 8 mass flow, and 9 humidity. Token
            // 6 is not read, and a field that does not parse keeps the frame's default.
            var tokens = new List<string>(response.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries));
            if (tokens.Count < 10)
                throw new Exception("Failed to parse FP data frame. Not enough tokens.");
            var absPressure = double.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double p1) ? (double?)p1 : null;
            var gaugePressure = double.TryParse(tokens[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double p2) ? (double?)p2 : null;
            var baroPressure = double.TryParse(tokens[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double p3) ? (double?)p3 : null;
            var humidity = double.TryParse(tokens[9], NumberStyles.Float, CultureInfo.InvariantCulture, out double p9) ? (double?)p9 : null;
            var extFlow = double.TryParse(tokens[8], NumberStyles.Float, CultureInfo.InvariantCulture, out double p8) ? (double?)p8 : null;
            var temperature = double.TryParse(tokens[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double temp1) ? (double?)temp1 : null;
            // The probe temperature in token 5 wins whenever it parses. Otherwise token 4 is used
            // and the source is marked "Stream".
            var isProbe = temperature != null;
            if (!isProbe)
                temperature = double.TryParse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture, out temp1) ? (double?)temp1 : null;
            var intFlow = double.TryParse(tokens[7], NumberStyles.Float, CultureInfo.InvariantCulture, out double p7) ? (double?)p7 : null;
            res.UnitID = tokens[0];
            if (absPressure != null) res.AbsolutePressure = absPressure.Value;
            if (gaugePressure != null) res.GaugePressure = gaugePressure.Value;
            if (baroPressure != null) res.BaroPressure = baroPressure.Value;
            if (temperature != null) res.Temperature = temperature.Value;
            if (intFlow != null) res.VolumetricFlow = intFlow.Value;
            if (extFlow != null) res.MassFlow = extFlow.Value;
            if (humidity != null) res.RelativeHumidity = humidity.Value;
            res.TempSource = isProbe ? "Probe" : "Stream";
            LastDataFrameFP = res;
            return res;
        }

        protected FPDataFrame ParseQueryIntoDataFrameFPMeasurement(string response)
        {
            response = response.Trim();
            var res = new FPDataFrame() { Original = response, IsMeasurement = true };
            if (String.IsNullOrEmpty(response))
                throw new Exception("Failed to parse FP measurement data frame. Response was null or empty.");
            // Needs at least 12 tokens: 0 unit id, 1 measurement id, 2 status letter (M, C or A),
            // 3 time remaining as h:m:s, 4 to 10 readings, and 11 the temperature source.
            var tokens = new List<string>(response.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries));
            if (tokens.Count < 12)
                throw new Exception("Failed to parse FP measurement data frame. Not enough tokens.");
            var measureID = Int32.TryParse(tokens[1], out int id) ? (int?)id : null;
            TimeSpan? timeSpan = null;
            switch(tokens[2])
            {
                case "M": res.Status = FPDataFrame.MeasurementStatus.Measuring; break;
                case "C": res.Status = FPDataFrame.MeasurementStatus.Completed; break;
                case "A": res.Status = FPDataFrame.MeasurementStatus.Aborted; break;
                default:  res.Status = FPDataFrame.MeasurementStatus.Unknown; break;
            }
            var timeStrs = new List<string>(tokens[3].Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries));
            // The time is kept only when all three parts parse; for example, "00:01:30" becomes 90
            // seconds.
            if(timeStrs.Count == 3)
            {
                if (Int32.TryParse(timeStrs[0], out int hours) && Int32.TryParse(timeStrs[1], out int minutes) && Int32.TryParse(timeStrs[2], out int seconds))
                    timeSpan = new TimeSpan(hours, minutes, seconds);
            }

            var absPressure = double.TryParse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double p1) ? (double?)p1 : null;
            var gaugePressure = double.TryParse(tokens[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double p2) ? (double?)p2 : null;
            var baroPressure = double.TryParse(tokens[6], NumberStyles.Float, CultureInfo.InvariantCulture, out double p3) ? (double?)p3 : null;
            var temperature = double.TryParse(tokens[7], NumberStyles.Float, CultureInfo.InvariantCulture, out double temp1) ? (double?)temp1 : null;
            var volumetric = double.TryParse(tokens[8], NumberStyles.Float, CultureInfo.InvariantCulture, out double p8) ? (double?)p8 : null;
            var mass = double.TryParse(tokens[9], NumberStyles.Float, CultureInfo.InvariantCulture, out double p9) ? (double?)p9 : null;
            var humidity = double.TryParse(tokens[10], NumberStyles.Float, CultureInfo.InvariantCulture, out double p10) ? (double?)p10 : null;
            // The source is lowercased with its first letter capitalized, so "PROBE" becomes
            // "Probe".
            var tempSource = tokens[11].ToLower();
            if (tempSource.Length > 0)
                tempSource = char.ToUpper(tempSource[0]).ToString() + tempSource.Substring(1);
            if (measureID != null) res.MeasurementID = measureID.Value;
            res.UnitID = tokens[0];
            if (absPressure != null) res.AbsolutePressure = absPressure.Value;
            if (gaugePressure != null) res.GaugePressure = gaugePressure.Value;
            if (baroPressure != null) res.BaroPressure = baroPressure.Value;
            if (temperature != null) res.Temperature = temperature.Value;
            if (volumetric != null) res.VolumetricFlow = volumetric.Value;
            if (mass != null) res.MassFlow = mass.Value;
            if (humidity != null) res.RelativeHumidity = humidity.Value;
            res.TempSource = tempSource;
            if (timeSpan != null) res.TimeRemaining = timeSpan.Value;
            LastMeasurementDataFrameFP = res;
            return res;
        }

        /// <summary>
        /// Parses the poll string into a DataFrame.
        /// </summary>
        /// <param name="toParse">The poll string to be parsed.</param>
        /// <returns>The parsed DataFrame.</returns>
        protected DataFrame ParsePollStringIntoDataFrame(string toParse)
        {
            try
            {
                var res = new DataFrame();
                var orgRes = toParse;
                // Parse into Id, values, and status
                res.Identifier = DeviceIdentifier;
                toParse = toParse.Trim();

                // Removes the first character of the trimmed reply. The remaining fields are split
                // on whitespace runs into a queue of tokens.
                toParse = toParse.Substring(1).Trim();
                toParse = System.Text.RegularExpressions.Regex.Replace(toParse, @"[ \t\n\r\f\v]+", "|");
                var pollValues = new List<string>(toParse.Split('|'));

                // Fields are read in this fixed order, and each field the device has takes the
                // next token. For example, with only pressure and mass enabled, "A +014.70 +050.00
                // X" gives pressure 14.70, mass flow 50.00 and status ["X"].
                foreach (var measurement in new List<MeasurementType>
                    { MeasurementType.Pressure, 
                        MeasurementType.Temperature, 
                        MeasurementType.VolumetricFlow,
                        MeasurementType.MassFlow, 
                        MeasurementType.SetPoint, 
                        MeasurementType.Total, 
                        MeasurementType.ValveDrive,
                        MeasurementType.Gas
                    }) {
                    if (HasParameter(measurement))
                    {
                        if (measurement == MeasurementType.Gas)
                        {
                            res.Gas = pollValues[0];
                            LastGas = res.Gas;
                        }
                        else if (measurement == MeasurementType.ValveDrive)
                        {
                            res.ValveDrive = decimal.Parse(pollValues[0], CultureInfo.InvariantCulture);
                            LastValveDrive = res.ValveDrive;
                        }
                        else
                        {
                            decimal val = -1;
                            // A token that is not a number throws, naming the field. Too few
                            // tokens throw when pollValues[0] is read; both cases are logged below
                            // and rethrown.
                            if (decimal.TryParse(pollValues[0], NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                            {
                                switch (measurement)
                                {
                                    case MeasurementType.MassFlow:
                                        // 6V units build the measurement through
                                        // CreateAutoMeasurement with the scale's units. Other
                                        // units use the scale's fixed decimal places, and
                                        // volumetric flow always uses them.
                                        res.MassFlow = Is6VOrHigher ? Measurement.CreateAutoMeasurement(val, MassScale.Units) : new Measurement(val, MassScale.Units, MassScale.DecimalPlaces);
                                        LastMassFlow = val;
                                        break;
                                    case MeasurementType.Pressure:
                                        res.Pressure = Is6VOrHigher ? Measurement.CreateAutoMeasurement(val, PressureScale.Units) : new Measurement(val, PressureScale.Units, PressureScale.DecimalPlaces);
                                        LastPressure = val;
                                        break;
                                    case MeasurementType.SetPoint:
                                        res.SetPoint = Is6VOrHigher ? Measurement.CreateAutoMeasurement(val, SetPointScale.Units) : new Measurement(val, SetPointScale.Units, SetPointScale.DecimalPlaces);
                                        LastSetPoint = val;
                                        break;
                                    case MeasurementType.Temperature:
                                        res.Temperature = Is6VOrHigher ? Measurement.CreateAutoMeasurement(val, TemperatureScale.Units) : new Measurement(val, TemperatureScale.Units, TemperatureScale.DecimalPlaces);
                                        LastTemperature = val;
                                        break;
                                    case MeasurementType.Total:
                                        res.Total = Is6VOrHigher ? Measurement.CreateAutoMeasurement(val, TotalizerScale.Units) : new Measurement(val, TotalizerScale.Units, TotalizerScale.DecimalPlaces);
                                        LastTotal = val;
                                        break;
                                    case MeasurementType.VolumetricFlow:
                                        res.VolumetricFlow = new Measurement(val, VolumetricScale.Units, VolumetricScale.DecimalPlaces);
                                        LastVolumetricFlow = val;
                                        break;
                                }
                            }
                            else
                                throw new Exception("Value for " + measurement.ToString() + " is not valid (" + pollValues[0] + ").");
                        }
                        pollValues.RemoveAt(0);
                    }
                }
                // Tokens left after the last field become the status array. With no leftover
                // tokens, Status keeps its default.
                if (pollValues.Any())
                    res.Status = pollValues.ToArray();
                lock (LastDataFrame)
                    LastDataFrame = res;
                res.Original = orgRes;
                return res;
            }
            catch(Exception ex)
            {
                DebugLogger.Log("Failed to parse poll string:", ex);
                throw ex;
            }
        }

        protected string SplitAtEquals(string toSplit)
        {
            try
            {
                // With no '=', IndexOf returns -1, so the whole string is used. All ASCII letters
                // are then removed, so a trailing unit label does not reach the numeric parse.
                var afterEquals = toSplit.Substring(toSplit.IndexOf("=") + 1);
                afterEquals.Trim();
                return System.Text.RegularExpressions.Regex.Replace(afterEquals, @"[A-Za-z]", "").Trim();
            }
            catch(Exception ex)
            {
                DebugLogger.Log("Failed to split string at equals: ", ex);
                throw new InvalidOperationException("Unable to split \"" + toSplit + "\" at the equals sign.", ex);
            }
        }
        #endregion

        #region Helper Functions
        protected bool HasParameter(MeasurementType type)
        {
            // Unknown types return false, so they consume no poll token.
            switch (type)
            {
                case MeasurementType.Gas:
                    return HasGas;
                case MeasurementType.MassFlow:
                    return HasMassFlow;
                case MeasurementType.Pressure:
                    return HasPressure;
                case MeasurementType.SetPoint:
                    return HasSetPoint;
                case MeasurementType.Temperature:
                    return HasTemperature;
                case MeasurementType.Total:
                    return HasTotal;
                case MeasurementType.VolumetricFlow:
                    return HasVolumetricFlow;
                case MeasurementType.ValveDrive:
                    return ValveDriveEnabled;
                default:
                    return false;
            }
        }
        #endregion
        #region Misc
        protected void ChangeStatus(string status, Action<String> statusUpdateCallback)
        {
            // A null callback is allowed, and the status is then dropped.
            if (statusUpdateCallback != null)
                statusUpdateCallback(status);
        }

        #endregion

        public void ChangeBaudRate(int baudRate)
        {
            // Does nothing when no provider is set.
            if(LowLevelDeviceCommunicationProvider != null)
                LowLevelDeviceCommunicationProvider.ChangeBaudRate(baudRate);
        }
    }
}
