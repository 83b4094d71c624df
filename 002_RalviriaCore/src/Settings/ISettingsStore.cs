namespace Ralviria.Core.Settings;

/// <summary>String settings by key.</summary>
public interface ISettingsStore
{
    /// <summary>The stored value, or null when the key is not set.</summary>
    string? Get(string key);

    /// <summary>Stores the value; null deletes the key.</summary>
    void Set(string key, string? value);

    IReadOnlyCollection<string> Keys { get; }
}
