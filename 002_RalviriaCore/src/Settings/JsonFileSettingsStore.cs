/*
 * Keeps string settings as one JSON object in a file. The constructor reads the file once, reads
 * are served from memory, and each change that matters rewrites the whole file. One lock guards
 * both the dictionary and the write. A missing, unreadable or malformed file starts the store
 * empty, and a failed write leaves the change in memory only.
 */
using System.Text.Json;
using Ralviria.Core.Json;

namespace Ralviria.Core.Settings;

/// <summary>
/// Settings kept in a JSON file. Writes flush through on every change (atomic replace), so
/// nothing is lost if the process ends without unwinding.
/// </summary>
public sealed class JsonFileSettingsStore : ISettingsStore
{
    private readonly string _path;
    private readonly Dictionary<string, string> _values;
    private readonly object _lock = new();

    public JsonFileSettingsStore(string path)
    {
        _path = path;
        _values = Load(path);
    }

    public string? Get(string key)
    {
        lock (_lock)
        {
            return _values.TryGetValue(key, out var value) ? value : null;
        }
    }

    public void Set(string key, string? value)
    {
        lock (_lock)
        {
            if (value is null)
            {
                // Removing a key that isn't there changes nothing, so no write follows.
                if (!_values.Remove(key))
                {
                    return;
                }
            }
            else
            {
                // Setting a key to the text it already holds skips the file rewrite.
                if (_values.TryGetValue(key, out var existing) && existing == value)
                {
                    return;
                }
                _values[key] = value;
            }
            // Saving inside the lock stops two calls on this store from interleaving their
            // temp-file writes.
            Save();
        }
    }

    public IReadOnlyCollection<string> Keys
    {
        get { lock (_lock) return _values.Keys.ToList(); }
    }

    private void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            // The full text goes to a sibling temp file first, so the target is only replaced once
            // that write has finished.
            var temp = _path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(_values, NativeJsonContext.Default.DictionaryStringString));
            File.Move(temp, _path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Unwritable storage keeps the values in memory rather than crashing.
        }
    }

    private static Dictionary<string, string> Load(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return new();
            }
            return JsonSerializer.Deserialize(File.ReadAllText(path), NativeJsonContext.Default.DictionaryStringString) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new();
        }
    }
}
