/*
 * Keeps settings in a plain dictionary for the life of the object, where setting null deletes the
 * key, with no locking and no persistence.
 */
namespace Ralviria.Core.Settings;

/// <summary>Trivial in-memory settings store.</summary>
public sealed class InMemorySettingsStore : ISettingsStore
{
    private readonly Dictionary<string, string> _values = new();

    public string? Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

    public void Set(string key, string? value)
    {
        if (value is null)
        {
            _values.Remove(key);
        }
        else
        {
            _values[key] = value;
        }
    }

    /// <summary>
    /// Returns a new list of the keys rather than the live key collection.
    /// </summary>
    public IReadOnlyCollection<string> Keys => _values.Keys.ToList();
}
