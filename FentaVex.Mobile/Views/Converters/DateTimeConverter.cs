using System;
using System.Globalization;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    /// <summary>
    /// A stored (UTC) time shown in local time; none shows nothing.
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime time ? time.ToLocalTime().ToString("g", culture) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
