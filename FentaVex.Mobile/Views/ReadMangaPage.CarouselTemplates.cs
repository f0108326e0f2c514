/*
 * Builds in code the views this reading page shows: a pinch-zoomable page image, a panel with an
 * ad and a next-chapter button, and a running spinner. Each method returns a fresh view per call.
 * FindResource looks up styles and converters in the page's resources first, then in the
 * application's.
 */
using Prism.Services;
using FentaVex.Core.Entities;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    public partial class ReadMangaPage : ContentPage
    {
        private View CreatePageTemplate()
        {
            var container = new PinchToZoomContainer
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // Each container gets its own subscriptions, so every page image reports pinch start
            // and end back to this page.
            container.PinchEnded += PinchToZoomContainer_PinchEnded;
            container.PinchStarted += PinchToZoomContainer_PinchStarted;

            var image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Path "." binds the whole binding context of the item, not a property of it, as the
            // image source.
            image.SetBinding(Image.SourceProperty, new Binding("."));

            container.Content = image;
            return container;
        }

        private View CreateNextChapterTemplate()
        {
            var grid = new Grid();
            // "*, Auto" gives the ad in row 0 all remaining height, and row 1 only the button's
            // height.
            grid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto"));

            var ads = new AdsView
            {
                Size = AdsView.Sizes.MediumRectangle
            };
            grid.Children.Add(ads);

            var nextButton = new Button
            {
                Margin = new Thickness(8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindResource("NextButtonStyle"),
                Text = StringResources.ReadManga_NextChapter
            };
            Grid.SetRow(nextButton, 1);
            // Takes the page's BindingContext instead of the item's, so the command and visibility
            // bindings below resolve against the page's view model.
            nextButton.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: this));
            nextButton.SetBinding(Button.CommandProperty, new Binding("ReadNextChaterCommand"));

            var visibility = new MultiBinding
            {
                Converter = (IMultiValueConverter)FindResource("AllTrueConverter")
            };
            visibility.Bindings.Add(new Binding("CanReadNextChapter"));
            visibility.Bindings.Add(new Binding("IsLoading", converter: (IValueConverter)FindResource("InvertBoolean")));
            // Shown only when CanReadNextChapter is true and IsLoading, inverted, is also true;
            // while loading, the button stays hidden even if a next chapter exists.
            nextButton.SetBinding(VisualElement.IsVisibleProperty, visibility);

            grid.Children.Add(nextButton);
            return grid;
        }

        private View CreateLoadingTemplate()
        {
            return new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center
            };
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Fallback to application resources; the indexer throws if the key is missing there as
            // well.
            return Application.Current.Resources[key];
        }
    }
}
