using Ralviria.Core.Lists;
using Ralviria.Core.Routing;

namespace Ralviria.Core.WebShell;

/// <summary>
/// The typed core's reading of a page's visit *intent* — what Turbo 8
/// would have done inside the page, decided here because no page-level Turbo runs in the
/// rail.
/// </summary>
public static class VisitPolicy
{
    /// <summary>
    /// Whether the WebView may proceed without the router ever seeing the navigation — a
    /// restore, or a visit of the page already shown.
    /// </summary>
    public static bool ProceedsWithoutRouting(VisitAction action, Uri url, Uri? current, VisitSource source) =>
        action == VisitAction.Restore ||
        (source == VisitSource.Start && current is not null && SamePage(url, current));

    /// <summary>
    /// Whether a destination is placed without moving the view.
    /// </summary>
    public static bool StaysInProposingView(RouteKind kind) =>
        kind is RouteKind.StayInPane or RouteKind.StayInModal;

    /// <summary>
    /// Whether two addresses are the same page, apart from the auto-open mark and the
    /// fragment — the mark belongs to this shell's navigation rather than to the page.
    /// </summary>
    public static bool SamePage(Uri a, Uri b)
    {
        // The comparison key is the escaped scheme, host, port, path and query with the auto-open
        // mark removed; the fragment is never part of it, so "/n/5#top" and "/n/5" match.
        static string Key(Uri url) => AutoOpenMark.Remove(url).GetComponents(UriComponents.HttpRequestUrl,
            UriFormat.UriEscaped);
        // A relative address never counts as the same page, even when compared with itself,
        // because Key is only meaningful for absolute addresses.
        return a.IsAbsoluteUri && b.IsAbsoluteUri && string.Equals(Key(a), Key(b), StringComparison.Ordinal);
    }

    /// <summary>The action named by a hosted page's own word — anything unrecognized advances.</summary>
    public static VisitAction ParseAction(string action) => action switch {
        "replace" => VisitAction.Replace,
        "restore" => VisitAction.Restore,
        _ => VisitAction.Advance,
    };

    /// <summary>The word for an action — the inverse of <see cref="ParseAction"/>.</summary>
    public static string ActionWord(VisitAction action) => action switch {
        VisitAction.Replace => "replace",
        VisitAction.Restore => "restore",
        _ => "advance",
    };
}
