using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;
using Windows.ApplicationModel.Activation;

namespace Ralviria.App.Release;

/// <summary>
/// One running Ralviria per user session: a later launch hands its activation, such as a
/// <c>ralviria://</c> sign-in callback or a link, to the instance already running and ends.
/// </summary>
public static class SingleInstance
{
    private const string Key = "Ralviria";

    /// <summary>
    /// Kept so the subscription to handed-over activations lives as long as the process.
    /// </summary>
    private static AppInstance? _owner;

    /// <summary>
    /// The UI thread's queue, known once the app has launched; activations handed over before
    /// then are dropped, since the window this instance is opening anyway comes forward.
    /// </summary>
    private static volatile DispatcherQueue? _ui;

    [DllImport("user32.dll", ExactSpelling = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool AllowSetForegroundWindow(uint processId);

    /// <summary>
    /// Claims the app for this process, or, when another instance holds it, hands this launch's
    /// activation to that instance.
    /// </summary>
    /// <returns><c>true</c> when the activation was handed over and this process should end.</returns>
    public static bool RedirectToRunningInstance()
    {
        var owner = AppInstance.FindOrRegisterForKey(Key);
        if (owner.IsCurrent)
        {
            _owner = owner;
            owner.Activated += OnActivated;
            return false;
        }

        var activation = AppInstance.GetCurrent().GetActivatedEventArgs();
        // This launch came from the user, so it may bring the running instance's window forward.
        AllowSetForegroundWindow(owner.ProcessId);
        // Awaited on a pool thread: the hand-over must not wait on this STA thread's own messages.
        Task.Run(async () => await owner.RedirectActivationToAsync(activation)).Wait();
        return true;
    }

    /// <summary>
    /// The URL this process was started with — a protocol activation or a URL argument — or null.
    /// Called on the UI thread once the app's windows exist, which is also when this instance
    /// starts handling launches handed over by later ones.
    /// </summary>
    public static Uri? LaunchUrl()
    {
        _ui = DispatcherQueue.GetForCurrentThread();
        return (AppInstance.GetCurrent().GetActivatedEventArgs().Data as IProtocolActivatedEventArgs)?.Uri
               ?? UrlIn(Environment.GetCommandLineArgs().Skip(1));
    }

    /// <summary>
    /// Raised on a pool thread for each launch a later instance hands over.
    /// </summary>
    private static void OnActivated(object? sender, AppActivationArguments activation)
    {
        var url = activation.Data switch
        {
            IProtocolActivatedEventArgs protocol => protocol.Uri,
            // The handed-over command line, as one string.
            ILaunchActivatedEventArgs launch => UrlIn(launch.Arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries)),
            _ => null,
        };
        _ui?.TryEnqueue(() => Handle(url));
    }

    /// <summary>
    /// A <c>ralviria:</c> URL is a callback for the web session, any other URL opens in a window,
    /// and a plain launch brings the app forward.
    /// </summary>
    private static void Handle(Uri? url)
    {
        var services = App.Services;
        if (url is null)
        {
            services.Windows.Active?.Activate();
        }
        else if (url.Scheme == ProtocolRegistration.Scheme)
        {
            services.Web.HandleCallback(url);
        }
        else
        {
            services.Windows.Activate(url);
        }
    }

    /// <summary>
    /// The first argument that is a <c>ralviria:</c> or web URL; other arguments, such as file
    /// paths, are not links.
    /// </summary>
    private static Uri? UrlIn(IEnumerable<string> arguments) => arguments
        .Select(argument => Uri.TryCreate(argument.Trim('"'), UriKind.Absolute, out var url) ? url : null)
        .FirstOrDefault(url => url is { Scheme: ProtocolRegistration.Scheme or "http" or "https" });
}
