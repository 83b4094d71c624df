namespace Ralviria.Core.Api;

/// <summary>The cookies a request to a URL carries: the web view's session.</summary>
public interface ICookieProvider
{
    Task<IReadOnlyList<SessionCookie>> GetCookiesAsync(Uri url, CancellationToken cancellationToken = default);
}

/// <summary>
/// One cookie: its name and value plus the domain and path it is scoped to.
/// </summary>
public sealed record SessionCookie(string Name, string Value, string Domain = "", string Path = "/");

/// <summary>Returns a fixed set of cookies and counts how often they are read.</summary>
public sealed class FixedCookieProvider(params SessionCookie[] cookies) : ICookieProvider
{
    /// <summary>
    /// Starts as the constructor's array, held by reference; Replace swaps in a new list without
    /// copying, so later reads return whatever array was passed last.
    /// </summary>
    private IReadOnlyList<SessionCookie> _cookies = cookies;

    public int Reads { get; private set; }

    public void Replace(params SessionCookie[] cookies) => _cookies = cookies;

    public Task<IReadOnlyList<SessionCookie>> GetCookiesAsync(Uri url, CancellationToken cancellationToken = default)
    {
        // Counts every call, including ones whose token is already cancelled, since the token is
        // never checked.
        Reads++;
        return Task.FromResult(_cookies);
    }
}
