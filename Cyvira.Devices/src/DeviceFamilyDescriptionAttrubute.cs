using System;

namespace Cyvira.Devices
{

    /// <summary>
    /// A custom attribute for specifying device attributes over device families.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field )]
    public sealed class DeviceFamilyDescriptionAttrubute : Attribute
    {
        /// <summary>
        /// Read through DeviceFamilyExtensions, which looks this attribute up on DeviceFamily enum
        /// members, so it is only meaningful when placed on such fields.
        /// </summary>
        public DeviceFamilyDescriptionAttrubute( MeasurementType mainMeasurementType, ProductFamily family )
        {
            // Both values are fixed at the attribute declaration; the setters exist but reflection
            // returns a fresh instance, so setting them never changes the enum's metadata.
            MainMeasurementType = mainMeasurementType;
            Family = family;
        }

        /// <summary>
        /// In the enumeration, MainMeasurementType specifies the family's primary gas measurement. 
        /// For example, a digital base mass flow meter would have a correponding enumeration member, Gauge,
        /// that would have a MainMeasurementType of MassFlow and a ProductFamily of 3.
        /// </summary>
        public MeasurementType MainMeasurementType { get; set; }
        
        /// <summary>
        /// In the enumeration, ProductFamily specifies the family type for the device enumeration member and 
        /// is mostly used for classification. For example, a digital base mass flow meter would have a
        /// corresponding enumeration member, Gauge, that would have a MainMeasurementType of MassFlow and 
        /// a ProductFamily of 3.
        /// </summary>
        public ProductFamily Family { get; set; }
    }
}
