using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DownloadPage
	{
		/// <summary>
		/// Null unless BindingContext holds a DownloadPageViewModel instance.
		/// </summary>
		private ViewModels.DownloadPageViewModel? ViewModel => BindingContext as ViewModels.DownloadPageViewModel;
		public DownloadPage()
		{
			InitializeComponent();
		
		}
	}
}
