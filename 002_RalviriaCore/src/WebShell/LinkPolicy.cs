using Ralviria.Core.Routing;

namespace Ralviria.Core.WebShell;

/// <summary>
/// The native rail's participation in link behavior: what a middle-click
/// and what a link pointing off Ralviria are allowed to mean, decided from the address alone.
/// </summary>
public static class LinkPolicy
{
    /// <summary>
    /// How a request to open <paramref name="url"/> should be carried out, given whether the
    /// page asked for a separate window. A separate window opens a note page of the own
    /// server as a note window and anything else externally.
    /// </summary>
    public static LinkAction For(Uri url, bool newWindow, Server server)
    {
        // A relative address has no scheme or host to judge, so it is ignored rather than routed.
        if (!url.IsAbsoluteUri) return LinkAction.Ignore;

        // mailto and tel links are handed to the system whether or not a new window was asked for.
        if (url.Scheme is "mailto" or "tel") return LinkAction.LaunchScheme;
        // Every other non-web scheme is dropped here, so only http and https go on to routing or
        // window decisions.
        if (url.Scheme != Uri.UriSchemeHttps && url.Scheme != Uri.UriSchemeHttp) return LinkAction.Ignore;

        if (newWindow)
            return server.IsOwn(url) && Router.IsNotePage(url)
                ? LinkAction.OpenNoteWindow
                : LinkAction.OpenExternally;
        // Without a new window every web address is routed, including those of other servers.
        return LinkAction.Route;
    }
}

/// <summary>How a link the page opens is carried out.</summary>
public enum LinkAction { Ignore, LaunchScheme, OpenNoteWindow, OpenExternally, Route }
