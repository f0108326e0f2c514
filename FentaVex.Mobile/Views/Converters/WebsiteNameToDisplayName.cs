using FentaVex.Core.Services;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Converters
{
    /// <summary>
    /// A website's display name from its name; an unknown name shows as it is.
    /// </summary>
    public class WebsiteNameToDisplayName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var websites = ((PrismApplication)Application.Current).Container.Resolve<IWebsiteProvider>().Websites;
            return websites.FirstOrDefault(x => x.Name == value as string)?.DisplayName ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
