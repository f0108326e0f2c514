/*
 * Code-behind for a page that forwards each list tap to its bound view model's show command,
 * passing the tapped item.
 */
using FentaVex.Core.Helpers;
using FentaVex.Mobile.ViewModels;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views
{
    public partial class BookmarkPage : ContentPage
    {
        /// <summary>
        /// Null when the binding context is unset or of another type, so taps are then ignored.
        /// </summary>
        private BookmarkPageViewModel ViewModel => BindingContext as BookmarkPageViewModel;

        public BookmarkPage()
        {
            InitializeComponent();
        }
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            this.ViewModel?.ShowMangaCommand.TryExecute(e.Item);
        }
    }
}
