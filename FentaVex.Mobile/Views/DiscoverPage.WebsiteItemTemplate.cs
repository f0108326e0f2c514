/*
 * Builds one row of a website list in code: a grid with the bold display name on the left, the
 * language in a fixed 40-unit right column, and a thin divider underneath. Tapping the row runs a
 * command found through root's binding context and passes it the row's own item.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views
{
    public partial class DiscoverPage : ContentPage
    {
        private sealed partial class WebsiteItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(32, 0, 32, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(40) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(1) }
                    }
                };

                // The path starts at root's BindingContext because the row's own context is the
                // list item, which would not resolve this command.
                grid.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.ShowWebsiteCommand", source: root));
                // "." binds to the row's binding context, so the command receives the tapped item.
                grid.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                grid.SetValue(TouchEffect.NativeAnimationProperty, true);

                // Row 0 is Auto-sized, so this 44-unit label sets the row height.
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 44,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "DisplayName");
                grid.Children.Add(nameLabel);

                var languageLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(languageLabel, 1);
                languageLabel.SetBinding(Label.TextProperty, "Language");
                grid.Children.Add(languageLabel);

                var divider = new BoxView
                {
                    Opacity = 0.1
                };
                Grid.SetRow(divider, 1);
                Grid.SetColumnSpan(divider, 2);
                // A dynamic resource lets the divider colour follow later changes to
                // "ColorDivider".
                divider.SetDynamicResource(BoxView.ColorProperty, "ColorDivider");
                grid.Children.Add(divider);

                return grid;
            }
        }
    }
}
