using FentaVex.Mobile.ViewModels;
using Xamarin.Forms;

using Prism.Navigation;
using FentaVex.Core.Entities;
using FentaVex.Core.Services;
using Xamarin.Essentials;

namespace FentaVex.Mobile.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    public partial class BookmarkPage : ContentPage
    {
        private BookmarkPageViewModel _viewModel;

        /// <summary>
        /// Receives its page model by constructor injection, so it can only be built where the
        /// container can supply a BookmarkPageViewModel.
        /// </summary>
        public BookmarkPage(BookmarkPageViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Bindings in the compiled XAML resolve against this page model.
            this.BindingContext = viewModel;
        }
    }
}
