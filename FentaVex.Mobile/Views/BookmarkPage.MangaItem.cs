/*
 * Builds, in code, one card for a bookmarked manga: a 200-high grid with a 160 cover row and a 40
 * name row, whose tap and long press run commands from the page's own view model and pass the
 * bound item along. FindConverter supplies the converter for the progress text from page
 * resources, falling back to application resources.
 */
using FentaVex.Mobile.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views;

public partial class BookmarkPage : ContentPage
{
    private View CreateMangaItemView()
    {
        var container = new Grid
        {
            Padding = new Thickness(4),
            HeightRequest = 200,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            RowSpacing = 0
        };
        container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(160) });
        container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

        // Source is the page, so the command is found on the page's view model rather than on the
        // item, which is this card's BindingContext.
        container.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.ShowMangaCommand", source: this));
        // "." passes the bound item itself as the command parameter.
        container.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
        container.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("BindingContext.ShowMangaPopupCommand", source: this));
        container.SetBinding(TouchEffect.LongPressCommandParameterProperty, new Binding("."));
        container.SetValue(TouchEffect.NativeAnimationProperty, true);

        var frame = new Frame
        {
            Padding = new Thickness(0),
            CornerRadius = 4f,
            HeightRequest = 160
        };

        // A single-cell grid stacks its children, so the progress label, added after the
        // thumbnail, draws over it at the bottom edge.
        var coverGrid = new Grid();

        var thumbnail = new Image
        {
            Margin = new Thickness(0),
            Aspect = Aspect.AspectFill,
            HeightRequest = 160
        };
        thumbnail.SetBinding(Image.SourceProperty, new Binding("Thumbnail"));
        coverGrid.Children.Add(thumbnail);

        var progressLabel = new Label
        {
            Padding = new Thickness(4, 0, 4, 0),
            BackgroundColor = Color.Black,
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            HorizontalOptions = LayoutOptions.Start,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 1,
            TextColor = Color.White,
            VerticalOptions = LayoutOptions.End
        };
        // The converter receives the whole item, not one property of it.
        progressLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("ReadProgressConverter")));
        coverGrid.Children.Add(progressLabel);

        frame.Content = coverGrid;
        container.Children.Add(frame);

        var nameLabel = new Label
        {
            Margin = new Thickness(4, 0, 4, 0),
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 2,
            VerticalOptions = LayoutOptions.Center
        };
        // The frame stays in the default row 0; the name goes in the 40 high row below it.
        Grid.SetRow(nameLabel, 1);
        nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
        container.Children.Add(nameLabel);

        return container;
    }

    /// <summary>
    /// Page resources win over application ones. A key found with a value that is not an
    /// IValueConverter returns null without checking the application.
    /// </summary>
    private IValueConverter FindConverter(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value as IValueConverter;
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            return value as IValueConverter;
        return null;
    }
}
