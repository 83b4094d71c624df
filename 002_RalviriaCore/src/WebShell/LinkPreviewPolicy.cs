namespace Ralviria.Core.WebShell;

/// <summary>
/// What a hover over a link is allowed to fetch — only addresses on
/// the own server that are safe to read without consuming anything: a credential URL
/// would be spent by earlier arrival, an export or OAuth link starts work, and a billing
/// link touches money.
/// </summary>
/// <remarks>
/// The exclusion is a deny list of path prefixes, path fragments and query keys. Showing
/// a card is not opening the link.
/// </remarks>
public static class LinkPreviewPolicy
{
    /// <summary>
    /// Paths that consume, mint, or start work when GETted — a credential handoff, a
    /// token minter, a file upload, an export start, or the API itself.
    /// </summary>
    static readonly string[] Prefixes =
    [
        "/native_oauth", "/rails/active_storage", "/session", "/sign_out", "/signout",
        "/logout", "/auth/", "/checkout", "/billing_portal", "/exports/", "/registration",
        "/password", "/oauth", "/mcp", "/api/",
    ];

    /// <summary>
    /// Query keys whose mere presence disqualifies a link, regardless of its path. Token-shaped
    /// keys are the catch-all for anything single-use that would be wasted by an early show.
    /// Only the key names are classified on, never a value; any key ending in
    /// <c>_token</c> counts as well.
    /// </summary>
    static readonly HashSet<string> TokenKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "token", "t", "sig", "signature", "key", "code", "secret", "auth", "verifier", "nonce", "otp",
        "challenge",
    };

    /// <summary>Whether a hover over <paramref name="url"/> may be fetched at all, without opening it.</summary>
    public static bool CanPreview(Uri url, Server server)
    {
        // Only the own server's addresses are candidates; every other host is refused before its
        // path is looked at.
        if (!server.IsOwn(url)) return false;
        // Lowercased once so the ordinal prefix and fragment checks below also catch mixed-case
        // paths such as "/API/notes".
        var path = url.AbsolutePath.ToLowerInvariant();
        // A prefix match refuses the link even when the path runs on, so "/auth/" covers
        // "/auth/anything" while a bare "/auth" does not match it.
        if (Prefixes.Any(prefix => path.StartsWith(prefix, StringComparison.Ordinal))) return false;
        // These fragments are matched anywhere in the path, which catches checkout and billing
        // links nested under another segment, as in "/teams/7/checkout".
        if (path.Contains("unsubscribe", StringComparison.Ordinal) ||
            path.Contains("/checkout", StringComparison.Ordinal) ||
            path.Contains("/billing_portal", StringComparison.Ordinal)) return false;
        // Any one disqualifying key refuses the whole link, whatever its value; a link with no
        // query at all passes this check.
        return !UrlQuery.Parse(url).Any(pair =>
            TokenKeys.Contains(pair.Key) || pair.Key.EndsWith("_token", StringComparison.OrdinalIgnoreCase));
    }
}
