using System;

namespace Cyvira.Devices
{
    /// <summary>
    /// The display text of a measurement type, read by ParameterTypeExtension.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ParameterTypeDescription : Attribute
    {
        public ParameterTypeDescription(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
