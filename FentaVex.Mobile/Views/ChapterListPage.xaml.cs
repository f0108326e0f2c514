using FentaVex.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaVex.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChapterListPage : ContentPage
    {
        public ChapterListPage()
        {
            InitializeComponent();
            // The view model marks the chapter read last; the list brings it into sight.
            ((ChapterListPageViewModel)BindingContext).ScrollTo += chapter =>
                ChapterList.ScrollTo(chapter, position: ScrollToPosition.Center, animate: false);
        }
    }
}
