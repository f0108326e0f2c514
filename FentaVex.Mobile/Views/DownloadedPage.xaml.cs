/*
 * Code-behind for the downloaded page that hands each tapped list item to the bound view model's
 * ShowMangaCommand.
 */
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FentaVex.Core.Helpers;
using FentaVex.Mobile.ViewModels;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadedPage : ContentPage
    {
        /// <summary>
        /// The `as` cast yields null when the binding context is unset or of another type.
        /// </summary>
        DownloadedPageViewModel ViewModel => BindingContext as DownloadedPageViewModel;

        public DownloadedPage()
        {
            InitializeComponent();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // With no matching view model bound, the null-conditional makes a tap do nothing.
            ViewModel?.ShowMangaCommand.TryExecute(e.Item);
        }
    }
}
