using System;
using System.Text.RegularExpressions;

namespace Ralviria.Core.Auth;

/// <summary>
/// The flash notice recovered from a page's markup, for the shells whose web view is the app's.
/// </summary>
/// <remarks>
/// The notice is the flash meta tag's content; it is an alert when the tag's data-kind says so.
/// The content is HTML-escaped, so unescaping is done here, with `&amp;` last: that order is what
/// keeps `&amp;lt;` from reading back as a bracket.
/// </remarks>
public sealed record NativeFlash(string Message, bool IsAlert)
{
    /// <summary>
    /// The attribute order is fixed by the pattern: name must come first, straight after meta, or
    /// the tag is not found.
    /// </summary>
    private static readonly Regex Tag =
        new("<meta name=\"ralviria-flash\"[^>]*>", RegexOptions.CultureInvariant);

    public static NativeFlash? FromHtml(string? html)
    {
        if (html is null)
        {
            return null;
        }
        var tag = Tag.Match(html);
        if (!tag.Success)
        {
            return null;
        }
        var content = Attribute("content", tag.Value);
        if (string.IsNullOrEmpty(content))
        {
            return null;
        }
        // Only the literal data-kind value "alert" marks an alert; any other value or a missing
        // one gives a plain notice.
        return new NativeFlash(Unescape(content), Attribute("data-kind", tag.Value) == "alert");
    }

    private static string? Attribute(string name, string tag)
    {
        // The leading space keeps a name from matching inside a longer one, e.g. content inside
        // data-content.
        var start = tag.IndexOf(" " + name + "=\"", StringComparison.Ordinal);
        if (start < 0)
        {
            return null;
        }
        // Skips the space, the equals sign and the opening quote: for content, start moves 7 + 3 =
        // 10 past the match.
        start += name.Length + 3;
        var end = tag.IndexOf('"', start);
        return end >= 0 ? tag[start..end] : null;
    }

    /// <summary>
    /// With &amp;amp; first, "&amp;amp;lt;" would become "&amp;lt;" and then "&lt;"; last, it stays
    /// "&amp;lt;".
    /// </summary>
    private static string Unescape(string text) => text
        .Replace("&lt;", "<", StringComparison.Ordinal)
        .Replace("&gt;", ">", StringComparison.Ordinal)
        .Replace("&quot;", "\"", StringComparison.Ordinal)
        .Replace("&#39;", "'", StringComparison.Ordinal)
        .Replace("&amp;", "&", StringComparison.Ordinal);
}
