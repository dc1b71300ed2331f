/*
 * Reads attributes off an enum member by reflection. The value's name finds the enum's field, and
 * that field's Description or RegularExpression attribute is returned.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SMSPanel.Common.Extensions
{
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// The member's [Description] text, else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return GetAttribute<DescriptionAttribute>(value)?.Description ?? value.GetName();
        }

        public static string GetName(this Enum value)
        {
            return Enum.GetName(value.GetType(), value);
        }

        public static string GetRegularExpressionPattern(this Enum value)
        {
            return GetAttribute<RegularExpressionAttribute>(value)?.Pattern;
        }

        private static T GetAttribute<T>(Enum value) where T : Attribute
        {
            // A value with no named member, such as (SMSRoutes)99, has ToString "99", so GetField
            // finds nothing and ?. gives null; GetDescription then falls back to GetName, which is
            // null as well.
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }
    }
}
