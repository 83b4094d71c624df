namespace Ralviria.Core.Lists;

/// <summary>
/// The mark on a link to a list's newest note that tells it apart from a note
/// the user asked for.
///
/// When a list opens, its newest note opens in the pane behind a short wait;
/// the link it opens carries this mark.
/// </summary>
public static class AutoOpenMark
{
    /// <summary>The query parameter marking a link the user did not ask for.</summary>
    public const string Name = "auto_open";

    /// <summary>The address with the mark added.</summary>
    public static Uri Add(Uri url)
    {
        // Adds the mark only when absent, so marking twice gives one parameter.
        return UrlQuery.Has(url, Name, "1") ? url : UrlQuery.With(url, Name, "1");
    }

    /// <summary>The address with the mark removed.</summary>
    public static Uri Remove(Uri url)
    {
        return UrlQuery.Without(url, Name);
    }
}
