/*
 * Backs the page that shows a web address. The "url" navigation parameter is read once, when the
 * page is created, and becomes both the address the page binds to and its title.
 */
using Prism.Navigation;

namespace FentaVex.Mobile.ViewModels
{
    /// <summary>
    /// Shows the page at the "url" parameter.
    /// </summary>
    public class WebViewPageViewModel : ViewModelBase
    {
        private string _url;

        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        public WebViewPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        /// <summary>
        /// Initialize runs before the page is shown, so both values are set before the first
        /// render. A missing or non-string "url" leaves Url and Title null.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            Url = parameters["url"] as string;
            Title = Url;
        }
    }
}
