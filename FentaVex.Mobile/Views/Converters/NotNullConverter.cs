/*
 * Turns any value into whether it is present: true for any non-null value, false for null. It
 * cannot convert back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    public class NotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
