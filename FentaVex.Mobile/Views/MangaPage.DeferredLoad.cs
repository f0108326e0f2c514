using FentaVex.Mobile.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
  public partial class MangaPage : ContentPage
  {
    public MangaPage()
    {
      InitializeComponent();
      // Loading waits for the view model, which is set after construction, so it starts on the
      // first binding-context change.
      BindingContextChanged += MangaPage_BindingContextChanged;
    }

    private async void MangaPage_BindingContextChanged(object sender, System.EventArgs e)
    {
      // Prevent this callback from firing again
      BindingContextChanged -= MangaPage_BindingContextChanged;

      // Wait 100ms so the page animation won't be interrupted
      await Task.Delay(100);
      // Loads the model on a thread-pool thread so the UI thread stays free while the page
      // animates.
      await Task.Run(() => (BindingContext as MangaPageViewModel).LoadCommand.Execute(null));
    }
  }
}
