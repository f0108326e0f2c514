using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DownloadPage
	{
		/// <summary>
		/// Null unless BindingContext holds a DownloadedPageViewModel instance.
		/// </summary>
		private ViewModels.DownloadedPageViewModel? ViewModel => BindingContext as ViewModels.DownloadedPageViewModel;
		public DownloadPage()
		{
			InitializeComponent();
		
		}
	}
}
