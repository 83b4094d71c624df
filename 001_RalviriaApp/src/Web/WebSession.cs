using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ralviria.App.Contracts;
using Ralviria.Core;
using Ralviria.Core.Api;
using Ralviria.Core.Auth;
using Ralviria.Core.Bridge;
using Ralviria.Core.Routing;
using Ralviria.Core.WebShell;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Dispatching;

namespace Ralviria.App.Web;

/// <summary>
/// The one web environment every window shares: the same profile on disk, the same cookies, the
/// same user agent — so a session earned once is a session the whole app has.
/// </summary>
public sealed class WebSession : IWebSession
{
    // The zoom factors a step can land on.
    private static readonly double[] ZoomSteps =
        [0.50, 0.67, 0.75, 0.80, 0.90, 1.00, 1.10, 1.25, 1.50, 1.75, 2.00];

    private readonly IAppServices _services;
    private readonly DispatcherQueue _queue;
    private readonly WebViewCookieProvider _cookies;
    /// <summary>
    /// Holds the task rather than its result, so callers that arrive during creation share one
    /// creation.
    /// </summary>
    private Task<CoreWebView2Environment>? _environment;

    private OAuthHandoff? _pendingOAuth;
    private DateTimeOffset _pendingSince;
    private IAppWindow? _oauthWindow;
    /// <summary>
    /// Makes a second sign-out ignored until the next sign-in resets it.
    /// </summary>
    private bool _signingOut;
    private bool _restartQueued;
    /// <summary>
    /// Remembers the environment already handled, so a repeated exit event for it does nothing.
    /// </summary>
    private CoreWebView2Environment? _deadEnvironment;

    public WebSession(IAppServices services)
    {
        _services = services;
        _queue = DispatcherQueue.GetForCurrentThread();
        _cookies = new WebViewCookieProvider(_queue, this, services);
    }

    // Computed on each read, never cached.
    public string UserAgent =>
        Ralviria.Core.UserAgent.Prefix(Ralviria.Core.Bridge.BridgeComponents.Registered);

    public ICookieProvider Cookies => _cookies;

    public event EventHandler<AuthEventArgs>? SignedIn;
    public event EventHandler? SignedOut;
    public event EventHandler? BrowserRestarted;
    public event EventHandler? ZoomChanged;

    /// <summary>1.0, adjusted with the zoom shortcuts. One value for the whole app, so new
    /// windows open at the same size.</summary>
    public double Zoom { get; private set; } = 1.0;

    /// <summary>The shared WebView2 environment, created once on first use. The profile's path
    /// is the same on every run, so a returning session finds its own cookies and storage.</summary>
    public Task<CoreWebView2Environment> EnvironmentAsync() => _environment ??= CreateEnvironmentAsync();

    private async Task<CoreWebView2Environment> CreateEnvironmentAsync()
    {
        try
        {
            // Yields first, so a failure before the creation's own await still comes after the
            // caller has stored this task, and the reset below forgets it.
            await Task.Yield();
            Directory.CreateDirectory(_services.Paths.WebViewData);
            var options = new CoreWebView2EnvironmentOptions
            {
                // Browser extensions are off.
                AreBrowserExtensionsEnabled = false,
            };
            // A null browser folder means the installed WebView2 runtime is used; the user data
            // folder fixes where the profile lives.
            var environment = await CoreWebView2Environment.CreateWithOptionsAsync(null, _services.Paths.WebViewData, options);

            // The session's one hook for a browser process that went away.
            environment.BrowserProcessExited += (_, _) => BrowserProcessExited(environment);
            return environment;
        }
        catch
        {
            // A failed creation is not cached as a failure: the next window gets a fresh one.
            _environment = null;
            throw;
        }
    }

    /// <summary>The shared browser process is down: drop its environment and the cookie views
    /// made on it, and announce a restart once.</summary>
    public void BrowserProcessExited(CoreWebView2Environment environment)
    {
        // This environment was already handled.
        if (environment == _deadEnvironment) return;

        // Forget only the environment the event is about: a fresh one may already be cached.
        if (_environment is { IsCompletedSuccessfully: true } current && current.Result != environment) return;

        // The cookie views were made on the dead environment and would fail, so they are dropped
        // along with it.
        _deadEnvironment = environment;
        _environment = null;
        _cookies.Reset();
        // Several exits before the queued announcement runs still produce one BrowserRestarted.
        if (_restartQueued) return;
        _restartQueued = true;
        _queue.TryEnqueue(() =>
        {
            // Cleared before the handlers run, so an exit during them queues a fresh announcement.
            _restartQueued = false;
            try
            {
                BrowserRestarted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception error)
            {
                // A handler's failure is logged, never a crash of the app.
                WebLog.Failed("browser restart", error);
            }
        });
    }

    /// <summary>Everything a new window's web view needs before its first navigation: the
    /// product user agent, the theme, and its cookie reader.</summary>
    public void Prepare(CoreWebView2 core)
    {
        // Composed from the view's default user agent, so the product prefix sits in front of what
        // the browser reports.
        core.Settings.UserAgent = Ralviria.Core.UserAgent.Compose(Ralviria.Core.Bridge.BridgeComponents.Registered, core.Settings.UserAgent);
        ApplyTheme(core);
        _cookies.Attach(core);
    }

    /// <summary>Hands the app's theme to the web view as its preferred colour scheme.</summary>
    public void ApplyTheme(CoreWebView2 core)
    {
        try
        {
            core.Profile.PreferredColorScheme = _services.Theme.Current == Microsoft.UI.Xaml.ElementTheme.Dark
                ? CoreWebView2PreferredColorScheme.Dark
                : CoreWebView2PreferredColorScheme.Light;
        }
        catch (Exception error) when (error is InvalidOperationException or COMException)
        {
            // The colour is cosmetic; a WebView that will not take one keeps its own.
        }
    }

    public void Detach(CoreWebView2 core) => _cookies.Detach(core);

    /// <summary>One zoom step in either direction (positive = larger); 0 goes back to 1.0.
    /// An off-step size steps from 1.0. Every window repaints at the new factor, and new ones
    /// open at it.</summary>
    public void StepZoom(int step)
    {
        // Exact equality lookup: Zoom is only ever set from ZoomSteps or 1.0, so a step value is
        // found as it is.
        int index = Array.IndexOf(ZoomSteps, Zoom);
        // An off-step size steps from 1.0.
        if (index < 0) index = Array.IndexOf(ZoomSteps, 1.0);
        // Moves one step per call whatever the size of step; clamped at the ends, e.g.
        // StepZoom(+1) at 2.00 stays at 2.00 and returns without an event.
        var target = step == 0 ? 1.0 : ZoomSteps[Math.Clamp(index + Math.Sign(step), 0, ZoomSteps.Length - 1)];
        if (target == Zoom) return;
        Zoom = target;
        ZoomChanged?.Invoke(this, EventArgs.Empty);
    }

    // --- sign-in hand-off: started here, opened in the real browser, completed back here ---

    /// <summary>Starts a sign-in in the real browser, remembering the window it came from.</summary>
    public async Task StartOAuthAsync(Uri startLink, IAppWindow window)
    {
        // A fresh handoff for each start, so a new sign-in replaces any one still pending.
        var handoff = OAuthHandoff.Create();
        Uri launch;
        try
        {
            launch = handoff.StartUrl(startLink, _services.Server);
        }
        catch (ArgumentException)
        {
            // Not under the configured server: nothing to send anywhere.
            return;
        }

        // Recorded before the browser opens, so a callback that arrives quickly still finds it
        // pending.
        _pendingOAuth = handoff;
        _pendingSince = DateTimeOffset.UtcNow;
        _oauthWindow = window;

        if (await _services.Launcher.OpenAsync(launch))
        {
            if (!window.IsClosed)
            {
                window.Toasts.Show(
                    "Continue signing in in your browser. Ralviria opens again when you're done.",
                    ToastKind.Info);
            }
        }
        else
        {
            // Nothing is pending when the browser never opened, so a later callback is answered as
            // too late.
            _pendingOAuth = null;
            _oauthWindow = null;
            if (!window.IsClosed)
            {
                window.Toasts.Show(
                    "Your browser didn't open. Try again, or sign in with your email.",
                    ToastKind.Alert);
            }
        }
    }

    /// <summary>Claims <c>ralviria://oauth?</c> addresses: a timely one completes the pending
    /// sign-in in its window, an untimely one is answered with a toast.</summary>
    public bool HandleCallback(Uri url)
    {
        if (!OAuthHandoff.IsCallback(url)) return false;

        var callback = OAuthHandoff.ParseCallback(url);
        var handoff = _pendingOAuth;
        // A callback with no pending sign-in, a late one, or one that does not parse is still
        // claimed so nothing else handles it.
        if (handoff is null || !OAuthReturn.StillPending(_pendingSince, DateTimeOffset.UtcNow) || callback is null)
        {
            // A handoff that timed out is discarded.
            if (_pendingOAuth is not null && !OAuthReturn.StillPending(_pendingSince, DateTimeOffset.UtcNow))
            {
                _pendingOAuth = null;
            }
            TellTooLate();
            return true;
        }

        // The window that started the sign-in even if the user opened another one meanwhile;
        // and never a window that has been closed behind our back.
        var window = _oauthWindow is { IsClosed: false } remembered && _services.Windows.All.Contains(remembered)
            ? remembered
            : _services.Windows.Active;
        // An error callback leaves the sign-in pending, so the user can retry within the same
        // window of time.
        if (!callback.IsError)
        {
            _pendingOAuth = null;
            _oauthWindow = null;
        }
        // With no window to route to, the address is still claimed and nothing else happens.
        if (window is null) return true;

        window.Activate();
        window.Navigator.Route(
            OAuthReturn.ExchangeUrl(callback, handoff.Verifier, _services.Server), VisitSource.Action);
        return true;
    }

    private void TellTooLate()
    {
        // Windows can be null during startup, before the window list exists.
        var window = _services.Windows?.Active;
        if (window is not null && !window.IsClosed)
        {
            window.Toasts.Show("That sign-in took too long. Please try again.", ToastKind.Alert);
            return;
        }
        // No window yet: try once more shortly, when startup may have made one.
        _services.Scheduler.Schedule(TimeSpan.FromSeconds(1.5), () =>
        {
            var later = _services.Windows?.Active;
            if (later is not null && !later.IsClosed)
            {
                later.Toasts.Show("That sign-in took too long. Please try again.", ToastKind.Alert);
            }
        });
    }

    public void ReportSignedIn(IAppWindow window, string location)
    {
        _signingOut = false;
        // The cached session is dropped first, so the identity read that follows asks again.
        _services.Api.ForgetSession();
        // Start establishing who the session is now, without waiting for it.
        _ = NoteSessionAsync();
        SignedIn?.Invoke(this, new AuthEventArgs(window, location));
    }

    private async Task NoteSessionAsync()
    {
        try
        {
            await _services.Api.SessionIdentityAsync();
        }
        catch (Exception error)
        {
            // Not established now; later readers establish it by themselves.
            WebLog.Failed("session read", error);
        }
    }

    /// <summary>Sign-out: tells the API, forgets the saved sorts, then announces it so every
    /// window clears its own state.</summary>
    public async Task SignedOutAsync()
    {
        // Set at the start, so a second call during the await returns at once.
        if (_signingOut) return;
        _signingOut = true;
        try
        {
            // Only IOException is ignored; sign-out then proceeds locally even when the API could
            // not be told.
            await _services.Api.SignedOutAsync();
        }
        catch (IOException)
        {
        }
        // Runs even when the API call failed, so the local state never stays signed in.
        _services.Sorts.ForgetAll();
        SignedOut?.Invoke(this, EventArgs.Empty);
    }
}
