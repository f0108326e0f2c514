using FentaVex.Core.Entities;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    /// <summary>
    /// A manga's read progress as text: its label and how many chapters are read of all.
    /// </summary>
    public class ReadProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Manga manga))
            {
                return null;
            }
            var readCount = manga.Chapters?.FindAll(x => x.ReadProgress >= 100).Count ?? 0;
            return $"{EnumToTextConverter.ToText(manga.ReadProgress)} ({readCount}/{manga.ChapterCount})";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
