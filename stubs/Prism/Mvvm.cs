// Stand-in for Prism's MVVM part (BindableBase, ViewModelLocator), written for this app's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// onChanged runs after the change is raised, and only when the value changed.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
            {
                return false;
            }
            onChanged?.Invoke();
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Gives a page its view model when AutowireViewModel is set: the one registered for the page
    /// type, else XPageViewModel in the ViewModels namespace beside the page's Views namespace,
    /// built by the container with a navigation service bound to that page.
    /// </summary>
    public static class ViewModelLocator
    {
        internal static readonly Dictionary<Type, Type> ViewModelTypes = new Dictionary<Type, Type>();
        internal static Func<Type, Page, object> Resolver;

        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var viewModelType = bindable is Page page && (bool?)newValue == true ? GetViewModelType(page.GetType()) : null;
            if (viewModelType != null)
            {
                bindable.BindingContext = Resolver(viewModelType, (Page)bindable);
            }
        }

        /// <summary>
        /// Null when the page has none, as for a NavigationPage.
        /// </summary>
        static Type GetViewModelType(Type viewType)
        {
            if (ViewModelTypes.TryGetValue(viewType, out var viewModelType))
            {
                return viewModelType;
            }
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
