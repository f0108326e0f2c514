using FentaVex.Mobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaVex.Mobile.ViewModels;
using FentaVex.Core.Entities;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscoverPage : ContentPage
    {
        public DiscoverPage()
        {
            // Must run first; named elements like MangaCollectionView stay null until this builds
            // the XAML tree.
            InitializeComponent();
        }
    }
}
