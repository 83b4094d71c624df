using System.Text.Json;
using Ralviria.Core.Json;
using Windows.ApplicationModel.DataTransfer;

namespace Ralviria.App.Contracts;

/// <summary>The move drag's payload.</summary>
public static class NoteDrag
{
    /// <summary>Custom payload format — the notes' JSON, what the pane reads back on drop.
    /// Multi-select carries every row selected.</summary>
    public const string Format = "application/x-ralviria-notes";

    /// <summary>The notes of the drag in flight, if any.</summary>
    public static IReadOnlyList<NativeNote>? Current { get; private set; }

    /// <summary>Put a start payload on a native list row's drag.</summary>
    public static void Put(DataPackage package, IReadOnlyList<NativeNote> notes)
    {
        // Recorded before the payload is built so an in-process drop can fall back to it if the
        // JSON can't be read; End must clear it when the drag finishes.
        Current = notes;
        package.SetData(Format, JsonSerializer.Serialize([.. notes], NativeJsonContext.Default.NativeNoteArray));
        package.SetText(string.Join(Environment.NewLine, notes.Select(note => note.LinkUrl.AbsoluteUri)));
        // A web link only for a single note; several notes go as newline-joined text instead.
        if (notes.Count == 1) package.SetWebLink(notes[0].LinkUrl);
        package.RequestedOperation = DataPackageOperation.Copy | DataPackageOperation.Move;
    }

    /// <summary>
    /// Call when the drag ends, whether dropped or cancelled, or a later drop could read stale
    /// notes.
    /// </summary>
    public static void End() => Current = null;

    /// <summary>A view carrying our payload.</summary>
    public static bool Carries(DataPackageView view) => view.Contains(Format);

    /// <summary>
    /// Read the notes back off <paramref name="view"/>, falling back to <see cref="Current"/>.
    /// </summary>
    public static async Task<IReadOnlyList<NativeNote>?> ReadAsync(DataPackageView view)
    {
        // Without our format this is someone else's drag, so it gets null, never Current.
        if (!view.Contains(Format)) return null;
        try
        {
            // A non-string payload skips deserializing and falls through to Current.
            if (await view.GetDataAsync(Format) is string json)
                return JsonSerializer.Deserialize(json, NativeJsonContext.Default.NativeNoteArray);
        }
        catch (JsonException) { /* not a payload we wrote; fall back */ }
        // Reached on malformed JSON or a non-string payload; may still be null when no drag from
        // this process is in flight.
        return Current;
    }
}
