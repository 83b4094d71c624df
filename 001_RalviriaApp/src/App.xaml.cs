/*
 * Boots the WinUI application and builds the shared service container it exposes through a static
 * accessor. App sends unhandled exceptions to telemetry and, on launch, installs resources,
 * creates AppServices, starts a routing refresh and update checks, restores or opens windows, then
 * passes any launch URL to the web session or a window. AppServices.Create builds its services in
 * a fixed order on the half-built container, so properties assigned later are still null while
 * earlier constructors run.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Ralviria.App.Contracts;
using Ralviria.App.Release;
using Ralviria.App.Services;
using Ralviria.App.Shell;
using Ralviria.App.Theme;
using Ralviria.App.Web;
using Ralviria.App.Lists;
using Ralviria.Core;
using Ralviria.Core.Api;
using Ralviria.Core.Bridge;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Ralviria.Core.Settings;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.XamlTypeInfo;

namespace Ralviria.App;

public sealed class App : Application, IXamlMetadataProvider
{
    private readonly XamlControlsXamlMetaDataProvider _metadata = new();
    private AppServices? _services;

    public App()
    {
        UnhandledException += (_, args) => Telemetry.CaptureUnhandled(args.Exception);
    }

    /// <summary>
    /// Throws until OnLaunched has assigned _services, so nothing may call it earlier. It also
    /// assumes Application.Current is this App type.
    /// </summary>
    public static IAppServices Services => ((App)Current)._services ?? throw new InvalidOperationException("The app has not launched yet.");

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Resources.MergedDictionaries.Add(new XamlControlsResources());
        AppResources.Install(Resources);

        _services = AppServices.Create();
        // The task is not awaited, so launch carries on while the fetch runs. Its expected
        // failures are swallowed inside the method.
        _services.RefreshPathConfigurationAsync();

        Updater.StartBackgroundChecks(_services);

        _services.Windows.RestoreOrOpen();

        // A scheme of ralviria is a callback for the web session. Any other URL is opened in a
        // window. Both run after RestoreOrOpen, so a window already exists.
        Uri? redirect = SingleInstance.LaunchUrl();
        if (redirect is null)
        {
            return;
        }
        if (redirect.Scheme == "ralviria")
        {
            _services.Web.HandleCallback(redirect);
        }
        else
        {
            _services.Windows.Activate(redirect);
        }
    }

    public IXamlType GetXamlType(Type type) => _metadata.GetXamlType(type);
    public IXamlType GetXamlType(string fullName) => _metadata.GetXamlType(fullName);
    public XmlnsDefinition[] GetXmlnsDefinitions() => _metadata.GetXmlnsDefinitions();
}

public sealed class AppServices : IAppServices
{
    private AppServices(Server server, AppPaths paths, IScheduler scheduler)
    {
        Server = server;
        Paths = paths;
        Scheduler = scheduler;
        // Routing starts from the built-in configuration. RefreshPathConfigurationAsync may
        // replace it once a fetch succeeds.
        Router = new Router(server, PathConfiguration.BuiltIn);
        Settings = new JsonFileSettingsStore(paths.SettingsFile);
        Sorts = new SortMemory(Settings);
        Clipboard = new ClipboardService();
        Launcher = new ExternalLauncher();
    }

    public Server Server { get; }
    public Router Router { get; }
    /// <summary>
    /// The null-forgiving defaults on this and the following properties hold only until Create
    /// assigns each one.
    /// </summary>
    public NativeApi Api { get; private set; } = null!;
    public ISettingsStore Settings { get; }
    public SortMemory Sorts { get; }
    public IScheduler Scheduler { get; }
    public AppPaths Paths { get; }

    public IWindowManager Windows { get; private set; } = null!;
    public IThemeService Theme { get; private set; } = null!;
    public IWebSession Web { get; private set; } = null!;
    public IWebPageFactory WebPages { get; private set; } = null!;
    public IDownloads Downloads { get; private set; } = null!;
    public IShareService Share { get; private set; } = null!;
    public IListScreenFactory ListScreens { get; private set; } = null!;
    public IMovePicker MovePicker { get; private set; } = null!;
    public IClipboardService Clipboard { get; }
    public IExternalLauncher Launcher { get; }

    public static AppServices Create()
    {
        Server server = Server.Resolve(Environment.GetEnvironmentVariable("RALVIRIA_BASE_URL"), isPackaged: false);
        // Taken on the calling thread, the launch thread when called from OnLaunched. The
        // scheduler and the sign-out handler both post to it.
        DispatcherQueue dispatcher = DispatcherQueue.GetForCurrentThread();

        AppServices services = new(server, AppPaths.ForCurrentUser(), new DispatcherScheduler(dispatcher));

        services.Theme = new ThemeService(services);
        services.Web = new WebSession(services);
        services.WebPages = new WebPageFactory(services);
        services.Downloads = new Downloads(services);
        services.Share = new ShareService();
        // Must come after Web is assigned, because it reads Web.Cookies.
        services.Api = new NativeApi(server, NativeApi.CreateHandler(), services.Web.Cookies, UserAgent.Prefix(BridgeComponents.Registered), new NativeListCache(services.Paths.ListCache));
        services.ListScreens = new ListScreenFactory(services);
        services.MovePicker = new MovePicker(services);
        services.Windows = new WindowManager(services);

        // Marshals the sign-out onto the dispatcher queue. The result of TryEnqueue is not
        // checked, so a refused enqueue drops the call.
        services.Api.SignedOut += (_, _) => dispatcher.TryEnqueue(() => services.Web.SignedOutAsync());

        return services;
    }

    public async Task RefreshPathConfigurationAsync()
    {
        // The built-in routing configuration is the offline truth; this only ever
        // improves it. A failed fetch keeps the last good routing.
        try
        {
            using HttpClient http = new() { Timeout = TimeSpan.FromSeconds(15) };
            // ConfigureAwait(true) resumes on the captured context, so Router.Configuration is set
            // there. Passing the 15-second timeout surfaces as TaskCanceledException, and a parse
            // failure as FormatException, and both leave the current routing in place.
            string text = await http.GetStringAsync(Server.PathConfigurationUri).ConfigureAwait(true);
            Router.Configuration = PathConfiguration.Parse(text);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or FormatException)
        {
        }
    }
}
