using Ralviria.Core.Json;

namespace Ralviria.App.Contracts;

/// <summary>
/// The move modal over the given notes. Owned here, because one picker is shared with the note pane.
/// Errors surface through the caller's <c>catch</c>.
/// </summary>
public interface IMovePicker
{
    /// <summary>
    /// Callers must catch; failures are not folded into MoveChoice. A null teamId leaves the
    /// destinations unscoped to a team.
    /// </summary>
    Task<MoveChoice?> PickAsync(IAppWindow window, IReadOnlyList<NativeNote> notes, long? teamId = null);
}
