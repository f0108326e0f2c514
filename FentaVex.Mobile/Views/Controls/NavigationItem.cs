/*
 * Builds a flyout menu row in code: a horizontal stack 48 units high, holding an icon label drawn
 * in the "MaterialFontFamily" font and a title label. Both labels are bound to this control's own
 * properties, and a tap recognizer on the whole row is bound to Command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Controls
{
    /// <summary>
    /// One row of the flyout menu: an icon of the material font and a title; a tap runs Command.
    /// </summary>
    public class NavigationItem : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationItem));

        public static readonly BindableProperty FontIconProperty =
            BindableProperty.Create(nameof(FontIcon), typeof(string), typeof(NavigationItem));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NavigationItem));

        public NavigationItem()
        {
            var icon = new Label { FontSize = 24, Margin = new Thickness(16, 0), VerticalOptions = LayoutOptions.Center };
            icon.SetDynamicResource(Label.FontFamilyProperty, "MaterialFontFamily");
            // The icon is whatever text FontIcon holds, drawn in the icon font; a null FontIcon
            // shows an empty icon label.
            icon.SetBinding(Label.TextProperty, new Binding(nameof(FontIcon), source: this));
            var title = new Label { VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var tap = new TapGestureRecognizer();
            // The recognizer's Command is bound, not copied, so a Command set after construction
            // still takes effect. While Command is null, a tap does nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            // The recognizer is added to the control itself rather than to a label, so a tap
            // anywhere on the row reaches it.
            GestureRecognizers.Add(tap);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 48, Children = { icon, title } };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string FontIcon
        {
            get => (string)GetValue(FontIconProperty);
            set => SetValue(FontIconProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
