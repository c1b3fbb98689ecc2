using System.ComponentModel;

namespace Cyvira.Devices
{
	/// <summary>
	/// Totalizer behaviour when the value is greater or equal to the configured batch volume.
	/// </summary>
	public enum TotalizerRollover
	{
		/// <summary>
		/// Rollover with no error
		/// </summary>
		[Description("Rollover With No Error")]
		RolloverWithNoError,
		/// <summary>
		/// Rollover and flag the value as an error
		/// </summary>
		[Description("Rollover With Error")]
		RolloverWithError,
		/// <summary>
		/// Never rollover and flag the value as an error
		/// </summary>
		[Description("No Rollover With Error")]
		NoRolloverWithError
	}
}
