namespace Ralviria.Core.WebShell;

/// <summary>
/// Which of a response's own headers a host copies onto the page it serves.
/// The host fulfils every request itself, and a fulfilled response's headers are
/// the page's entire policy — a blanket copy would also replay headers that describe the
/// transfer and not the page.
/// </summary>
public static class ResponseHeaders
{
    /// <summary>
    /// The header names that are copied onto the fulfilled page, compared without regard
    /// to case.
    /// </summary>
    static readonly HashSet<string> PassedThrough = new(StringComparer.OrdinalIgnoreCase)
    {
        "Content-Security-Policy",
        "Content-Security-Policy-Report-Only",
        "Referrer-Policy",
        "X-Frame-Options",
        "Permissions-Policy",
        "X-Content-Type-Options",
    };

    /// <summary>Whether a header by this name is one the page is served with.</summary>
    public static bool IsPassedThrough(string name) => PassedThrough.Contains(name);
}
