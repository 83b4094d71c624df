using Ralviria.Core.Auth;

namespace Ralviria.App.Contracts;

/// <summary>
/// One screen in the list side's stack — a web page or a native list.
/// </summary>
public interface IListSideScreen : IDisposable
{
    /// <summary>
    /// The element the list side places in its stack.
    /// </summary>
    Microsoft.UI.Xaml.FrameworkElement View { get; }
    /// <summary>The server URL behind this screen — the key the navigator matches against.</summary>
    Uri Url { get; }
    string Title { get; }
    /// <summary>Raised when title, accent or enabled state changes.</summary>
    event EventHandler? Changed;

    /// <summary>
    /// The URL a new note created here should be filed to. Null when there's nowhere to file one —
    /// the caller offers an Inbox-wide create instead.
    /// </summary>
    Task<Uri?> NewNoteUrlAsync();

    /// <summary>The screen was put in front.</summary>
    void Appeared();
    /// <summary>
    /// Pairs with Appeared; the screen leaving the front, where timing for RefreshAfterAway can
    /// start.
    /// </summary>
    void Disappeared();

    /// <summary>
    /// The default forces a reload; pass false to allow a cheaper refresh.
    /// </summary>
    void Reload(bool force = true);
    /// <summary>Reload if it has been away long enough to be wrong.</summary>
    void RefreshAfterAway();

    /// <summary>A form this screen posted came back: say so.</summary>
    void FormReturned(NativeFlash flash);

    /// <summary>
    /// Lets the navigator reuse this screen for a URL instead of pushing a new one.
    /// </summary>
    bool Shows(Uri url);
}
