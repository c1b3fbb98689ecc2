/*
 * Names each kind of value a device can measure or report, and tags every member with two display
 * texts, Description and ParameterTypeDescription. The two texts match for most members but not
 * for all. The members take implicit values from Pressure at zero upward in declaration order, so
 * inserting or reordering members renumbers every member after them.
 */
using System;
using System.ComponentModel;

namespace Cyvira.Devices
{
	/// <summary>
	/// Kind of value measured or reported by a device
	/// </summary>
	[Serializable]
	public enum MeasurementType
	{
		[ParameterTypeDescription("Pressure")]
		[Description("Pressure")]
		Pressure,
		[ParameterTypeDescription("Temperature")]
		[Description("Temperature")]
		Temperature,
		/// <summary>
		/// The two texts differ here, "Mass" against "Mass Flow". PureMassFlow and VolumetricFlow
		/// below are split the same way.
		/// </summary>
		[ParameterTypeDescription("Mass")]
		[Description("Mass Flow")]
		MassFlow,
		[ParameterTypeDescription("Pure Mass")]
		[Description("Pure Mass Flow")]
		PureMassFlow,
		[ParameterTypeDescription("Volume")]
		[Description("Volumetric Flow")]
		VolumetricFlow,
		/// <summary>
		/// This ParameterTypeDescription ends in a space and its Description does not, so an exact
		/// string match against it must keep that space.
		/// </summary>
		[ParameterTypeDescription("Total ")]
		[Description("Total")]
		Total,
		[ParameterTypeDescription("Set Point")]
		[Description("Set Point")]
		SetPoint,
		[ParameterTypeDescription("Gas")]
		[Description("Gas")]
		Gas,
		[ParameterTypeDescription("Unknown")]
		[Description("Unknown")]
		Unknown,
		[ParameterTypeDescription("None")]
		[Description("None")]
		None,
		[ParameterTypeDescription("%")]
		[Description("%")]
		Percentage,
		[ParameterTypeDescription("Counts")]
		[Description("Counts")]
		Counts,
		[ParameterTypeDescription("Time")]
		[Description("Time")]
		Time,
		[ParameterTypeDescription("Valve Drive")]
		[Description("Valve Drive")]
		ValveDrive,
		[ParameterTypeDescription("Absolute Pressure")]
		[Description("Absolute Pressure")]
		AbsolutePressure,
		[ParameterTypeDescription("Gauge Pressure")]
		[Description("Gauge Pressure")]
		GaugePressure,
		[ParameterTypeDescription("Barometric Pressure")]
		[Description("Barometric Pressure")]
		BaroPressure,
		[ParameterTypeDescription("Relative Humidity")]
		[Description("Relative Humidity")]
		RelativeHumidity
	}
}
