namespace Ralviria.Core.Routing;

// `/notes/search`'s query — `GET /notes/search?q=…&scope=…&sort=…`, leaving
// out each parameter that is blank or at its default.
public sealed record SearchQuery(string Text = "", string Scope = "all", string Sort = "recent")
{
    public static SearchQuery FromUrl(Uri url)
    {
        // An empty parameter is treated as absent, so `scope=` yields the default `all`.
        return new(
            Parameter("q") ?? "",
            Parameter("scope") ?? "all",
            Parameter("sort") ?? "recent"
        );

        string? Parameter(string name)
        {
            var value = UrlQuery.Get(url, name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    public string TrimmedText => Text.Trim();

    public bool IsBlank => TrimmedText.Length == 0;

    /// <summary>
    /// Built from the trimmed text; with all defaults and blank text the URL is bare `notes/search`
    /// with no `?`.
    /// </summary>
    public Uri WebUrl(Server server)
    {
        var parameters = new List<KeyValuePair<string, string>>();
        if (!IsBlank)
        {
            parameters.Add(new("q", TrimmedText));
        }
        if (Scope != "all")
        {
            parameters.Add(new("scope", Scope));
        }
        if (Sort != "recent")
        {
            parameters.Add(new("sort", Sort));
        }

        var query = parameters.Count == 0 ? "" : "?" + UrlQuery.Build(parameters);
        return server.Resolve("notes/search" + query);
    }
}

// When a search is counted: a non-blank query is counted once, until its
// trimmed text or its scope changes.
public sealed class SearchCounter
{
    /// <summary>
    /// Not used by the counter itself; these delays are exposed for callers to schedule previews
    /// and counting.
    /// </summary>
    public static readonly TimeSpan PreviewDelay = TimeSpan.FromMilliseconds(250);
    public static readonly TimeSpan SettleDelay = TimeSpan.FromSeconds(1.5);

    string? _lastCounted;

    // Whether this query may be counted now — and counts it.
    public bool ShouldCount(SearchQuery query)
    {
        var text = query.TrimmedText;
        // Scope and text joined by a newline, so `all` + `x` and `allx` + empty never collide, and
        // a sort change alone is not counted again.
        var fingerprint = $"{query.Scope}\n{text}";
        // A blank query is never counted and does not clear the last fingerprint, so clearing then
        // retyping the same query is not counted twice.
        if (text.Length == 0 || fingerprint == _lastCounted)
        {
            return false;
        }

        _lastCounted = fingerprint;
        return true;
    }
}
