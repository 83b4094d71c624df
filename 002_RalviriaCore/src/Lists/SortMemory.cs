using Ralviria.Core.Routing;
using Ralviria.Core.Settings;

namespace Ralviria.Core.Lists;

/// <summary>
/// The sort each list is held in, remembered on this device.
///
/// Remembering the sort per list in app settings is why reopening a list holds
/// the sort it was set to rather than reverting. A sort named in a link still
/// sorts a list opened by it, without being saved.
/// </summary>
public sealed class SortMemory
{
    private const string Prefix = "listSort:";
    private readonly ISettingsStore _store;

    /// <summary>
    /// Points at the device's app settings store.
    /// </summary>
    public SortMemory(ISettingsStore store)
    {
        _store = store;
    }

    /// <summary>
    /// The sort a list is held in.
    /// </summary>
    /// <param name="list">What is being opened.</param>
    /// <param name="link">
    /// The address the user followed. A sort it names outranks the remembered
    /// sort.
    /// </param>
    /// <returns>
    /// The sort the link names when there is one; for a search, the query's sort
    /// when it is known; otherwise the remembered sort when there is one;
    /// otherwise "recent".
    /// </returns>
    public string Opening(ListRoute list, Uri? link = null)
    {
        // A sort named in the link is used but not saved.
        if (link is not null && Sorts.NamedIn(link) is { } named)
        {
            return named;
        }
        if (list is ListRoute.Search search)
        {
            return Sorts.IsKnown(search.Query.Sort) ? search.Query.Sort : "recent";
        }
        if (!list.IsPaged)
        {
            return "recent";
        }
        string? stored = _store.Get(list.SortKey);
        // A stored value the server no longer knows falls back to "recent".
        return Sorts.IsKnown(stored) ? stored : "recent";
    }

    /// <summary>
    /// Remembers the sort a list is held in. The default, or a sort the server
    /// does not know, is remembered as nothing. Searches are not remembered.
    /// </summary>
    public void Remember(ListRoute list, string sort)
    {
        if (!list.IsPaged || list is ListRoute.Search)
        {
            return;
        }
        // Storing null removes the key, so "recent" and unknown sorts leave nothing stored.
        _store.Set(list.SortKey, sort == "recent" || !Sorts.IsKnown(sort) ? null : sort);
    }

    /// <summary>
    /// What sign-out forgets: every remembered sort.
    /// </summary>
    public void ForgetAll()
    {
        // Copied to a list first so the keys are not enumerated while being cleared.
        foreach (string key in _store.Keys.Where(key => key.StartsWith(Prefix, StringComparison.Ordinal)).ToList())
        {
            _store.Set(key, null);
        }
    }
}
