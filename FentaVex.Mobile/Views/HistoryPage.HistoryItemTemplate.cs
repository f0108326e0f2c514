/*
 * Builds, in code, the data template for each row of the history list, using converters that are
 * looked up by key. Each row is a padded grid whose touch effect runs the page view model's
 * ShowMangaCommand on tap and ShowMangaPopupCommand on long press, passing the row's own item.
 * Inside it, a fixed 90-wide thumbnail column sits beside a details stack with name, website,
 * read-progress and read-date labels.
 */
using System.ComponentModel;
using FentaVex.Mobile.Resources;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views {
    public partial class HistoryPage : ContentPage {
        private DataTemplate CreateHistoryItemTemplate() {
            // The factory runs once for each row the list creates, so every row gets its own set
            // of views and bindings.
            return new DataTemplate(() => {
                var itemGrid = new Grid { Padding = new Thickness(8) };
                // A row's BindingContext is its history item, so the commands are reached through
                // the page's root element, while "." passes the item as the parameter.
                itemGrid.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.ShowMangaCommand", source: root));
                itemGrid.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                itemGrid.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("BindingContext.ShowMangaPopupCommand", source: root));
                itemGrid.SetBinding(TouchEffect.LongPressCommandParameterProperty, new Binding("."));
                itemGrid.SetValue(TouchEffect.NativeAnimationProperty, true);

                var contentGrid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = new GridLength(90) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var thumbnail = new Image {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 120d,
                    WidthRequest = 90d
                };
                thumbnail.SetBinding(Image.SourceProperty, new Binding("Thumbnail"));
                contentGrid.Children.Add(thumbnail);

                var details = new StackLayout { Spacing = 0d };
                // Column 1 is the star-width column, and the thumbnail stays in column 0 by
                // default.
                Grid.SetColumn(details, 1);

                var nameLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                details.Children.Add(nameLabel);

                var websiteLabel = new Label();
                // If the key is found in neither resource dictionary, the converter is null and
                // the binding shows the value unconverted.
                websiteLabel.SetBinding(Label.TextProperty, new Binding("Website", converter: FindConverter("WebsiteNameToDisplayName")));
                websiteLabel.SetDynamicResource(Label.TextColorProperty, "ColorSecondaryText");
                details.Children.Add(websiteLabel);

                var progressLabel = new Label();
                // Binding to "." hands the whole item to the converter, whose result is placed
                // into the localized progress format string.
                progressLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("ReadProgressConverter"), stringFormat: StringResources.Manga_Read_Progress));
                progressLabel.SetDynamicResource(Label.TextColorProperty, "ColorSecondaryText");
                details.Children.Add(progressLabel);

                var readedAtLabel = new Label();
                readedAtLabel.SetBinding(Label.TextProperty, new Binding("ReadedAt", converter: FindConverter("DateTimeConverter")));
                readedAtLabel.SetDynamicResource(Label.TextColorProperty, "ColorSecondaryText");
                details.Children.Add(readedAtLabel);

                contentGrid.Children.Add(details);
                itemGrid.Children.Add(contentGrid);
                return itemGrid;
            });
        }

        /// <summary>
        /// Page resources are checked first. A hit there returns at once, even if the value is not
        /// an IValueConverter, which then gives null without trying application resources.
        /// </summary>
        private IValueConverter FindConverter(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
