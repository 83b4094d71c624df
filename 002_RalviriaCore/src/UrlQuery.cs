namespace Ralviria.Core;

/// <summary>Reads and rewrites the query of a URL, keeping the order of its parameters.</summary>
public static class UrlQuery
{
    /// <summary>Every name and value of the query, unescaped, in order.</summary>
    public static IEnumerable<KeyValuePair<string, string>> Parse(Uri url)
    {
        var query = url.IsAbsoluteUri ? url.Query : "";
        foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = part.IndexOf('=');
            var name = equals < 0 ? part : part[..equals];
            var value = equals < 0 ? "" : part[(equals + 1)..];
            yield return new(Unescape(name), Unescape(value));
        }
    }

    /// <summary>The first value of the named parameter, or null when it is absent.</summary>
    public static string? Get(Uri url, string name) =>
        Parse(url).Where(pair => pair.Key == name).Select(pair => pair.Value).FirstOrDefault();

    /// <summary>Whether the named parameter appears with this value.</summary>
    public static bool Has(Uri url, string name, string value) =>
        Parse(url).Any(pair => pair.Key == name && pair.Value == value);

    /// <summary>The URL with the parameter appended; an existing one of the same name stays.</summary>
    public static Uri With(Uri url, string name, string value) =>
        Rebuild(url, Parse(url).Append(new(name, value)));

    /// <summary>The URL with every occurrence of the named parameter removed.</summary>
    public static Uri Without(Uri url, string name) =>
        Rebuild(url, Parse(url).Where(pair => pair.Key != name));

    /// <summary>The path without a trailing slash; the root stays "/".</summary>
    public static string NormalizedPath(Uri url)
    {
        var path = url.IsAbsoluteUri ? url.AbsolutePath : url.OriginalString.Split('?', '#')[0];
        var trimmed = path.TrimEnd('/');
        return trimmed.Length == 0 ? "/" : trimmed;
    }

    /// <summary>The path and query, as path configuration patterns match them.</summary>
    public static string PathAndQuery(Uri url) =>
        url.IsAbsoluteUri ? url.PathAndQuery : url.OriginalString.Split('#')[0];

    /// <summary>"name=value" pairs joined by "&amp;", escaped, in order, without a leading "?".</summary>
    public static string Build(IEnumerable<KeyValuePair<string, string>> pairs) =>
        string.Join("&", pairs.Select(pair =>
            Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));

    private static Uri Rebuild(Uri url, IEnumerable<KeyValuePair<string, string>> pairs)
    {
        var query = Build(pairs.ToList());
        var builder = new UriBuilder(url) { Query = query };
        // UriBuilder writes the default port out; a URL that had none keeps none.
        if (url.IsDefaultPort) builder.Port = -1;
        return builder.Uri;
    }

    private static string Unescape(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));
}
