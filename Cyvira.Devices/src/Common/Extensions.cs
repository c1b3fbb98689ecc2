using System;
using System.ComponentModel;
using System.Linq;

namespace Cyvira.Devices.Common.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// The text of the member's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return value.GetAttributeValue<DescriptionAttribute, string>(x => x.Description) ?? value.ToString();
        }

        /// <summary>
        /// Reads a value from the attribute placed on the enum member; default when it has none.
        /// </summary>
        public static TValue GetAttributeValue<TAttribute, TValue>(this Enum value, Func<TAttribute, TValue> selector)
            where TAttribute : Attribute
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            var attribute = member?.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
            return attribute == null ? default(TValue) : selector(attribute);
        }

        public static string RemoveLastCharacter(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Substring(0, value.Length - 1);
        }

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string[] SplitAndTrim(this string value, char separator)
        {
            return value.Split(separator).Select(x => x.Trim()).ToArray();
        }
    }
}
