using System.Collections.Generic;
using System.Reflection;
using Lorroza.Enumerations;

namespace PlateLayoutTemplate
{
    public interface IProperty
    {
        bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase;
    }
}
