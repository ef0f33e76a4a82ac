using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Dallatix.TerrainGeneration
{
    /// <summary>
    /// Maps enum members to their Description text and back; members without one use their name.
    /// </summary>
    public class EnumStringConverter : IValueConverter
    {
        /// <summary>
        /// returns the string representation of the enum value
        /// If the string has a description attribute, it will return that string
        /// If it has no description attribute, it will return the exact name of the enum as a string
        /// </summary>
        /// <typeparam name="EnumType">the type of enum</typeparam>
        /// <param name="value">value to convert to string</param>
        public static string ConvertToString<EnumType>(EnumType value) where EnumType : Enum
        {
            return ConvertToString(value, null);
        }

        /// <summary>
        /// returns the string representation of the enum value
        /// If the string has a description attribute, it will return that string
        /// If it has no description attribute, it will return the exact name of the enum as a string
        /// </summary>
        /// <param name="value">value to convert to string</param>
        public static string ConvertToString(object value, Type targetType)
        {
            // A null value shows as an empty string.
            if (value == null)
            {
                return "";
            }
            object[] attr;
            // value must be a defined enum member. ToString of any other value names no field, so
            // GetField returns null and the chained call throws. targetType is not used.
            if ((attr = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)) != null
                && attr.Length > 0)
            {
                return ((DescriptionAttribute)attr[0]).Description;
            }
            else
            {
                return value.ToString();
            }
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToString(value, targetType);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. A member with a Description matches only by that
        /// text, never by its name; with duplicate texts, the first field returned by GetFields
        /// wins.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            //look through all fields of the target type to see if the description matches the value given
            //if it doesnt match any fields, throw an error / exception
            foreach (FieldInfo info in targetType.GetFields())
            {
                if (Attribute.GetCustomAttribute(info, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description.Equals(value))
                    {
                        return info.GetValue(null);
                    }
                }
                else
                {
                    if (info.Name.Equals(value))
                    {
                        return info.GetValue(null);
                    }
                }
            }

            // Thrown for any string that matches no member.
            throw new ArgumentException("Not found.", "description");
        }
    }
}
