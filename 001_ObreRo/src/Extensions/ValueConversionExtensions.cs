/*
 * Converts a value, expected to be a string in most branches, to a target type for a bindable
 * property by trying in turn a cached converter, enum parsing, the TypeConverterAttribute on
 * Xamarin.Forms types, the font-size converter and finally Convert.ChangeType with the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace ObreRo.Extensions
{
    public static class ValueConversionExtensions
    {
        /// <summary>
        /// Cache of converters by target type, static and so shared by all calls; only the
        /// Xamarin.Forms branch adds to it.
        /// </summary>
        private static Dictionary<Type, TypeConverter> _converter = new Dictionary<Type, TypeConverter>();

        public static object ConvertTo(this object value, Type toType, BindableProperty bindableProperty)
        {
            if (_converter.TryGetValue(toType, out TypeConverter converter))
            {
                return converter.ConvertFromInvariantString((string)value);
            }

            if (toType.IsEnum)
            {
                return Enum.Parse(toType, (string)value);
            }

            if (toType.Namespace.StartsWith("Xamarin.Forms"))
            {
                TypeConverterAttribute typeConverter = toType.GetCustomAttribute<TypeConverterAttribute>(true);
                if (typeConverter != null && typeConverter.ConverterTypeName != null)
                {
                    // The converter named on the attribute is created by reflection once and
                    // cached, so later values of that type take the first branch.
                    converter = (TypeConverter)Activator.CreateInstance(Type.GetType(typeConverter.ConverterTypeName));
                    _converter.Add(toType, converter);

                    return converter.ConvertFromInvariantString((string)value);
                }
            }

            if (bindableProperty != null && toType == typeof(double) &&
                bindableProperty.PropertyName.Equals("FontSize", StringComparison.InvariantCultureIgnoreCase))
            {
                return new FontSizeConverter().ConvertFromInvariantString((string)value);
            }

            return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
        }
    }
}
