using System.ComponentModel;

namespace Cyvira.Devices
{
	/// <summary>
	/// Source of a devices set point as described by an Cyvira serial communication protocol document
	/// </summary>
	public enum SetPointType
	{
		/// <summary>
		/// 4-20mA analog control
		/// </summary>
		[Description("4-20mA")]
		Analog4to20mA,
		/// <summary>
		/// 1-5V analog control
		/// </summary>
		[Description("1-5V")]
		Analog1to5V,
		/// <summary>
		/// 0-5V analog control
		/// </summary>
		[Description("0-5V")]
		Analog0to5V,
		/// <summary>
		/// 0-10V analog control
		/// </summary>
		[Description("0-10V")]
		Analog0to10V,
		/// <summary>
		/// RS-232 control
		/// </summary>
		[Description("RS232")]
		RS232,
		/// <summary>
		/// RS-232 control followed by 4-20mA analog control. (Will revert to 4-20mA analog control if an equal setpoint is sent via RS-232).
		/// </summary>
		[Description("RS232/4-20mA")]
		RS232x4to20mA,
		/// <summary>
		/// Via front panel selection or RS-232.
		/// </summary>
		[Description("Local")]
		Local,
		/// <summary>
		/// Via front panel selection or RS-232 followed by 4-20mA analog control (Returns to local setpoint control if an equal setpoint is sent via local).
		/// </summary>
		[Description("Local/4-20mA")]
		Localx4to20mA
	}
}
