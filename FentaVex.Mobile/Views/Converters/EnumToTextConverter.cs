using FentaVex.Core.Common;
using FentaVex.Mobile.Resources;
using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    /// <summary>
    /// The label of an enum value: the string resource its DisplayString names, in the display
    /// language; a value without one shows its name.
    /// </summary>
    public class EnumToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ToText(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        public static string ToText(object value)
        {
            if (!(value is Enum))
            {
                return value?.ToString();
            }
            var key = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayStringAttribute>()?.Key;
            return (key == null ? null : StringResources.ResourceManager.GetString(key, StringResources.Culture)) ?? value.ToString();
        }
    }
}
