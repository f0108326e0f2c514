/*
 * Builds a group header for bookmarks: a bold label bound to the group's Name sits above a
 * one-unit divider in a two-row grid. The name passes through a converter looked up in the page's
 * resources first, then the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using FentaVex.Mobile.Models;

namespace FentaVex.Mobile.Views
{
	public partial class BookmarkPage : ContentPage
	{

        public object CreateGroupHeaderView()
        {
            // If neither dictionary has the key, or the value is no IValueConverter, the binding
            // gets a null converter and shows Name unchanged.
            if (!Resources.TryGetValue("WebsiteNameToDisplayName", out var converter))
                Application.Current?.Resources.TryGetValue("WebsiteNameToDisplayName", out converter);

            var label = new Label { Margin = new Thickness(8, 0, 0, 0), FontAttributes = FontAttributes.Bold, FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Subtitle"), VerticalOptions = LayoutOptions.End };
            label.SetBinding(Label.TextProperty, new Binding("Name") { Converter = converter as IValueConverter });

            var divider = new BoxView { Margin = new Thickness(8, 0, 8, 0), HeightRequest = 1 };
            Grid.SetRow(divider, 1);
            // A dynamic resource lets the divider colour follow resource changes at runtime.
            divider.SetDynamicResource(BoxView.ColorProperty, "ColorDivider");

            // The label is in the 40-high top row by default, aligned to its bottom.
            return new Grid
            {
                RowDefinitions = { new RowDefinition { Height = 40 }, new RowDefinition { Height = 1 } },
                Children =
                        {
                            label,
                            divider
                        }
            };
        }
    }
}
