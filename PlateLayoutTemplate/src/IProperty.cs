using System.Collections.Generic;
using System.Reflection;
using Lorroza.Enumerations;
using Eco.Common;

namespace PlateLayoutTemplate
{
    /// <summary>
    /// Interface that defines SetProperty method.  
    /// 
    /// This method looks at the class/property combination and initializes the property depending on the underlying type.
    /// </summary>
    public interface IProperty
    {
        /// <summary>
        /// SetProperty
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="obj">An object</param>
        /// <param name="propInfo">metadata about the property being partially handled</param>
        /// <param name="propValue">The property value</param>
        /// <param name="errorMessages">list of error messages found</param>
        /// <returns>True if successful.</returns>
        bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase;
    }
}
