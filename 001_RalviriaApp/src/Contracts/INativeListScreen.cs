using Ralviria.Core.Json;
using Ralviria.Core.Routing;

namespace Ralviria.App.Contracts;

/// <summary>
/// A screen in the list side being rendered natively. Notes are identified by their web URL
/// (<see cref="Uri"/>), the navigator's vocabulary.
/// </summary>
public interface INativeListScreen : IListSideScreen
{
    /// <summary>
    /// The route this screen was built for by IListScreenFactory.
    /// </summary>
    ListRoute Route { get; }

    /// <summary>Whether the strip draws its divider and hosts the pane.</summary>
    bool HasNotePane { get; }

    /// <summary>Mark a note by its web URL; null clears it.</summary>
    void MarkNote(Uri? note);

    /// <summary>Move the marked note up or down through whatever the screen is listing.</summary>
    void StepNote(int delta);

    /// <summary>
    /// The row actions for a note, by its URL; null when there's nothing to act on.
    /// </summary>
    INoteActions? ActionsFor(Uri note);

    /// <summary>
    /// Select the screen's entire set for the bulk menu — Ctrl+A with the cursor over this screen.
    /// </summary>
    void SelectAll();

    /// <summary>
    /// Whether something in this screen's list or pane has keyboard focus.
    /// </summary>
    bool HasKeyboardFocus { get; }

    /// <summary>
    /// Records notes moved away from this screen, by database id.
    /// </summary>
    void NotesMoved(IReadOnlyCollection<long> noteIds);
}
