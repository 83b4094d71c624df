/*
 * Saves and restores the ordered list of native windows for one server as versioned JSON. ToJson
 * serializes through the NativeJsonContext source-generated metadata. FromJson returns the shared
 * Empty set for blank input, for any of the four caught exception types, for a null result or for
 * a newer version. Otherwise it rebuilds every window through Sanitized against the given server.
 * Sanitized drops a note window whose note URL Server.OwnUrl maps to null, coerces Kind to "main"
 * or "note", and replaces a blank Id.
 */
using Ralviria.Core.Json;
using System.Text.Json;

namespace Ralviria.Core.Restoration;

// The complete, ordered native window set for one server.
public sealed class WindowSet
{
    public const int CurrentVersion = 1;

    public int Version { get; set; } = CurrentVersion;
    public IReadOnlyList<WindowState> Windows { get; set; } = [];

    public string ToJson() => JsonSerializer.Serialize(this, NativeJsonContext.Default.WindowSet);

    public static WindowSet Empty { get; } = new();

    public static WindowSet FromJson(string? json, Server server)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            // Blank or whitespace-only input means nothing was saved, so it is not treated as a
            // parse error.
            return Empty;
        }

        WindowSet? decoded;
        try
        {
            decoded = JsonSerializer.Deserialize<WindowSet>(json, NativeJsonContext.Default.WindowSet);
        }
        catch (Exception exception) when (
            exception is JsonException or NotSupportedException or ArgumentException or InvalidOperationException)
        {
            return Empty;
        }

        // A Version above CurrentVersion, such as 2, was written in a newer format, so no windows
        // are restored.
        if (decoded is null || decoded.Version > CurrentVersion)
        {
            return Empty;
        }

        // Null entries and windows that Sanitized rejects are dropped, and the survivors keep
        // their order. The new set takes Version from its initializer.
        var sanitized = (decoded.Windows ?? [])
            .Where(window => window is not null)
            .Select(window => window.Sanitized(server))
            .Where(window => window is not null)
            .Select(window => window!)
            .ToList();
        return new() { Windows = sanitized };
    }
}

public sealed class WindowState
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Kind { get; set; } = "main";
    public string? Place { get; set; }
    public string? OpenNote { get; set; }
    public bool SidebarVisible { get; set; } = true;
    public bool Maximized { get; set; }
    public WindowBounds? Bounds { get; set; }

    public bool IsNoteWindow => Kind == "note";

    internal WindowState? Sanitized(Server server)
    {
        var place = server.OwnUrl(Place);
        var note = server.OwnUrl(OpenNote);
        if (IsNoteWindow && note is null)
        {
            return null;
        }

        // Bounds are kept only when both sides exceed 100: 800x600 is kept, while 800x90 or
        // 100x600 becomes null.
        var bounds = Bounds is { Width: > 100, Height: > 100 } ? Bounds : null;
        return new()
        {
            Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString("N") : Id,
            Kind = Kind == "note" ? "note" : "main",
            Place = place?.AbsoluteUri,
            OpenNote = note?.AbsoluteUri,
            SidebarVisible = SidebarVisible,
            Maximized = Maximized,
            Bounds = bounds,
        };
    }
}

public sealed class WindowBounds
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
