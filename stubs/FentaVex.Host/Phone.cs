// Part of the host, the stand-in for the phone: sets Xamarin.Forms up without a renderer, answers
// alerts, hands the app its platform services and starts it. The program and the tests start the
// app through Start.
using FentaVex.Core.Net;
using FentaVex.Mobile;
using FentaVex.Mobile.Constants;
using FentaVex.Sites;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FentaVex.Host;

public sealed class Phone
{
    private static readonly PlatformServices SharedPlatform = new();
    private readonly TextWriter _output;
    private string _shownPath;

    private Phone(TextWriter output, string dataFolder)
    {
        _output = TextWriter.Synchronized(output);
        DataFolder = dataFolder;
        ApplicationService = new ApplicationServiceStandIn(this);
        AdsService = new AdsServiceStandIn(this);
        Loop = new UiLoop(e => Print($"[crash] {e}"), () =>
        {
            PrintShownPath();
            Touchscreen.Render(ShownPage);
        });
    }

    public UiLoop Loop { get; }

    private readonly TaskCompletionSource _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Done when the app is gone.
    /// </summary>
    public Task Closed => _closed.Task;

    public App App { get; private set; }

    /// <summary>
    /// The app's private data folder; everything the app stores goes below it.
    /// </summary>
    public string DataFolder { get; }

    public string ImageCacheFolder => Path.Combine(DataFolder, "cache", "images");

    public ApplicationServiceStandIn ApplicationService { get; }

    public AdsServiceStandIn AdsService { get; }

    internal PlatformServices Platform => SharedPlatform;

    /// <summary>
    /// Answers an alert: true for its accept button. The user taps accept unless told otherwise.
    /// </summary>
    public Func<AlertArguments, bool> AnswerAlert { get; set; } = _ => true;

    /// <summary>
    /// Answers an action sheet with the text of a button: the first one unless told otherwise.
    /// </summary>
    public Func<ActionSheetArguments, string> AnswerActionSheet { get; set; } = a => a.Buttons.FirstOrDefault() ?? a.Cancel;

    /// <summary>
    /// Starts the app as a phone would: with its own data folder, the sites stand-in's handler
    /// installed when sitesUrl is given, and a UI thread of its own.
    /// </summary>
    public static async Task<Phone> StartAsync(TextWriter output, string dataFolder, string sitesUrl = null)
    {
        // On this machine the app data folder is the user's local application data folder.
        dataFolder = Directory.CreateDirectory(dataFolder).FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
        if (sitesUrl != null)
        {
            HttpClientHelper.HttpClientHandler = new SitesHandler(sitesUrl);
        }

        var phone = new Phone(output, dataFolder);
        SharedPlatform.Loop = phone.Loop;
        SharedPlatform.Print = phone.Print;
        await phone.Loop.RunAsync(() =>
        {
            Device.PlatformServices = SharedPlatform;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Sizes.DeviceWidth = PlatformServices.ScreenWidth;
            Sizes.DeviceHeight = PlatformServices.ScreenHeight;
            MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (_, alert) => phone.Answer(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (_, sheet) => phone.Answer(sheet));
            phone.App = new App(new PlatformInitializer(phone));
            phone.App.SendStart();
        });
        return phone;
    }

    public void Print(string line) => _output.WriteLine(line);

    /// <summary>
    /// The page the user sees: the top of the detail's navigation stack.
    /// </summary>
    public Page ShownPage => Shown(App?.MainPage);

    /// <summary>
    /// Waits until the condition, checked on the UI thread, holds; false after the timeout.
    /// </summary>
    public async Task<bool> WaitForAsync(Func<bool> condition, int timeoutMilliseconds = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        while (DateTime.UtcNow < end)
        {
            if (await Loop.RunAsync(condition))
            {
                return true;
            }
            await Task.Delay(25);
        }
        return false;
    }

    /// <summary>
    /// The app goes away, as when the phone closes it: it is sent to sleep first.
    /// </summary>
    public void Stop()
    {
        if (Closed.IsCompleted)
        {
            return;
        }
        Loop.Send(_ => App?.SendSleep(), null);
        MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        Loop.Stop();
        _closed.TrySetResult();
    }

    private void Answer(AlertArguments alert)
    {
        var accept = alert.Accept != null && AnswerAlert(alert);
        Print($"[alert] {alert.Title}: {alert.Message} -> {(accept ? alert.Accept : alert.Cancel)}");
        alert.SetResult(accept);
    }

    private void Answer(ActionSheetArguments sheet)
    {
        var answer = AnswerActionSheet(sheet);
        Print($"[sheet] {sheet.Title}: {string.Join(" | ", sheet.Buttons)} -> {answer}");
        sheet.SetResult(answer);
    }

    /// <summary>
    /// Prints the path of pages shown whenever it changes.
    /// </summary>
    private void PrintShownPath()
    {
        var path = PagePath(App?.MainPage);
        if (path != null && path != _shownPath)
        {
            _shownPath = path;
            Print($"[page] {path}");
        }
    }

    private static string PagePath(Page page) => page switch
    {
        null => null,
        FlyoutPage flyout => $"{Name(flyout)}/{PagePath(flyout.Detail)}",
        NavigationPage navigation => $"{Name(navigation)}/{string.Join("/", navigation.Navigation.NavigationStack.Select(Name))}",
        _ => Name(page)
    };

    private static string Name(Page page) => page.GetType().Name;

    private static Page Shown(Page page) => page switch
    {
        FlyoutPage flyout => Shown(flyout.Detail),
        NavigationPage navigation => Shown(navigation.CurrentPage),
        _ => page
    };
}
