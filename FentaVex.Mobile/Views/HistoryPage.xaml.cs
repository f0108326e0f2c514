/*
 * Sends each tapped item in the history list to the view model's show-manga command.
 */
using FentaVex.Core.Helpers;
using FentaVex.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HistoryPage : ContentPage
	{
		/// <summary>
		/// Null whenever the binding context is not a HistoryViewModel, so taps are then ignored.
		/// </summary>
		private HistoryViewModel ViewModel => BindingContext as HistoryViewModel;
		public HistoryPage() => InitializeComponent();

		private void ListView_ItemTapped(object sender, ItemTappedEventArgs e) => ViewModel?.ShowMangaCommand
			.TryExecute(e.Item);
	}
}
