/*
 * A multi-binding converter that yields true only when every bound value is a boxed true.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    /// <summary>
    /// True when every bound value is true.
    /// </summary>
    public class AllTrueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Any false, null or non-bool value makes the result false, and so does a null array. An
        /// empty array gives true, because All holds when there are no elements.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values != null && values.All(x => x is true);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
