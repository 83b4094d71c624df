using Ralviria.Core.Api;

namespace Ralviria.App.Contracts;

/// <summary>
/// Shared WebView2 environment and cookie/session handling — sign-in/sign-out across windows and the
/// OAuth round trip.
/// </summary>
public interface IWebSession
{
    /// <summary>One environment for every webview, so cookies are shared.</summary>
    Task<Microsoft.Web.WebView2.Core.CoreWebView2Environment> EnvironmentAsync();

    /// <summary>
    /// One user agent for all webviews, matching the shared environment.
    /// </summary>
    string UserAgent { get; }

    /// <summary>Where the cookies live.</summary>
    ICookieProvider Cookies { get; }

    /// <summary>A sign-in, observed from whichever window ran it.</summary>
    event EventHandler<AuthEventArgs>? SignedIn;
    /// <summary>
    /// Sign-out is broadcast like sign-in so every window can reset.
    /// </summary>
    event EventHandler? SignedOut;

    /// <summary>External-browser OAuth; the callback comes back via single-instance redirection.</summary>
    Task StartOAuthAsync(Uri startLink, IAppWindow window);

    /// <summary>Handles an OAuth callback URL; returns whether it was one.</summary>
    bool HandleCallback(Uri url);

    /// <summary>
    /// Clears session state after a sign-out; awaited so the cookies are gone before anything
    /// reloads.
    /// </summary>
    Task SignedOutAsync();
}
