/*
 * Converts imported CSV text into typed property values. GetPropertyHandlers gives the ordered
 * list that GetDataContent walks for each column. Every handler in this file returns false when
 * the property isn't its kind, which lets the next one try, and returns true once it has taken the
 * property, whether or not the value was valid. Because the name-based handlers come before
 * StringHandler, a string property named Unit goes through QuantityUnitHandler instead of being
 * copied as it is.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Eco.Common;

namespace PlateLayoutTemplate
{
    public class PropertyHandler
    {
        public static IEnumerable<IProperty> GetPropertyHandlers()
        {
            return new List<IProperty>
                       {
                           new ColorHandler(), 
                           new QuantityUnitHandler(),
                           new StringHandler(),
                           new DoubleHandler(),
                           new ReporterHandler(),
                           new QuencherHandler()
                       };
        }
    }

    public abstract class HandlerBase
    {
        /// <summary>
        /// Builds messages such as: Well "A1" quantity has invalid value abc. It uses the record's
        /// header and the lower-cased display name of the property.
        /// </summary>
        protected void AddErrorMessage<T>(List<string> errorMessages, T obj, PropertyInfo propInfo, string propValue) where T : PlateBase
        {
            var ioErrorMessage = string.Format("{0} {1} has invalid value {2}",
                                               obj.GetMessageHeader(), CsvExportExtensions.GetPropertyName(propInfo).ToLower(), propValue);
            errorMessages.Add(ioErrorMessage);
        }
    }

    public class ColorHandler : HandlerBase, IProperty
    {
        // As fully support for RGB mode is unknown for now, most significant bit of Alpha is always set.
        // e.g. -16777216 = System.Drawing.Color.Black.ToArgb()
        public bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase
        {
            if (propInfo.Name != "Color")
            {
                return false;
            }

            // Only parts that parse as 0 to 255 are kept. With "255,0,0" the value is 0xFF0000
            // plus the alpha bits, which gives -65536. Anything other than exactly three valid
            // parts leaves the property unchanged, adds no message and still returns true.
            var rgb = new List<int>();
            propValue = propValue.Replace("\"", string.Empty);
            var strColors = propValue.Split(new[] { ',' });
            foreach (var strColor in strColors)
            {
                int result;
                if (int.TryParse(strColor.Trim(), out result) && result > -1 && result < 256)
                {
                    rgb.Add(result);
                }
            }
            if (rgb.Count == 3)
            {
                var value = (rgb[0] << 16) + (rgb[1] << 8) + rgb[2];
                int mostSignificantByte = 255;
                mostSignificantByte <<= 24;
                value |= mostSignificantByte;
                propInfo.SetValue(obj, value, null);
            }
            return true;
        }
    }

    public class QuantityUnitHandler : HandlerBase, IProperty
    {
        public bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase
        {
            if (propInfo.Name != "Unit")
            {
                return false;
            }

            // Empty or unknown units become "copies", so this handler never reports an error.
            propValue = PlateAssay.GetEquivalentQuantityUnit(propValue);
            propInfo.SetValue(obj, propValue, null);

            return true;
        }
    }

    public class StringHandler : HandlerBase, IProperty
    {
        public bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase
        {
            // Compares type names, so only string properties match; an empty cell is stored as an
            // empty string.
            if (propInfo.PropertyType.FullName != typeof(string).FullName)
            {
                return false;
            }

            propInfo.SetValue(obj, propValue, null);
            return true;
        }
    }

    public class DoubleHandler : HandlerBase, IProperty
    {
        public bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase
        {
            if (propInfo.PropertyType.FullName != typeof(double?).FullName)
            {
                return false;
            }

            // An empty cell leaves the nullable value as it is. Text that double.TryParse rejects
            // under the current culture adds a message and also leaves the value as it is.
            if (!string.IsNullOrEmpty(propValue))
            {
                double result;
                if (double.TryParse(propValue, out result))
                {
                    propInfo.SetValue(obj, result, null);
                }
                else
                {
                    AddErrorMessage(errorMessages, obj, propInfo, propValue);
                }
            }

            return true;
        }
    }

    public class ReporterHandler : HandlerBase, IProperty
    {
        public bool SetProperty<T>(T obj, PropertyInfo propInfo, string propValue, List<string> errorMessages) where T : PlateBase
        {
            if (propInfo.PropertyType.FullName != typeof(Lorroza.Enumerations.enumReporter).FullName)
            {
                return false;
            }

            Lorroza.Enumerations.enumReporter result;
            // Parses the reporter name ignoring case. A failure, including an empty cell, adds a
            // message and keeps the old value.
            if (Enum.TryParse(propValue, true, out result))
            {
				propInfo.SetValue(obj, result, null);
            }
            else
            {
                AddErrorMessage(errorMessages, obj, propInfo, propValue);
            }
            return true;
        }
    }
}
