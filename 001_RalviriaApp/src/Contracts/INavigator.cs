using Ralviria.Core.Routing;

namespace Ralviria.App.Contracts;

/// <summary>
/// Owns client-side history and routes a visited URL to native, modal, or webview presentation.
/// </summary>
public interface INavigator
{
    /// <summary>
    /// Unlike Decide, this applies the decision: history and the visible screen change.
    /// </summary>
    RouteDecision Route(Uri url, VisitSource source, VisitOptions? options = null);

    /// <summary>Bare routing decision — no UI state change, no navigation.</summary>
    RouteDecision Decide(Uri url, VisitSource source, VisitOptions? options = null);

    /// <summary>Pops browser history if entries exist; returns false otherwise.</summary>
    bool GoBack();

    /// <summary>
    /// Mirrors GoBack: true exactly when GoBack would pop an entry.
    /// </summary>
    bool CanGoBack { get; }

    /// <summary>
    /// Reloads whatever CurrentUrl shows.
    /// </summary>
    void Reload();

    /// <summary>The URL the webview is currently displaying (normalized).</summary>
    Uri? CurrentUrl { get; }

    /// <summary>Fires when the displayed URL changes due to navigation.</summary>
    event EventHandler? Navigated;
}
