/*
 * Plain holder for one parsed reading: pressures, temperature and its source, flows and humidity,
 * plus measurement ID, time remaining and progress status. Nothing here parses Original or checks
 * the values.
 */
using System;
using Cyvira.Devices.Common;

namespace Cyvira.Devices
{
	public class FPDataFrame
	{
		public enum MeasurementStatus
		{
			Measuring,
			Completed,
			Aborted,
			Unknown
		};

		public string Original { get; set; }

		public bool IsMeasurement { get; set; }
		public int MeasurementID { get; set; }
		public TimeSpan TimeRemaining { get; set; }
		public string UnitID { get; set; }

		public double AbsolutePressure { get; set; }
		public double GaugePressure { get; set; }
		public double BaroPressure { get; set; }
		public double Temperature { get; set; }

		public double VolumetricFlow { get; set; }
		public double MassFlow { get; set; }

		public double RelativeHumidity { get; set; }
		public string TempSource { get; set; }
		/// <summary>
		/// Starts as Unknown until it is set.
		/// </summary>
		public MeasurementStatus Status { get; set; } = MeasurementStatus.Unknown;
	}
}
