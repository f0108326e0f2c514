/*
 * A content view holding one centred label. Its text follows the Message property and its colour
 * follows the "ColorSecondaryText" resource.
 */
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Controls
{
    /// <summary>
    /// The message a list shows when it has no items.
    /// </summary>
    public class EmptyView : ContentView
    {
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(EmptyView));

        public EmptyView()
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The binding uses this control as its source, so the label stays tied to Message even
            // when the view's BindingContext is set to something else.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Message), source: this));
            // This is a dynamic resource, so the colour changes if that resource entry is replaced
            // later.
            label.SetDynamicResource(Label.TextColorProperty, "ColorSecondaryText");
            Content = label;
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
    }
}
