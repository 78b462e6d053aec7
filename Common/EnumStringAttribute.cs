using System;
using System.Reflection;

namespace Eco.Common
{
    /// <summary>
    /// Gives an enum member the text that is shown and written for it, and optionally the type of the values it
    /// stands for (a column type, say).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumStringAttribute : Attribute
    {
        #region Constructors

        public EnumStringAttribute(string text) : this(text, typeof(string))
        {
        }

        public EnumStringAttribute(string text, Type type)
        {
            Text = text;
            Type = type;
        }

        #endregion

        #region Properties

        public string Text { get; private set; }

        public Type Type { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The text of the member, or its name when it has no attribute.
        /// </summary>
        public static string GetText(Enum value)
        {
            var attribute = GetAttribute(value);
            return attribute == null ? value.ToString() : attribute.Text;
        }

        /// <summary>
        /// The type the member stands for, or string when it has no attribute.
        /// </summary>
        public static Type GetType(Enum value)
        {
            var attribute = GetAttribute(value);
            return attribute == null ? typeof(string) : attribute.Type;
        }

        /// <summary>
        /// The member of enumType whose text is text, or null when none has it.
        /// </summary>
        public static object GetEnum(Type enumType, string text)
        {
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = (EnumStringAttribute)GetCustomAttribute(field, typeof(EnumStringAttribute));
                if (attribute != null && attribute.Text == text)
                {
                    return field.GetValue(null);
                }
            }

            return null;
        }

        private static EnumStringAttribute GetAttribute(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? null : (EnumStringAttribute)GetCustomAttribute(field, typeof(EnumStringAttribute));
        }

        #endregion
    }
}
