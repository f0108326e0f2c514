// Stand-in for Prism's page dialog service, written for this app's calls. It sends Xamarin.Forms'
// own page alert messages, which the platform answers.
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            DisplayAlertAsync(title, message, null, cancelButton);

        /// <summary>
        /// True for the accept button.
        /// </summary>
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            var arguments = new AlertArguments(title, message, acceptButton, cancelButton);
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(Application.Current.MainPage, Page.AlertSignalName, arguments));
            return arguments.Result.Task;
        }

        /// <summary>
        /// The text of the button chosen.
        /// </summary>
        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            var arguments = new ActionSheetArguments(title, cancelButton, destroyButton, otherButtons);
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(Application.Current.MainPage, Page.ActionSheetSignalName, arguments));
            return arguments.Result.Task;
        }
    }
}
