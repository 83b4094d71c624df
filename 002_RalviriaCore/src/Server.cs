namespace Ralviria.Core;

/// <summary>
/// The Ralviria web server the app talks to: its base address, the pages the app starts from, and
/// which URLs count as its own.
/// </summary>
public sealed class Server
{
    /// <summary>The production server.</summary>
    public static Server Production { get; } = new(new Uri("https://ralviria.com/"));

    public Server(Uri baseUri)
    {
        // A trailing slash makes relative paths resolve under the base rather than beside it.
        BaseUri = baseUri.AbsoluteUri.EndsWith('/') ? baseUri : new Uri(baseUri.AbsoluteUri + "/");
    }

    /// <summary>
    /// The server named by <paramref name="baseUrl"/> when it is an absolute http(s) URL and the
    /// app is not a packaged release; otherwise <see cref="Production"/>.
    /// </summary>
    public static Server Resolve(string? baseUrl, bool isPackaged) =>
        !isPackaged && Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"
            ? new Server(uri)
            : Production;

    public Uri BaseUri { get; }

    /// <summary>The signed-out start page.</summary>
    public Uri LaunchUri => Resolve("session/new");

    /// <summary>Where the current path configuration is served.</summary>
    public Uri PathConfigurationUri => Resolve("native/path_configuration.json");

    /// <summary>A path relative to the server's root; its query and fragment survive.</summary>
    public Uri Resolve(string relative) => new(BaseUri, relative.TrimStart('/'));

    /// <summary>Whether the URL is an absolute http(s) URL on the server's host.</summary>
    public bool IsOwn(Uri url) =>
        url.IsAbsoluteUri && url.Scheme is "http" or "https"
        && string.Equals(url.Host, BaseUri.Host, StringComparison.OrdinalIgnoreCase);

    /// <summary>The parsed URL when it is absolute and the server's own; otherwise null.</summary>
    public Uri? OwnUrl(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) && IsOwn(uri) ? uri : null;
}
