// Stand-in for Prism's page navigation, written for this app's calls: relative names pushed on the
// current NavigationPage, "NavigationPage/X" segments, "../X" replacing the current page, a
// FlyoutPage's Detail, absolute "/A/B" resetting Application.MainPage, and GoBackAsync.
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Null for a key that is not there.
        /// </summary>
        object this[string key] { get; }

        void Add(string key, object value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public object this[string key] => _entries.FirstOrDefault(x => x.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        /// <summary>
        /// Back when the page is shown again because the one above it went away.
        /// </summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) =>
            (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Navigates from the page it is bound to; unbound (the application's own), from the shown page.
    /// Like Prism, a failure comes back in the result instead of being thrown.
    /// </summary>
    class PageNavigationService : INavigationService
    {
        static NavigationParameters _backParameters;

        readonly UnityContainerExtension _container;

        public PageNavigationService(UnityContainerExtension container)
        {
            _container = container;
        }

        public Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            try
            {
                var navigationParameters = Copy(parameters, NavigationMode.New);
                var mainPage = Application.Current.MainPage;
                var from = name.StartsWith("/") || mainPage == null ? null : Page ?? Leaf(mainPage);
                var previous = mainPage == null ? null : Leaf(from ?? mainPage);
                var created = new List<Page>();
                var segments = new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));

                if (from == null)
                {
                    var root = Create(segments.Dequeue(), navigationParameters, created);
                    await Place(root, segments, navigationParameters, created);
                    Application.Current.MainPage = root;
                }
                else
                {
                    await Place(from, segments, navigationParameters, created);
                }

                if (previous != null)
                {
                    Invoke<INavigationAware>(previous, x => x.OnNavigatedFrom(navigationParameters));
                }
                foreach (var page in created)
                {
                    Invoke<INavigationAware>(page, x => x.OnNavigatedTo(navigationParameters));
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Exception = e };
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            var page = Page ?? Leaf(Application.Current.MainPage);
            if (!(page.Parent is NavigationPage navigationPage) || navigationPage.Navigation.NavigationStack.Count < 2)
            {
                return new NavigationResult();
            }
            _backParameters = Copy(parameters, NavigationMode.Back);
            // Pops without animation, unlike Prism, whose GoBackAsync animates by default.
            await navigationPage.PopAsync(false);
            return new NavigationResult { Success = true };
        }

        static NavigationParameters Copy(INavigationParameters parameters, NavigationMode mode)
        {
            var copy = new NavigationParameters { Mode = mode };
            foreach (var parameter in parameters ?? new NavigationParameters())
            {
                copy.Add(parameter.Key, parameter.Value);
            }
            return copy;
        }

        /// <summary>
        /// Puts the pages named by the segments under or after the given page.
        /// </summary>
        async Task Place(Page page, Queue<string> segments, NavigationParameters parameters, List<Page> created)
        {
            if (segments.Count == 0)
            {
                return;
            }
            var segment = segments.Dequeue();
            if (segment == "..")
            {
                var replaced = page;
                var next = Create(segments.Dequeue(), parameters, created);
                var navigationPage = (NavigationPage)replaced.Parent;
                await navigationPage.PushAsync(next, false);
                navigationPage.Navigation.RemovePage(replaced);
                Invoke<INavigationAware>(replaced, x => x.OnNavigatedFrom(parameters));
                await Place(next, segments, parameters, created);
            }
            else if (page is FlyoutPage flyoutPage)
            {
                var detail = Create(segment, parameters, created);
                await Place(detail, segments, parameters, created);
                flyoutPage.Detail = detail;
                flyoutPage.IsPresented = false;
            }
            else if (page is NavigationPage || page.Parent is NavigationPage)
            {
                var navigationPage = page as NavigationPage ?? (NavigationPage)page.Parent;
                var next = Create(segment, parameters, created);
                // Pushes without animation, unlike Prism, whose NavigateAsync animates by default.
                await navigationPage.PushAsync(next, false);
                await Place(next, segments, parameters, created);
            }
            else if (page.Parent is FlyoutPage parentFlyoutPage)
            {
                segments = new Queue<string>(new[] { segment }.Concat(segments));
                await Place(parentFlyoutPage, segments, parameters, created);
            }
            else
            {
                // A page outside any NavigationPage or FlyoutPage ends here with a failed result;
                // Prism would push the new page modally instead.
                throw new NotSupportedException($"Cannot navigate to {segment} from {page.GetType().Name}");
            }
        }

        Page Create(string name, NavigationParameters parameters, List<Page> created)
        {
            var navigationService = new PageNavigationService(_container);
            var page = _container.ResolvePage(name, navigationService);
            navigationService.Page = page;
            // As in Prism, a page navigated to gets its view model unless it says otherwise.
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Popped += NavigationPage_Popped;
            }
            Invoke<IInitialize>(page, x => x.Initialize(parameters));
            created.Add(page);
            return page;
        }

        static void NavigationPage_Popped(object sender, NavigationEventArgs e)
        {
            // A pop the app asked for carries its parameters; a back button's pop carries none.
            var parameters = _backParameters ?? new NavigationParameters { Mode = NavigationMode.Back };
            _backParameters = null;
            Invoke<INavigationAware>(e.Page, x => x.OnNavigatedFrom(parameters));
            Invoke<INavigationAware>(((NavigationPage)sender).CurrentPage, x => x.OnNavigatedTo(parameters));
        }

        static Page Leaf(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyoutPage:
                    return Leaf(flyoutPage.Detail);
                case NavigationPage navigationPage:
                    return Leaf(navigationPage.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>
        /// Calls the page and its view model, as Prism does.
        /// </summary>
        static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page is T view)
            {
                action(view);
            }
            if (page?.BindingContext is T viewModel)
            {
                action(viewModel);
            }
        }
    }
}
