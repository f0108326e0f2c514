/*
 * Builds the bookmark page's view tree in code: a grouped, pull-to-refresh grid of bookmarks, a
 * floating sync button, a loading spinner and a dimmed detail popup for the selected item.
 * Controls bind by name to the autowired view model, which also shows and hides the popup.
 */
using System;
using Prism.Mvvm;
using FentaVex.Mobile.Resources;
using FentaVex.Mobile.ViewModels;
using FentaVex.Mobile.Views.Converters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookmarkPage : ContentPage
    {
        private BookmarkPage root;
        private Grid MangaPopup;

        /// <summary>
        /// Reading the resource as OnPlatform&lt;string&gt; and casting it to string picks the
        /// current platform's value on every access.
        /// </summary>
        private static string MaterialFontFamily => (string)(OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"];

        /// <summary>
        /// The converters must be added to Resources first, because later bindings fetch them by
        /// key.
        /// </summary>
        private void InitializeComponent()
        {
            root = this;
            Title = StringResources.Nav_Bookmark;
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);

            Resources.Add("EnumToText", new EnumToTextConverter());
            Resources.Add("ReadProgressConverter", new ReadProgressConverter());
            Resources.Add("WebsiteNameToDisplayName", new WebsiteNameToDisplayName());
            Resources.Add("InvertBooleanConverter", new InvertBooleanConverter());

            var layout = new Grid();

            // Bookmark list
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(BookmarkPageViewModel.RefreshCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(BookmarkPageViewModel.IsRefreshing));

            var collectionView = new CollectionView
            {
                IsGrouped = true
            };
            Grid.SetRow(collectionView, 0);
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(BookmarkPageViewModel.MangaGroups));
            collectionView.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                SnapPointsType = SnapPointsType.None,
                Span = Device.Idiom == TargetIdiom.Tablet ? 5 : 3
            };
            collectionView.GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderView);
            collectionView.ItemTemplate = new DataTemplate(CreateMangaItemView);

            var emptyView = new Controls.EmptyView();
            emptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BookmarkPageViewModel.IsLoading), converter: (IValueConverter)Resources["InvertBooleanConverter"]));
            emptyView.SetValue(Controls.EmptyView.MessageProperty, StringResources.Bookmark_Empty);
            collectionView.EmptyView = emptyView;

            refreshView.Content = collectionView;
            layout.Children.Add(refreshView);

            // Sync button
            var syncFrame = new Frame
            {
                Margin = new Thickness(0, 0, 16, 16),
                Padding = new Thickness(0),
                CornerRadius = 28,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 56
            };
            var syncButton = new ImageButton
            {
                Padding = new Thickness(12),
                BackgroundColor = Color.WhiteSmoke,
                HeightRequest = 56,
                WidthRequest = 56
            };
            syncButton.SetBinding(ImageButton.CommandProperty, nameof(BookmarkPageViewModel.SyncAllCommand));
            syncButton.Source = new FontImageSource
            {
                FontFamily = MaterialFontFamily,
                Glyph = "\uDB81\uDCE6",
                Color = Color.Black
            };
            syncFrame.Content = syncButton;
            layout.Children.Add(syncFrame);

            // Loading indicator
            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(BookmarkPageViewModel.IsLoading));
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(BookmarkPageViewModel.IsLoading));
            layout.Children.Add(activityIndicator);

            // Manga popup
            MangaPopup = new Grid
            {
                BackgroundColor = Color.FromHex("#80000000"),
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MangaPopup.SetBinding(VisualElement.IsVisibleProperty, nameof(BookmarkPageViewModel.IsMangaPopupVisible));

            var dismissArea = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dismissArea.SetBinding(TouchEffect.CommandProperty, nameof(BookmarkPageViewModel.HideMangaPopupCommand));
            MangaPopup.Children.Add(dismissArea);

            var popupFrame = new Frame
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.End
            };
            popupFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorSurface");

            var popupContent = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 160 },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var nameLabel = new Label
            {
                Margin = new Thickness(4),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label))
            };
            nameLabel.SetBinding(Label.TextProperty, "SelectedManga.Name");
            popupContent.Children.Add(nameLabel);

            var detailsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 110 },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(detailsGrid, 1);

            var thumbnailFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 4,
                HeightRequest = 160
            };
            var thumbnail = new Image
            {
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFill,
                HeightRequest = 160
            };
            thumbnail.SetBinding(Image.SourceProperty, "SelectedManga.Thumbnail");
            thumbnailFrame.Content = thumbnail;
            detailsGrid.Children.Add(thumbnailFrame);

            var infoStack = new StackLayout();
            Grid.SetColumn(infoStack, 1);

            var sourceLabel = new Label();
            sourceLabel.SetBinding(Label.TextProperty, new Binding("SelectedManga.Website", converter: (IValueConverter)Resources["WebsiteNameToDisplayName"], stringFormat: StringResources.Manga_Source));
            infoStack.Children.Add(sourceLabel);

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, new Binding("SelectedManga.Status", converter: (IValueConverter)Resources["EnumToText"], stringFormat: StringResources.Manga_Status));
            infoStack.Children.Add(statusLabel);

            var progressLabel = new Label();
            progressLabel.SetBinding(Label.TextProperty, new Binding(nameof(BookmarkPageViewModel.SelectedManga), converter: (IValueConverter)Resources["ReadProgressConverter"], stringFormat: StringResources.Manga_Read_Progress));
            infoStack.Children.Add(progressLabel);

            detailsGrid.Children.Add(infoStack);
            popupContent.Children.Add(detailsGrid);

            var actionsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                }
            };
            Grid.SetRow(actionsGrid, 2);
            actionsGrid.Resources.Add(new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorSurface") },
                    new Setter { Property = Button.BorderColorProperty, Value = new DynamicResource("ColorPrimaryText") },
                    new Setter { Property = Button.BorderWidthProperty, Value = 1d },
                    new Setter { Property = Button.ContentLayoutProperty, Value = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 10) },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 4 },
                    new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("ColorPrimaryText") }
                }
            });

            var showButton = new Button
            {
                ImageSource = CreateIcon("\uDB80\uDEFD", "ColorPrimaryText")
            };
            Grid.SetColumn(showButton, 0);
            showButton.SetBinding(Button.CommandProperty, nameof(BookmarkPageViewModel.ShowMangaCommand));
            showButton.SetBinding(Button.CommandParameterProperty, nameof(BookmarkPageViewModel.SelectedManga));
            actionsGrid.Children.Add(showButton);

            var downloadButton = new Button
            {
                ImageSource = CreateIcon("\uDB82\uDF8F", "ColorPrimaryText")
            };
            Grid.SetColumn(downloadButton, 1);
            downloadButton.SetBinding(Button.CommandProperty, nameof(BookmarkPageViewModel.DownloadCommand));
            downloadButton.SetBinding(Button.CommandParameterProperty, nameof(BookmarkPageViewModel.SelectedManga));
            actionsGrid.Children.Add(downloadButton);

            var bookmarkButton = new Button
            {
                ImageSource = CreateIcon("\uDB80\uDCC0", "ColorPrimaryText")
            };
            Grid.SetColumn(bookmarkButton, 2);
            bookmarkButton.SetBinding(Button.CommandProperty, nameof(BookmarkPageViewModel.ToogleBookmarkCommand));
            bookmarkButton.SetBinding(Button.CommandParameterProperty, nameof(BookmarkPageViewModel.SelectedManga));
            bookmarkButton.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("SelectedManga.IsBookmark"),
                Value = "False",
                Setters =
                {
                    new Setter { Property = Button.ImageSourceProperty, Value = CreateIcon("\uDB80\uDCC3", "ColorPrimaryText") }
                }
            });
            actionsGrid.Children.Add(bookmarkButton);

            var readNowButton = new Button
            {
                BorderWidth = 0,
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 10),
                Text = StringResources.Manga_ReadNow,
                ImageSource = CreateIcon("\uDB80\uDF31", "ColorOnPrimary")
            };
            Grid.SetColumn(readNowButton, 3);
            readNowButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorPrimary");
            readNowButton.SetBinding(Button.CommandProperty, nameof(BookmarkPageViewModel.ReadNowCommand));
            readNowButton.SetBinding(Button.CommandParameterProperty, nameof(BookmarkPageViewModel.SelectedManga));
            readNowButton.SetDynamicResource(Button.TextColorProperty, "ColorOnPrimary");
            actionsGrid.Children.Add(readNowButton);

            popupContent.Children.Add(actionsGrid);
            popupFrame.Content = popupContent;
            MangaPopup.Children.Add(popupFrame);
            layout.Children.Add(MangaPopup);

            Content = layout;
        }

        private static FontImageSource CreateIcon(string glyph, string colorResourceKey)
        {
            var icon = new FontImageSource
            {
                FontFamily = MaterialFontFamily,
                Glyph = glyph,
                Size = Device.GetNamedSize(NamedSize.Title, typeof(Label))
            };
            // A dynamic resource lets the icon color follow theme changes.
            icon.SetDynamicResource(FontImageSource.ColorProperty, colorResourceKey);
            return icon;
        }
    }
}
