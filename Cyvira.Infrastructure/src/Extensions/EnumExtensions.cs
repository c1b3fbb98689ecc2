/*
 * Maps enum values to and from the text of their DescriptionAttribute, and falls back to the
 * member name when no description is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cyvira.Infrastructure.Extensions
{
    public static class EnumExtensions
    {
        public static string GetEnumDescription(this object value)
        {
            // The value must be a named member of its enum, because the field is looked up by the
            // name ToString returns.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            return attributes.Length == 0 ? value.ToString() : ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
        }

        public static T GetEnumFromDescription<T>(this string stringValue) where T : struct
        {
            Type enumType = typeof(T);
            foreach (Enum val in Enum.GetValues(enumType))
            {
                // Equals is an ordinal, case-sensitive match. Members are tried in value order and
                // the first match wins; a member with no description matches on its name.
                if (GetEnumDescription(val).Equals(stringValue))
                    return (T)(object)val;
            }
            throw new ArgumentException("No matching enum value found.");
        }

        /// <summary>
        /// enumType must be an enum type, since Enum.GetValues throws ArgumentException for any
        /// other type.
        /// </summary>
        public static IEnumerable<string> GetEnumDescriptions(Type enumType)
        {
            Collection<string> returnValue = new Collection<string>();
            foreach (var val in Enum.GetValues(enumType))
                returnValue.Add(GetEnumDescription(val));
            return returnValue;
        }

        public static IEnumerable<string> GetEnumDescriptions<T>(this IEnumerable<T> enums)
        {
            Collection<string> returnValue = new Collection<string>();
            foreach (var val in enums)
                returnValue.Add(EnumExtensions.GetEnumDescription(val));
            return returnValue;
        }
    }
}
