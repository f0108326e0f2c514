using System;
using System.Globalization;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    /// <summary>
    /// A chapter's colour by its read percent: unread in the text colour, started in the accent
    /// colour, read to the end greyed out.
    /// </summary>
    public class ReadProgressToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var progress = value is int percent ? percent : 0;
            var key = progress >= 100 ? "ColorSecondaryText" : progress > 0 ? "ColorAccent" : "ColorPrimaryText";
            return Application.Current.Resources.TryGetValue(key, out var color) ? color : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
