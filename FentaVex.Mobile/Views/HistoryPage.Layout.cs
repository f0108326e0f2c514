/*
 * Builds the history page in code: a refreshable bound list, a popup for the selected manga, and a
 * loading spinner.
 */
using Prism.Mvvm;
using FentaVex.Mobile.Resources;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FentaVex.Mobile.Views
{
  public partial class HistoryPage : ContentPage
  {
    private HistoryPage root;
    /// <summary>
    /// Overlay that shows while the view model's IsMangaPopupVisible is true.
    /// </summary>
    private Grid MangaPopup;

    private void InitializeComponent()
    {
      var enumToTextConverter = new Converters.EnumToTextConverter();
      var readProgressConverter = new Converters.ReadProgressConverter();
      var websiteNameToDisplayName = new Converters.WebsiteNameToDisplayName();
      var dateTimeConverter = new Converters.DateTimeConverter();
      var invertBooleanConverter = new Converters.InvertBooleanConverter();

      var rootGrid = new Grid();
      var mangaPopup = new Grid();

      INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
      NameScope.SetNameScope(this, nameScope);
      nameScope.RegisterName("root", this);
      if (StyleId == null)
        StyleId = "root";
      nameScope.RegisterName("MangaPopup", mangaPopup);
      if (mangaPopup.StyleId == null)
        mangaPopup.StyleId = "MangaPopup";
      root = this;
      MangaPopup = mangaPopup;

      Title = StringResources.Nav_History;
      SetValue(ViewModelLocator.AutowireViewModelProperty, true);
      Resources.Add("EnumToText", enumToTextConverter);
      Resources.Add("ReadProgressConverter", readProgressConverter);
      Resources.Add("WebsiteNameToDisplayName", websiteNameToDisplayName);
      Resources.Add("DateTimeConverter", dateTimeConverter);
      Resources.Add("InvertBooleanConverter", invertBooleanConverter);

      string materialFontFamily = (string) (OnPlatform<string>) Application.Current.Resources["MaterialFontFamily"];

      FontImageSource CreateIcon(string glyph, string colorKey)
      {
        var icon = new FontImageSource
        {
          FontFamily = materialFontFamily,
          Glyph = glyph,
          Size = Device.GetNamedSize(NamedSize.Title, typeof (FontImageSource))
        };
        icon.SetDynamicResource(FontImageSource.ColorProperty, colorKey);
        return icon;
      }

      // History list
      var refreshView = new RefreshView();
      refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
      refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

      var mangaList = new CollectionView
      {
        BackgroundColor = Color.White,
        ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem
      };
      Grid.SetRow(mangaList, 0);
      mangaList.SetBinding(ItemsView.ItemsSourceProperty, "Mangas");

      mangaList.ItemTemplate = CreateHistoryItemTemplate();

      var emptyView = new Controls.EmptyView
      {
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center
      };
      emptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: invertBooleanConverter));
      emptyView.SetValue(Controls.EmptyView.MessageProperty, StringResources.History_Empty);
      mangaList.EmptyView = emptyView;

      refreshView.Content = mangaList;
      rootGrid.Children.Add(refreshView);

      // Manga popup
      mangaPopup.BackgroundColor = Color.FromHex("#80000000");
      mangaPopup.SetBinding(VisualElement.IsVisibleProperty, "IsMangaPopupVisible");
      mangaPopup.RowSpacing = 0d;
      mangaPopup.VerticalOptions = LayoutOptions.FillAndExpand;

      var popupBackground = new Grid
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };
      popupBackground.SetBinding(TouchEffect.CommandProperty, "HideMangaPopupCommand");
      mangaPopup.Children.Add(popupBackground);

      var popupFrame = new Frame
      {
        Padding = new Thickness(0d),
        VerticalOptions = LayoutOptions.End
      };
      popupFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorSurface");

      var popupContent = new Grid
      {
        Padding = new Thickness(4d),
        RowDefinitions =
        {
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = 160 },
          new RowDefinition { Height = GridLength.Auto }
        }
      };

      var nameLabel = new Label
      {
        Margin = new Thickness(4d),
        FontAttributes = FontAttributes.Bold,
        FontSize = Device.GetNamedSize(NamedSize.Body, typeof (Label))
      };
      nameLabel.SetBinding(Label.TextProperty, "SelectedManga.Name");
      popupContent.Children.Add(nameLabel);

      var infoGrid = new Grid
      {
        ColumnDefinitions =
        {
          new ColumnDefinition { Width = 110 },
          new ColumnDefinition { Width = GridLength.Star }
        }
      };
      Grid.SetRow(infoGrid, 1);

      var thumbnailFrame = new Frame
      {
        Padding = new Thickness(0d),
        CornerRadius = 4f,
        HeightRequest = 160d
      };
      var thumbnail = new Image
      {
        Margin = new Thickness(0d),
        Aspect = Aspect.AspectFill,
        HeightRequest = 160d
      };
      thumbnail.SetBinding(Image.SourceProperty, "SelectedManga.Thumbnail");
      thumbnailFrame.Content = thumbnail;
      infoGrid.Children.Add(thumbnailFrame);

      var detailsLayout = new StackLayout();
      Grid.SetColumn(detailsLayout, 1);

      var sourceLabel = new Label();
      sourceLabel.SetBinding(Label.TextProperty, new Binding("SelectedManga.Website", converter: websiteNameToDisplayName, stringFormat: StringResources.Manga_Source));
      detailsLayout.Children.Add(sourceLabel);

      var statusLabel = new Label();
      statusLabel.SetBinding(Label.TextProperty, new Binding("SelectedManga.Status", converter: enumToTextConverter, stringFormat: StringResources.Manga_Status));
      detailsLayout.Children.Add(statusLabel);

      var progressLabel = new Label();
      progressLabel.SetBinding(Label.TextProperty, new Binding("SelectedManga", converter: readProgressConverter, stringFormat: StringResources.Manga_Read_Progress));
      detailsLayout.Children.Add(progressLabel);

      infoGrid.Children.Add(detailsLayout);
      popupContent.Children.Add(infoGrid);

      // Action buttons
      var actionBar = new Grid
      {
        ColumnDefinitions =
        {
          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
        }
      };
      Grid.SetRow(actionBar, 2);

      var buttonStyle = new Style(typeof (Button));
      buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("ColorSurface") });
      buttonStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = new DynamicResource("ColorPrimaryText") });
      buttonStyle.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 1d });
      buttonStyle.Setters.Add(new Setter { Property = Button.ContentLayoutProperty, Value = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 10) });
      buttonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 4 });
      buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("ColorPrimaryText") });
      actionBar.Resources.Add(buttonStyle);

      var showButton = new Button();
      Grid.SetColumn(showButton, 0);
      showButton.SetBinding(Button.CommandProperty, "ShowMangaCommand");
      showButton.SetBinding(Button.CommandParameterProperty, "SelectedManga");
      showButton.ImageSource = CreateIcon("\uDB80\uDEFD", "ColorPrimaryText");
      actionBar.Children.Add(showButton);

      var downloadButton = new Button();
      Grid.SetColumn(downloadButton, 1);
      downloadButton.SetBinding(Button.CommandProperty, "DownloadCommand");
      downloadButton.SetBinding(Button.CommandParameterProperty, "SelectedManga");
      downloadButton.ImageSource = CreateIcon("\uDB82\uDF8F", "ColorPrimaryText");
      actionBar.Children.Add(downloadButton);

      var bookmarkButton = new Button();
      Grid.SetColumn(bookmarkButton, 2);
      bookmarkButton.SetBinding(Button.CommandProperty, "ToogleBookmarkCommand");
      bookmarkButton.SetBinding(Button.CommandParameterProperty, "SelectedManga");
      bookmarkButton.ImageSource = CreateIcon("\uDB80\uDCC0", "ColorPrimaryText");
      var notBookmarkedTrigger = new DataTrigger(typeof (Button))
      {
        Binding = new Binding("SelectedManga.IsBookmark"),
        Value = "False"
      };
      notBookmarkedTrigger.Setters.Add(new Setter { Property = Button.ImageSourceProperty, Value = CreateIcon("\uDB80\uDCC3", "ColorPrimaryText") });
      bookmarkButton.Triggers.Add(notBookmarkedTrigger);
      actionBar.Children.Add(bookmarkButton);

      var deleteButton = new Button();
      Grid.SetColumn(deleteButton, 3);
      deleteButton.SetBinding(Button.CommandProperty, "DeleteHistoryCommand");
      deleteButton.SetBinding(Button.CommandParameterProperty, "SelectedManga");
      deleteButton.ImageSource = CreateIcon("\uDB82\uDE7A", "ColorPrimaryText");
      actionBar.Children.Add(deleteButton);

      var readNowButton = new Button();
      Grid.SetColumn(readNowButton, 4);
      readNowButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorPrimary");
      readNowButton.BorderWidth = 0d;
      readNowButton.SetBinding(Button.CommandProperty, "ReadNowCommand");
      readNowButton.SetBinding(Button.CommandParameterProperty, "SelectedManga");
      readNowButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 10);
      readNowButton.SetDynamicResource(Button.TextColorProperty, "ColorOnPrimary");
      readNowButton.ImageSource = CreateIcon("\uDB80\uDF31", "ColorOnPrimary");
      actionBar.Children.Add(readNowButton);

      popupContent.Children.Add(actionBar);
      popupFrame.Content = popupContent;
      mangaPopup.Children.Add(popupFrame);
      rootGrid.Children.Add(mangaPopup);

      // Loading indicator
      var activityIndicator = new ActivityIndicator
      {
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center
      };
      activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
      activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
      rootGrid.Children.Add(activityIndicator);

      Content = rootGrid;
    }
  }
}
