using System;
using System.ComponentModel;

namespace Eco.Common
{
    /// <summary>
    /// Texts of enum members.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The <see cref="EnumStringAttribute"/> text of the member, or its name.
        /// </summary>
        public static string GetText(this Enum value)
        {
            return EnumStringAttribute.GetText(value);
        }

        /// <summary>
        /// The <see cref="DescriptionAttribute"/> text of the member, or its name.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
