/*
 * Pairs a fixed target text with its EPROMAddress; ToString returns that text unchanged.
 */
namespace Cyvira.Devices
{
	public class EPROMAddressTargetValue
	{
		public EPROMAddressTargetValue(EPROMAddress owner, string targetValue)
		{
			Owner = owner;
			TargetValue = targetValue;
		}

		private EPROMAddress Owner { get; set; }
		public string TargetValue { get; }

		public override string ToString()
		{
			return TargetValue;
		}
	}
}
