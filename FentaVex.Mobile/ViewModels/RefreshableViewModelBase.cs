/*
 * Base for view models whose content is loaded by an async Load method that subclasses supply. Its
 * Load and Refresh commands both run that method, and the refresh path also reports errors and
 * ends the refresh indicator.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FentaVex.Mobile.ViewModels
{
    public abstract class RefreshableViewModelBase : ViewModelBase
    {
        private bool _isLoading;
        private bool _isRefreshing;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public ICommand LoadCommand { get; }
        public ICommand RefreshCommand { get; }

        public RefreshableViewModelBase(INavigationService navigationService) : base(navigationService)
        {
            LoadCommand = new DelegateCommand(LoadInternal);
            RefreshCommand = new DelegateCommand(Refresh);
        }

        protected abstract Task Load();

        /// <summary>
        /// The task is discarded, so, unlike Refresh, this path shows no error when Load fails.
        /// </summary>
        private void LoadInternal()
        {
            _ = Load();
        }

        /// <summary>
        /// Errors from Load are shown as a message and not passed on, because an async void method
        /// cannot hand them to the command.
        /// </summary>
        protected virtual async void Refresh()
        {
            try
            {
                await Load();
            }
            catch (Exception)
            {
                await DisplayErrorMessage();
            }
            // Cleared only after Load finishes or fails, which ends the refresh indicator.
            IsRefreshing = false;
        }
    }
}
