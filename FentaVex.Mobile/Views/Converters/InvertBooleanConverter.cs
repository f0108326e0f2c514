/*
 * Negates a bool in both directions. Anything that is not exactly true, including null or a
 * non-bool value, converts to true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
    }
}
