/*
 * Holds one device reading as data-contract members: raw text, identifier, six optional
 * measurements, gas name, valve drive and status strings. ToString turns whichever measurements
 * are set into single tokens and appends the gas. Clone builds a new frame from the identifier,
 * measurements, gas, valve drive and status.
 */
using System;
using System.Runtime.Serialization;
using Cyvira.Devices.Common;

namespace Cyvira.Devices
{
	[DataContract]
	[KnownType(typeof(Measurement))]
	public class DataFrame
	{
		[DataMember]
		public string Original { get; set; }

		[DataMember]
		public string Identifier { get; set; }

		[DataMember]
		public Measurement Pressure { get; set; }

		[DataMember]
		public Measurement Temperature { get; set; }

		[DataMember]
		public Measurement VolumetricFlow { get; set; }
		
		[DataMember]
		public Measurement MassFlow { get; set; }

		[DataMember]
		public Measurement SetPoint { get; set; }

		[DataMember]
		public Measurement Total { get; set; }

		[DataMember]
		public string Gas { get; set; }

		[DataMember]
		public decimal? ValveDrive { get; set; }

		[DataMember]
		public string[] Status { get; set; }

		public DataFrame()
		{
			// A new frame starts with an empty Status array rather than null.
			Status = new string[0];
		}

		public override string ToString()
		{
			// Each non-null measurement loses its inner spaces, so a measurement printing as
			// "14.70 PSIA" becomes the single token "14.70PSIA"; null measurements are skipped.
			var returnValue = "";
			if (Pressure != null)
			{
				returnValue += Pressure.ToString().Replace(" ", "") + " ";					
			}

			if (Temperature != null)
			{
				returnValue += Temperature.ToString().Replace(" ", "") + " ";
			}

			if (VolumetricFlow != null)
			{
				returnValue += VolumetricFlow.ToString().Replace(" ", "") + " ";
			}

			if (MassFlow != null)
			{
				returnValue += MassFlow.ToString().Replace(" ", "") + " ";
			}

			if (SetPoint != null)
			{
				returnValue += SetPoint.ToString().Replace(" ", "") + " ";
			}

			if (Total != null)
			{
				returnValue += Total.ToString().Replace(" ", "") + " ";
			}

			// The extra space leaves two spaces before the gas, e.g. "14.70PSIA  Air". With a null
			// gas and no measurements, Trim leaves an empty string.
			returnValue += " " + Gas;
			
			return returnValue.Trim();
		}

		public DataFrame Clone()
		{
			// Status refers to the same array as this frame's, so changing an element in one shows
			// in the other.
			return new DataFrame
			{
				Identifier = Identifier,
				Pressure = Pressure,
				Temperature = Temperature,
				VolumetricFlow = VolumetricFlow,
				MassFlow = MassFlow,
				SetPoint = SetPoint,
				Total = Total,
				Gas = Gas,
				ValveDrive = ValveDrive,
				Status = Status
			};
		}
	}
}
