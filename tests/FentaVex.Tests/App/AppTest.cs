using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FentaVex.Host;
using FentaVex.Mobile.ViewModels;
using FentaVex.Sites;
using FentaVex.Tests.Core;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace FentaVex.Tests.App;

[CollectionDefinition(nameof(AppTest))]
public class AppCollection : ICollectionFixture<SitesFixture>
{
}

/// <summary>
/// Each test starts the app as the host does, with a data folder of its own, against the shared
/// sites stand-in, and waits for Discover's first page.
/// </summary>
[Collection(nameof(AppTest))]
public abstract class AppTest(SitesFixture sites) : IAsyncLifetime
{
    private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "fentavex-tests", Guid.NewGuid().ToString("N"));

    protected StringWriter Output { get; } = new();

    protected Phone Phone { get; private set; }

    protected string SitesUrl => sites.BaseUrl;

    public virtual async Task InitializeAsync()
    {
        Phone = await Phone.StartAsync(Output, _dataFolder, sites.BaseUrl);
        await Until(() => Shown<DiscoverPageViewModel>()?.Mangas?.Count > 0);
    }

    public Task DisposeAsync()
    {
        Phone.Stop();
        Phone.Loop.Join();
        Directory.Delete(_dataFolder, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Holds the requests for the addresses it is given until released, so that a load can be
    /// cancelled or overtaken midway.
    /// </summary>
    protected sealed class HeldRequests(string baseUrl, Func<Uri, bool> holds) : SitesHandler(baseUrl)
    {
        public TaskCompletionSource Release { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (holds(request.RequestUri))
            {
                await Release.Task.WaitAsync(cancellationToken);
            }
            return await base.SendAsync(request, cancellationToken);
        }
    }

    protected T Resolve<T>() => Phone.App.Container.Resolve<T>();

    protected Task<T> Ui<T>(Func<T> function) => Phone.Loop.RunAsync(function);

    protected Task Ui(Action action) => Phone.Loop.RunAsync(action);

    protected async Task Until(Func<bool> condition) =>
        Assert.True(await Phone.WaitForAsync(condition), $"Timed out. The phone showed:\n{Output}");

    protected static IEnumerable<Element> Descendants(Element element) =>
        ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

    /// <summary>
    /// The view model of the page shown, if it is a T.
    /// </summary>
    protected T Shown<T>() where T : class => Phone.ShownPage?.BindingContext as T;

    protected Task Run(ICommand command, object parameter = null) => Ui(() => command.Execute(parameter));

    /// <summary>
    /// Opens a manga of Discover's first page and waits until it is read from its site.
    /// </summary>
    protected async Task<MangaPageViewModel> OpenManga(string name)
    {
        var discover = Shown<DiscoverPageViewModel>();
        await Run(discover.ShowMangaCommand, discover.Mangas.Single(x => x.Name == name));
        await Until(() => Shown<MangaPageViewModel>() is { IsLoading: false, Manga.Description: not null });
        return Shown<MangaPageViewModel>();
    }

    /// <summary>
    /// Navigates by name from the page shown, as the app's navigation service does.
    /// </summary>
    protected async Task Navigate(string name, INavigationParameters parameters = null) =>
        await await Ui(() => Phone.App.Container.Resolve<INavigationService>().NavigateAsync(name, parameters));
}
