// Stand-in for Prism's XAML navigation markup (prism:NavigateTo, prism:Parameter), written for this
// app's calls.
using System;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    /// <summary>
    /// One navigation parameter, given as a command parameter.
    /// </summary>
    public class Parameter : IMarkupExtension
    {
        public string Key { get; set; }

        public object Value { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>
    /// A command that navigates to Name from the page that holds the element it is set on (from
    /// the FlyoutPage when that page is its flyout).
    /// </summary>
    [ContentProperty(nameof(Name))]
    public class NavigateToExtension : IMarkupExtension<ICommand>, ICommand
    {
        Element _targetElement;

        public string Name { get; set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            _targetElement = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject as Element;
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            Element element = _targetElement;
            while (!(element is Page))
            {
                element = element.Parent;
            }
            var page = element.Parent is FlyoutPage flyoutPage ? flyoutPage : (Page)element;
            var parameters = new NavigationParameters();
            if (parameter is Parameter navigationParameter)
            {
                parameters.Add(navigationParameter.Key, navigationParameter.Value);
            }
            var container = ((Unity.PrismApplication)Application.Current).Container;
            await new PageNavigationService((UnityContainerExtension)container) { Page = page }.NavigateAsync(Name, parameters);
        }
    }
}
