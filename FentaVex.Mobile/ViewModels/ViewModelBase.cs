using FentaVex.Mobile.Resources;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Unity;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FentaVex.Mobile.ViewModels
{
    /// <summary>
    /// Base of the page view models: title, navigation and dialogs, and the navigation steps split
    /// into the first arrival on the page and the return to it from a page above.
    /// </summary>
    public abstract class ViewModelBase : BindableBase, IInitialize, INavigationAware
    {
        private string _title;
        private bool _isNavigatedTo;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        protected INavigationService NavigationService { get; }

        protected IPageDialogService PageDialogService { get; }

        protected ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
            PageDialogService = ((PrismApplication)Application.Current).Container.Resolve<IPageDialogService>();
        }

        /// <summary>
        /// Runs when the page is created, before it is shown.
        /// </summary>
        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                OnNavigationBackTo(parameters);
            }
            else if (!_isNavigatedTo)
            {
                _isNavigatedTo = true;
                OnFirstTimeNavigatedTo(parameters);
            }
        }

        /// <summary>
        /// Runs once, the first time the page is shown.
        /// </summary>
        protected virtual void OnFirstTimeNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs when the page is shown again because the page above it went back, with that page's
        /// parameters.
        /// </summary>
        protected virtual void OnNavigationBackTo(INavigationParameters parameters)
        {
        }

        protected Task DisplayErrorMessage() =>
            PageDialogService.DisplayAlertAsync(StringResources.Error_Title, StringResources.Error_Message, StringResources.Dialog_OK);
    }
}
