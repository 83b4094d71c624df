using Ralviria.Core.Json;

namespace Ralviria.Core.Lists;

/// <summary>
/// What an undo offer claims, decided in one place for every bulk action.
///
/// The answer says what actually changed: a filing that all already contained
/// changes nothing. An undo built from what was asked would then offer to
/// change back what never changed.
/// </summary>
public static class UndoRule
{
    /// <summary>What the answer says changed, or what was asked when it left unsaid.</summary>
    public static IReadOnlyList<long> ChangedIds(NativeBulkAnswer answer, IReadOnlyList<long> asked)
    {
        // A null id list means the answer did not say, so what was asked is assumed changed; an
        // empty list means nothing changed.
        return answer.Ids ?? asked;
    }

    /// <summary>
    /// Each moved note's folder before the move, for the notes that actually
    /// changed.
    /// </summary>
    public static IReadOnlyList<NativeMovePrevious> PreviousFolders(
        NativeBulkAnswer answer, IReadOnlyList<long> asked)
    {
        HashSet<long> changed = ChangedIds(answer, asked).ToHashSet();
        // Entries for notes the answer says did not change are dropped, so undo moves nothing back
        // that never moved.
        return answer.Prev.Where(entry => changed.Contains(entry.NoteId)).ToList();
    }
}
