/*
 * Describes a device measurement unit: an integer address, a display label, a primary measurement
 * type with up to two optional sub-types, and a decimal multiplier toward a standard unit. The
 * shorter constructors chain into the two full ones, filling in a null sub-type and a multiplier
 * of 1. Equals, GetHashCode and the equality operators all judge identity by label and address
 * alone, so they agree when units are used as dictionary keys or set members.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [DataContract]
    [KnownType(typeof(MeasurementType))]
    public class Unit
    {
        /// <summary>
        /// Leaves every property at its default, so Label is null and ToStandardMultiplier is 0.
        /// </summary>
        public Unit()
        {
        }

        /// <summary>
        /// The null argument selects the MeasurementType? overload, so the result has no sub-type
        /// and a multiplier of 1.
        /// </summary>
        public Unit(int addressValue, string label, MeasurementType parameterType)
            : this(addressValue, label, parameterType, null)
        {
        }

        public Unit(int addressValue, string label, MeasurementType parameterType, decimal toStandardMultiplier)
            : this(addressValue, label, parameterType, null, toStandardMultiplier)
        {
        }

        public Unit(
            int addressValue, 
            string label, 
            MeasurementType parameterType, 
            MeasurementType? subType)
            : this(addressValue, label, parameterType, subType, 1)
        {
        }


        public Unit(
            int addressValue, 
            string label, 
            MeasurementType parameterType, 
            MeasurementType? subType,
            MeasurementType? secondarySubType)
            : this(addressValue, label, parameterType, subType, secondarySubType, 1)
        {
        }


        /// <summary>
        /// SecondarySubType is not assigned here and stays null.
        /// </summary>
        public Unit(
            int addressValue, 
            string label, 
            MeasurementType parameterType, 
            MeasurementType? subType,
            decimal toStandardMultiplier)
        {
            AddressValue = addressValue;
            Label = label;
            ParameterType = parameterType;
            SubType = subType;
            ToStandardMultiplier = toStandardMultiplier;
        }

        public Unit(
            int addressValue,
            string label,
            MeasurementType parameterType,
            MeasurementType? subType,
            MeasurementType? secondarySubType,
            decimal toStandardMultiplier)
        {
            AddressValue = addressValue;
            Label = label;
            ParameterType = parameterType;
            SubType = subType;
            SecondarySubType = secondarySubType;
            ToStandardMultiplier = toStandardMultiplier;
        }

        [DataMember]
        public int AddressValue { get; protected set; }

        [DataMember]
        public string Label { get; protected set; }

        [DataMember]
        public MeasurementType ParameterType { get; protected set; }

        [DataMember]
        public MeasurementType? SubType { get; protected set; }
        public MeasurementType? SecondarySubType { get; protected set; }
        /// <summary>
        /// Returns the primary type followed by the sub-types that are set; for example,
        /// ParameterType X with SubType Y gives [X, Y]. Each call builds a new array.
        /// </summary>
        public MeasurementType[] ParameterTypes
        {
            get
            {
                if (!SubType.HasValue && !SecondarySubType.HasValue)
                {
                    return new[] { ParameterType };
                }

                if (SubType.HasValue && !SecondarySubType.HasValue)
                {
                    return new[] { ParameterType, SubType.Value };
                }

                if (SubType.HasValue && SecondarySubType.HasValue)
                {
                    return new[] { ParameterType, SubType.Value, SecondarySubType.Value};
                }

                // Reached only when SecondarySubType is set while SubType is not, and callers then
                // receive null instead of an array.
                return null;
            }
        }

        [DataMember]
        public decimal ToStandardMultiplier { get; set; }


        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Only Label and AddressValue are compared; the types and the multiplier are ignored, and
        /// a null Label on this instance throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Unit;

            if (other == null)
                return false;

            if (Label.Equals(other.Label))
                return AddressValue.Equals(other.AddressValue);

            return false;
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal units hash alike; for example,
        /// a label hash h and address 5 give (h * 397) ^ 5.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked  // Overflow is fine, just wrap
            {
                var hash = 0;
                hash = (hash * 397) ^ Label.GetHashCode();
                hash = (hash * 397) ^ AddressValue.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Null cases are settled before Equals is called, so no member is ever invoked on a null
        /// reference.
        /// </summary>
        public static bool operator ==(Unit x, Unit y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
                return true;

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            return x.Equals(y);
        }

        public static bool operator !=(Unit x, Unit y)
        {
            return !(x == y);
        }
    }
}
