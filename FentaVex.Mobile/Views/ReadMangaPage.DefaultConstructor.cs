/*
 * Gives the page a parameterless constructor that builds its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    public partial class ReadMangaPage : ContentPage
    {
        public ReadMangaPage()
        {
            // Named XAML elements stay null until this call has run.
            InitializeComponent();
        }
    }
}
