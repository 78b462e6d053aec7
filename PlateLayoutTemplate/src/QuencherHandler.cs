using System.Collections.Generic;
using System.Reflection;
using Lorroza.Enumerations;

namespace PlateLayoutTemplate
{
    /// <summary>
    /// Class to handle setting properties of the <see cref="Lorroza.Enumerations.enumQuencher"/> type.   
    /// </summary>
    public class QuencherHandler : HandlerBase, IProperty
    {
        /// <summary>
        /// SetProperty
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="obj">An object</param>
        /// <param name="propInfo">property informmation</param>
        /// <param name="propValue">property value</param>
        /// <param name="errorMessages">List of error messages found</param>
        /// <returns>True if the property is of the quencher type; otherwise false.</returns>
        public bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase
        {
            // The full type name is compared rather than the type itself, so only enumQuencher
            // properties are claimed; returning false lets the next handler try.
            if (propInfo.PropertyType.FullName != typeof(enumQuencher).FullName)
            {
                return false;
            }

            enumQuencher enumValue;
            // Case-insensitive parse, so "bhq1" and "BHQ1" both match a member name.
            if (System.Enum.TryParse(propValue, true, out enumValue))
            {
                propInfo.SetValue(obj, enumValue, null);
            }
            else
            {
                // A bad value leaves the property at its current value and records an error; true
                // is still returned because the type was handled.
                AddErrorMessage(errorMessages, obj, propInfo, propValue);
            }

            return true;
        }
    }
}
