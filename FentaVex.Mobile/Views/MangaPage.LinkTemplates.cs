/*
 * Supplies the item templates for the page's author and genre lists, which both show each item as
 * an underlined blue label bound to its Name.
 */
using FentaVex.Core.Entities;
using FentaVex.Mobile.Services;
using FentaVex.Mobile.ViewModels;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Path = System.IO.Path;

namespace FentaVex.Mobile.Views
{
    public partial class MangaPage : ContentPage
    {
        // Item template for the author list
        private static DataTemplate CreateAuthorTemplate()
        {
            // DataTemplate runs the factory once per item, so every row gets its own label.
            return new DataTemplate(CreateNameLinkLabel);
        }

        // Item template for the genre list
        private static DataTemplate CreateGenreTemplate()
        {
            return new DataTemplate(CreateNameLinkLabel);
        }

        private static Label CreateNameLinkLabel()
        {
            var label = new Label
            {
                Padding = new Thickness(4),
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline
            };
            // The path is resolved against each item's binding context, so list items need a Name
            // property.
            label.SetBinding(Label.TextProperty, nameof(EntityBase.Name));
            return label;
        }
    }
}
