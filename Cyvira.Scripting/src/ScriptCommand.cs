/*
 * Holds one timed step of a script: a time, an action, its string parameters and a target device.
 * Only the id, time, action, parameters and device identifier are serialized, so after loading,
 * Rebuild must set the parent script and look up the live device again. The string indexer
 * validates each bound field for the UI, checking time clashes against the parent's other
 * commands, parameter counts and values, and device capability. CommandFunction turns the action
 * into a delegate that talks to the device when invoked and returns a result string. RunCanceled
 * zeroes a controller's set point when a run stops.
 */
using Cyvira.Devices.Common.Events;
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Extensions;
using Cyvira.Devices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;


namespace Cyvira.Scripting
{
    [DataContract]
    public class ScriptCommand : ItemWithNotifyPropertyChanged, IDataErrorInfo, IComparable
    {
        /// <summary>
        /// DisplayData takes no parameters, so a new command with its empty parameter list passes
        /// the parameter check.
        /// </summary>
        private ActionType _ActionType = ActionType.DisplayData;
        private List<string> _ActionParameters = new List<string>();
        private double _Time;
        private IDeviceExtended _Device;
        private bool _IsDeviceOnline;

        /// <summary>
        /// Parent stays null until Rebuild, so the time clash check reports no clash for this
        /// command until then.
        /// </summary>
        public ScriptCommand()
        {
            this.Id = Guid.Empty;
        }

        /// <summary>
        /// The parent is what the Time validation searches for other commands at the same time.
        /// </summary>
        public ScriptCommand(IScript parent)
        {
            Parent = parent;
        }

        [IgnoreDataMember]
        public IScript Parent { get; set; }

        [DataMember]
        public Guid Id { get; protected set; }

        [DataMember]
        public double Time
        {
            get { return _Time; }
            set
            {
                // Time is kept to two decimals, e.g. 1.236 is stored as 1.24, so the exact
                // equality test for time clashes compares values at that precision.
                SetField(ref _Time, Math.Round(value, 2), () => Time);
            }
        }

        [DataMember]
        public ActionType ActionType
        {
            get { return _ActionType; }
            set { SetField(ref _ActionType, value, () => ActionType); }
        }

        /// <summary>
        /// Maps through the enum's description text, so the setter expects one of those
        /// descriptions rather than the member name.
        /// </summary>
        public string ActionTypeString
        {
            get { return ActionType.GetEnumDescription(); }
            set { ActionType = value.GetEnumFromDescription<ActionType>(); }
        }

        /// <summary>
        /// Parameters for the action in string format.
        /// </summary>
        [DataMember]
        public List<string> ActionParameters
        {
            get { return _ActionParameters; }
            // Only replacing the whole list goes through SetField; Add or Remove on the current
            // list bypass it.
            set { SetField(ref _ActionParameters, value, () => ActionParameters); }
        }

        /// <summary>
        /// The getter joins with ", " but the setter splits on ',' alone, so "10, 20" becomes "10"
        /// and " 20", keeping the leading space on later items.
        /// </summary>
        public string ActionParametersString
        {
            get
            {
                return String.Join(", ", this.ActionParameters);
            }
            set
            {
                // Null or empty text gives an empty list rather than one empty item, so the count
                // checks see zero parameters.
                if (String.IsNullOrEmpty(value))
                {
                    this.ActionParameters = new List<string>();
                }
                else
                {
                    this.ActionParameters = value.Split(',').ToList();
                }
            }
        }

        /// <summary>
        /// Set only through the Device setter; it is the saved link that Rebuild uses to find the
        /// device again.
        /// </summary>
        [DataMember]
        public String DeviceIdentifier { get; protected set; }

        [IgnoreDataMember]
        public IDeviceExtended Device
        {
            get { return _Device; }
            // DeviceIdentifier is what gets saved. Assigning null leaves both DeviceIdentifier and
            // IsDeviceOnline unchanged, so the identifier survives for a later Rebuild. Only the
            // device assigned last reports its online state here.
            set
            {
                if (_Device != null)
                    _Device.OnDeviceOnlineChanged -= Device_OnDeviceOnlineChanged;
                _Device = value;
                if (_Device != null)
                {
                    this.DeviceIdentifier = _Device.UniqueIdentifier;
                    this.IsDeviceOnline = Device.IsOnline;
                    Device.OnDeviceOnlineChanged += Device_OnDeviceOnlineChanged;
                }
            }
        }

        /// <summary>
        /// Keeps IsDeviceOnline in step with the device after the initial value copied in the
        /// Device setter.
        /// </summary>
        private void Device_OnDeviceOnlineChanged(object sender, EventArgs<bool> e)
        {
            IsDeviceOnline = e.Data;
        }

        /// <summary>
        /// Not serialized, so a loaded command reads false until Rebuild attaches a device.
        /// </summary>
        [IgnoreDataMember]
        public bool IsDeviceOnline
        {
            get { return _IsDeviceOnline; }
            set
            {
                SetField(ref _IsDeviceOnline, value, () => IsDeviceOnline);
            }
        }

        [IgnoreDataMember]
        public String Description
        {
            get
            {
                String desc = this.ActionType.GetEnumDescription();

                // For example, ChangeSetPointPercent with the parameter "50" gives the action's
                // description followed by " - 50%".
                if (this.ActionType == ActionType.ChangeSetPointPercent)
                {
                    desc += " - " + this.ActionParametersString + "%";
                }
                else if (this.ActionType == ActionType.ChangeSetPointUnits)
                {
                    desc += " - " + this.ActionParametersString;
                }
                else if (this.ActionType == ActionType.ChangeGas && this.ActionParameters.Count > 1)
                {
                    // Gas steps keep the code at index 0 and the name at index 1; without both the
                    // gas is not named.
                    desc += " - " + this.ActionParameters[1];
                }

                return desc;
            }
        }

        /// <summary>
        /// Each read builds a new delegate through GetTask, so reading this with an unhandled
        /// action type throws at once.
        /// </summary>
        [IgnoreDataMember]
        public Func<String> CommandFunction
        {
            get
            {
                return GetTask();
            }
        }

        /// <summary>
        /// Always empty; all per-field errors come from the indexer below, keyed by property name.
        /// </summary>
        [IgnoreDataMember]
        public String Error
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string when the named field is valid; unknown names are always valid.
        /// </summary>
        public String this[string columnName]
        {
            get
            {
                String error = "";
                switch (columnName)
                {
                    case "Time":
                        // Negative times are rejected before the clash check, so a negative time
                        // reports only that message.
                        if (Time < 0) error = "Time must be positive.";
                        else if (IsAnotherActionRunningAtThisTime(Time)) error = "There is another action running at this time.";
                        break;
                    case "ActionParameters":
                    case "ActionParametersString":
                        // Counts are checked first so ValidateParameters only parses when the
                        // count is right; e.g. ChangeSetPointPercent with "150" passes the count
                        // and then fails the 100% limit.
                        if (this.ActionType == ActionType.ChangeSetPointPercent && ActionParameters.Count != 1) error = "The set point change action requires a valid percentage.";
                        else if (this.ActionType == ActionType.ChangeSetPointUnits && ActionParameters.Count != 1) error = "The set point change action requires a valid set point.";
                        else if (this.ActionType == ActionType.Tare && ActionParameters.Count != 0) error = "The tare action does not require any inputs.";
                        else if (this.ActionType == ActionType.ResetTotal && ActionParameters.Count != 0) error = "The reset total action does not require any inputs.";
                        else if (this.ActionType == ActionType.DisplayData && ActionParameters.Count != 0) error = "The display data action does not require any inputs.";
                        else if (this.ActionType == ActionType.ChangeGas && ActionParameters.Count < 2) error = "The change gas action requires a gas.";
                        else error = ValidateParameters();
                        break;
                    case "ActionType":
                    case "ActionTypeString":
                        // Both names validate against the device, so a change of action is checked
                        // against what the device can do.
                        error = ValidateActions();
                        break;
                    case "Device":
                        // A missing device is reported here only; ValidateActions skips its checks
                        // without one.
                        if (Device == null) error = "Please select a valid device.";
                        break;
                    default:
                        error = "";
                        break;
                }
                return error;
            }
        }

        /// <summary>
        /// Uses exact equality on the rounded times, e.g. times entered as 2.004 and 2.0 both
        /// become 2.0 and clash.
        /// </summary>
        private bool IsAnotherActionRunningAtThisTime(double time)
        {
            return Parent != null &&
                Parent.Commands.Where(c => c != this)
                    .Any(c => c.Time == time);
        }

        /// <summary>
        /// Percentages must parse and lie from 0 to 100 inclusive; unit set points must parse and
        /// be zero or more, with no upper limit.
        /// </summary>
        private String ValidateParameters()
        {
            if (this.ActionType == ActionType.ChangeSetPointPercent)
            {
                double percent = -1;
                // FirstOrDefault gives null on an empty list, and TryParse fails on null, so an
                // empty list still yields a message.
                if (!double.TryParse(ActionParameters.FirstOrDefault(), out percent))
                {
                    return "Please enter a valid percentage.";
                }

                if (percent < 0)
                {
                    return "The set point must be positive.";
                }

                if (percent > 100)
                {
                    return "The set point must be 100% or lower.";
                }
            }
            else if (this.ActionType == ActionType.ChangeSetPointUnits)
            {
                double setPoint = -1;
                if (!double.TryParse(ActionParameters.FirstOrDefault(), out setPoint))
                {
                    return "Please enter a valid set point.";
                }

                if (setPoint < 0)
                {
                    return "The set point must be positive.";
                }
            }
            return "";
        }

        /// <summary>
        /// Only set point and reset total actions depend on capability here; Tare, DisplayData and
        /// ChangeGas pass for any device.
        /// </summary>
        private String ValidateActions()
        {
            if (this.Device != null)
            {
                if (this.ActionType == ActionType.ChangeSetPointPercent || this.ActionType == ActionType.ChangeSetPointUnits)
                {
                    if (!this.Device.IsController)
                    {
                        return "The selected device is not a controller.";
                    }
                }
                if (this.ActionType == ActionType.ResetTotal)
                {
                    if (!this.Device.HasTotal)
                    {
                        return "The selected device does not have a totalizer.";
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Compares by time, so equal times compare equal. Any object that is not a
        /// ScriptCommand gives 0.
        /// </summary>
        public int CompareTo(object o)
        {
            ScriptCommand other = o as ScriptCommand;
            if (other == null) { return 0; }

            // Commands with no parent comparison beyond time: two commands at 1.5 compare as 0
            // whatever their actions.
            return this.Time.CompareTo(other.Time);
        }

        /// <summary>
        /// Call after deserialization, since Parent and Device are not saved. If no device in the
        /// list matches, Device becomes null while DeviceIdentifier is kept.
        /// </summary>
        public void Rebuild(IScript parent, IEnumerable<IDeviceExtended> devices)
        {
            this.Parent = parent;

            if (!String.IsNullOrEmpty(this.DeviceIdentifier))
            {
                this.Device = devices.FirstOrDefault(d => d.UniqueIdentifier == this.DeviceIdentifier);
            }
        }

        /// <summary>
        /// Only online controllers are touched; offline devices and plain meters are left as they
        /// are.
        /// </summary>
        public void RunCanceled()
        {
            if (this.Device != null)
            {
                if (Device.IsOnline)
                {
                    if (Device.IsController) //Controller
                    {
                        // A set point the device does not take is logged, so the cancel still
                        // reaches the other controllers and the log.
                        try { Device.ChangeSetPointUnits(0m); }
                        catch (Exception ex) { DebugLogger.Log("Failed to zero the set point on cancel: ", ex); }
                    }
                }
            }
        }

        /// <summary>
        /// Each delegate checks IsOnline when it runs, not when built, and dereferences Device, so
        /// a device must be attached by then. Success returns an empty string; an offline device
        /// returns "Device offline".
        /// </summary>
        private Func<string> GetTask()
        {
            if (this.ActionType == ActionType.ChangeGas)
            {
                return () =>
                {
                    if (!this.Device.IsOnline)
                        return "Device offline";

                    String gasName = "";
                    int gasCode;
                    // With fewer than two parameters or a non-integer code the gas is left
                    // unchanged and the step still reports success.
                    if(ActionParameters.Count > 1 && int.TryParse(ActionParameters[0], out gasCode)) {

                        gasName = ActionParameters[1];
                        this.Device.ClearLine();
                        this.Device.SelectedGas = new Gas(gasCode, gasName);
                    }

                    return ""; 
                };
            }
            else if (this.ActionType == ActionType.ChangeSetPointUnits)
            {
                return () =>
                {
                    if (!this.Device.IsOnline)
                        return "Device offline";

                    this.Device.ClearLine();
                    // decimal.Parse throws on text that is not a number, and that exception leaves
                    // the delegate; validation reports such text but does not stop it running.
                    this.Device.ChangeSetPointUnits(decimal.Parse(ActionParameters[0]));
                    return "";
                };
            }
            else if (this.ActionType == ActionType.ChangeSetPointPercent)
            {
                return () =>
                {
                    if (!this.Device.IsOnline)
                        return "Device offline";

                    this.Device.ClearLine();
                    this.Device.ChangeSetPointPercentage(double.Parse(ActionParameters[0]));
                    return "";
                };
            }
            else if (this.ActionType == ActionType.Tare)
            {
                return () =>
                {
                    if (!this.Device.IsOnline)
                        return "Device offline";

                    this.Device.ClearLine();
                    // Devices flagged IsFP use their own tare call.
                    if (this.Device.IsFP)
                        this.Device.FPTare();
                    else
                        this.Device.Tare();
                    return "";
                };
            }
            else if (this.ActionType == ActionType.ResetTotal)
            {
                return () =>
                {
                    if (!this.Device.IsOnline)
                        return "Device offline";

                    this.Device.ClearLine();
                    this.Device.ResetTotalizer();
                    return "";
                };
            }
            else if (this.ActionType == ActionType.DisplayData)
            {
                return () =>
                    {
                        if (!this.Device.IsOnline)
                            return "Device offline";

                        // The only action that returns data instead of an empty string, and the
                        // only one that does not call ClearLine first.
                        return this.Device.IsFP ? this.Device.LastDataFrameFP.Original
                            : this.Device.Poll().ToString();
                    };
            }

            // Reached for any ActionType value not handled above.
            throw new InvalidOperationException("Unknown action type in script.");
        }

        /// <summary>
        /// Returns the possible list of available actions for a device.
        /// </summary>
        /// <param name="device">The device to check for the actions.</param>
        /// <returns>The possible actions the device is capable of.</returns>
        public static List<ActionType> GetAvailableActions(IDeviceExtended device)
        {
            // A null or offline device gets no actions, so nothing can be chosen for it.
            if (device == null || !device.IsOnline)
                return new List<ActionType>();

            // Every online device offers DisplayData and Tare; the rest depend on its
            // capabilities.
            List<ActionType> actions = new List<ActionType> { ActionType.DisplayData, ActionType.Tare };

            if (device.HasTotal)
            {
                actions.Add(ActionType.ResetTotal);
            }

            if (device.IsController)
            {
                actions.Add(ActionType.ChangeSetPointPercent);
                actions.Add(ActionType.ChangeSetPointUnits);
            }

            if (device.HasGas)
            {
                actions.Add(ActionType.ChangeGas);
            }

            return actions;
        }
    }
}
