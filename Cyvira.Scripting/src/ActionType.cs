/*
 * Lists the actions a script command can perform; each member carries a Description attribute
 * holding its human-readable label.
 */
using System.ComponentModel;

namespace Cyvira.Scripting
{
    /// <summary>
    /// Possible actions of a <see cref="ScriptCommand"/>.
    /// </summary>
    public enum ActionType
    {
        [Description("Change Set Point (%)")]
        ChangeSetPointPercent,
        [Description("Change Set Point")]
        ChangeSetPointUnits,
        [Description("Tare")]
        Tare,
        [Description("Reset Total")]
        ResetTotal,
        [Description("Display Data")]
        DisplayData,
        [Description("Change Gas")]
        ChangeGas
    }
}
