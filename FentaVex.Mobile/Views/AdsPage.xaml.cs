/*
 * Code-behind for a Xamarin.Forms page; its constructor only builds the page from
 * build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdsPage : ContentPage
    {
        public AdsPage()
        {
            InitializeComponent();
        }
    }
}
