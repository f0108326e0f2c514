/*
 * Builds the item template for a chapter list, where each chapter becomes a label showing its
 * name, coloured by its read progress, and tapping it runs the page's read-chapter command with
 * that chapter. Converters are looked up in page resources first, then in application resources.
 */
using System.Runtime.CompilerServices;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Helpers;
using FentaVex.Mobile.Models;
using FentaVex.Mobile.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    public partial class ReadMangaPage : ContentPage
    {
        private DataTemplate CreateChapterTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Padding = new Thickness(4),
                    HeightRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // The source is the page itself rather than the item, so the command comes from
                // the page's view model, while "." passes the tapped chapter as the parameter.
                label.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.ReadChapterCommand", source: this));
                label.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                label.SetBinding(Label.TextProperty, new Binding(nameof(Chapter.Name)));
                // The converter is looked up each time a label is created; if the key is missing,
                // the binding gets no converter.
                label.SetBinding(Label.TextColorProperty, new Binding(nameof(Chapter.ReadProgress), converter: FindConverter("ReadProgressToColor")));

                return label;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var local))
                return local as IValueConverter;

            // A key found in page resources wins even when it is not a converter, returning null
            // without checking application resources.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var shared))
                return shared as IValueConverter;

            return null;
        }
    }
}
