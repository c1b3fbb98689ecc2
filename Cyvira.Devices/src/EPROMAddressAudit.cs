/*
 * Checks one EPROMAddress's Value as soon as an audit is constructed. Each constructor builds an
 * inclusive low-high range in one of three ways: as a deviation around another address's value, as
 * fixed bounds, or as fractions of another address's value. Some constructors also reject one
 * forbidden value first. Every outcome writes "low-high" as the owner's target value. A failure
 * also sets an error message on the owner, and Passed records the result.
 */
namespace Cyvira.Devices
{
	public class EPROMAddressAudit
	{
		/// <summary>
		/// E.g. a compared value of 100 and a range of 5 give 95 to 105: an owner value of 105
		/// passes, and 106 fails with an out-of-range error.
		/// </summary>
		public EPROMAddressAudit(EPROMAddress owner, int acceptableRange, EPROMAddress addressToCompareAgainst)
		{
			Owner = owner;
			AcceptableRangeHigh = addressToCompareAgainst.Value + acceptableRange;
			AcceptableRangeLow = addressToCompareAgainst.Value - acceptableRange;
			Auditable = true;
			if (Owner.Value > AcceptableRangeHigh || Owner.Value < AcceptableRangeLow)
			{
				Passed = false;
				// Target text is low, hyphen, high, so a range of -5 to 5 reads "-5-5".
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value +
					$") is outside of the normal range of {AcceptableRangeLow}" +
					$" to {AcceptableRangeHigh}");
			}
			else
			{
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Passed = true;
			}
		}
		
		/// <summary>
		/// The forbidden value is checked before the range. With a compared value of 100, a
		/// deviation of 10 and a forbidden value of 100, an owner value of 100 fails even though it
		/// lies inside 90 to 110.
		/// </summary>
		public EPROMAddressAudit(EPROMAddress owner, int acceptableDeviation, int numberMustNotBe, EPROMAddress addressToCompareAgainst)
		{
			Owner = owner;
			NumberMustNotBe = numberMustNotBe;
			AcceptableRangeHigh = addressToCompareAgainst.Value + acceptableDeviation;
			AcceptableRangeLow = addressToCompareAgainst.Value - acceptableDeviation;
			Auditable = true;
			if (Owner.Value == NumberMustNotBe)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value + $") must not be set to {NumberMustNotBe}");
			}
			else if (Owner.Value > AcceptableRangeHigh || Owner.Value < AcceptableRangeLow)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value +
							   $") is outside of the normal range of {AcceptableRangeLow}" +
							   $" to {AcceptableRangeHigh}");
			}
			else
			{
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Passed = true;
			}
		}

		/// <summary>
		/// Bounds are taken as given; if low is above high, every value fails.
		/// </summary>
		public EPROMAddressAudit(EPROMAddress owner, int acceptableRangeLow, int acceptableRangeHigh)
		{
			Owner = owner;
			AcceptableRangeLow = acceptableRangeLow;
			AcceptableRangeHigh = acceptableRangeHigh;
			Auditable = true;
			if (Owner.Value > AcceptableRangeHigh || Owner.Value < acceptableRangeLow)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value +
							   $") is outside of the normal range of {AcceptableRangeLow}" +
							   $" to {AcceptableRangeHigh}");
			}
			else
			{
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Passed = true;
			}
		}

		/// <summary>
		/// Works like the fixed-bound form, but the forbidden value is checked before the range.
		/// </summary>
		public EPROMAddressAudit(EPROMAddress owner, int acceptableRangeLow, int acceptableRangeHigh, int numberMustNotBe)
		{
			Owner = owner;
			AcceptableRangeLow = acceptableRangeLow;
			AcceptableRangeHigh = acceptableRangeHigh;
			NumberMustNotBe = numberMustNotBe;
			Auditable = true;
			if (Owner.Value == NumberMustNotBe)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value + $") must not be set to {NumberMustNotBe}");
			}
			else if (Owner.Value > AcceptableRangeHigh || Owner.Value < acceptableRangeLow)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value +
							   $") is outside of the normal range of {AcceptableRangeLow}" +
							   $" to {AcceptableRangeHigh}");
			}
			else
			{
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Passed = true;
			}
		}

		/// <summary>
		/// Percentages are multipliers, so 0.9 means 90%. Convert.ToInt32 rounds a decimal to the
		/// nearest integer, with halves going to the even one: a compared value of 205 with 0.9 and
		/// 1.1 gives 184.5 → 184 and 225.5 → 226. A product outside the int range makes
		/// Convert.ToInt32 throw OverflowException.
		/// </summary>
		public EPROMAddressAudit(EPROMAddress owner, decimal lowPercentage, decimal highPercentage, EPROMAddress addressToCompareAgainst)
		{
			Owner = owner;
			AcceptableRangeLow = System.Convert.ToInt32(addressToCompareAgainst.Value * lowPercentage);
			AcceptableRangeHigh = System.Convert.ToInt32(addressToCompareAgainst.Value * highPercentage);
			Auditable = true;
			if (Owner.Value > AcceptableRangeHigh || Owner.Value < AcceptableRangeLow)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value +
							   $") is outside of the normal range of {AcceptableRangeLow}" +
							   $" to {AcceptableRangeHigh}");
			}
			else
			{
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Passed = true;
			}
		}

		/// <summary>
		/// Rounds the same way as the percentage form, with the forbidden value checked first.
		/// </summary>
		public EPROMAddressAudit(EPROMAddress owner, decimal lowPercentage, decimal highPercentage, int numberMustNotBe, EPROMAddress addressToCompareAgainst)
		{
			Owner = owner;
			AcceptableRangeLow = System.Convert.ToInt32(addressToCompareAgainst.Value * lowPercentage);
			AcceptableRangeHigh = System.Convert.ToInt32(addressToCompareAgainst.Value * highPercentage);
			NumberMustNotBe = numberMustNotBe;
			Auditable = true;
			if (Owner.Value == NumberMustNotBe)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value + $") must not be set to {NumberMustNotBe}");
			}
			else if (Owner.Value > AcceptableRangeHigh || Owner.Value < AcceptableRangeLow)
			{
				Passed = false;
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Owner.SetError($"Address {Owner.Location} (" + Owner.Value +
							   $") is outside of the normal range of {AcceptableRangeLow}" +
							   $" to {AcceptableRangeHigh}");
			}
			else
			{
				Owner.SetTargetValue(AcceptableRangeLow + "-" + AcceptableRangeHigh);
				Passed = true;
			}
		}

		private EPROMAddress Owner { get; set; }
		private int AcceptableRangeHigh { get; set; }
		private int AcceptableRangeLow { get; set; }
		private int AcceptableRangeLow2 { get; set; }
		private int AcceptableRangeHigh2 { get; set; }
		private int NumberMustNotBe { get; set; }
		/// <summary>
		/// Set to true by every constructor.
		/// </summary>
		public bool Auditable { get; private set; }
		/// <summary>
		/// True only when the owner's value is not the forbidden one and lies within the inclusive
		/// range.
		/// </summary>
		public bool Passed { get; private set; }
	}
}
