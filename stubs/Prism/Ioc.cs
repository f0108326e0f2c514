// Stand-in for Prism's container abstraction and Prism.Unity's container, written for this app's
// calls; the Unity package does the resolving.
using Prism.Mvvm;
using Prism.Navigation;
using System;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>
    /// What the platform head registers before the app does (its own services).
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance<T>(T instance);

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        /// <summary>
        /// Registers the page under its type name (or the name given) for NavigateAsync.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;

        /// <summary>
        /// Also makes TViewModel the page's view model instead of the one named after it.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        readonly IUnityContainer _container = new UnityContainer();

        public UnityContainerExtension()
        {
            _container.RegisterInstance(this);
            _container.RegisterInstance<IContainerProvider>(this);
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            _container.RegisterInstance(instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            // Unity takes the longest constructor it can fill; a NavigationPage is made empty, not
            // around a new blank page.
            var members = typeof(NavigationPage).IsAssignableFrom(typeof(TView))
                ? new InjectionMember[] { new InjectionConstructor() }
                : new InjectionMember[0];
            _container.RegisterType(typeof(object), typeof(TView), name ?? typeof(TView).Name, null, members);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page
        {
            ViewModelLocator.ViewModelTypes[typeof(TView)] = typeof(TViewModel);
            return RegisterForNavigation<TView>(name);
        }

        public object Resolve(Type type) => _container.Resolve(type);

        /// <summary>
        /// Every INavigationService built for the page, its view model included, is the given one.
        /// </summary>
        public Page ResolvePage(string name, INavigationService navigationService) =>
            (Page)_container.Resolve(typeof(object), name, new DependencyOverride<INavigationService>(navigationService));

        public object ResolveViewModel(Type viewModelType, Page page) =>
            _container.Resolve(viewModelType, new DependencyOverride<INavigationService>(new PageNavigationService(this) { Page = page }));
    }
}
