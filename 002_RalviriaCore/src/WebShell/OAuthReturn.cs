using Ralviria.Core.Auth;

namespace Ralviria.Core.WebShell;

/// <summary>
/// The native rail's end: the consumed URL rewritten to the page that
/// finishes the sign-in, and the clock its continuation is allowed to run
/// (<see cref="AttemptLifetime"/>).
/// </summary>
public static class OAuthReturn
{
    /// <summary>A login started by a control message waits this long for the window's return.</summary>
    public static readonly TimeSpan AttemptLifetime = TimeSpan.FromMinutes(10);

    /// <summary>Query keys a return may carry: the token's payload and the failure line.</summary>
    static readonly string[] Kept = ["token", "provider", "error"];

    /// <summary>
    /// The server's exchange page, with the delivered query's kept keys
    /// plus the launching window's <paramref name="verifier"/> — the proof-of-possession
    /// half that the address alone cannot carry because the login began server-side.
    /// </summary>
    public static Uri ExchangeUrl(OAuthCallback callback, string verifier, Server server)
    {
        // Keys are unescaped before the comparison so an encoded key still matches, while each
        // kept pair is carried over in its original escaped form; every key outside the kept three
        // is dropped.
        var query = callback.RawQuery.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Where(pair => Kept.Contains(Uri.UnescapeDataString(pair.Split('=')[0])))
            .ToList();
        // The verifier is always appended last and escaped, so a return carrying no kept keys
        // still yields "?verifier=…".
        query.Add("verifier=" + Uri.EscapeDataString(verifier));
        // GetLeftPart(Path) strips whatever query or fragment Resolve produced, leaving only the
        // rebuilt query after the "?".
        return new Uri(server.Resolve("native_oauth/exchange").GetLeftPart(UriPartial.Path) +
                       "?" + string.Join("&", query));
    }

    /// <summary>
    /// Whether a return arriving at <paramref name="now"/> belongs to a login that began at
    /// <paramref name="startedAt"/> — a clock that has stepped back fails the window like one
    /// that has run out, since either way there is nothing valid to continue.
    /// </summary>
    public static bool StillPending(DateTimeOffset startedAt, DateTimeOffset now) =>
        now >= startedAt && now - startedAt <= AttemptLifetime;
}
