namespace Ralviria.Core.Lists;

/// <summary>
/// the policy of stepping through note rows with up and down: each end stops instead of wrapping.
/// </summary>
public static class RowStepping
{
    /// <summary>
    /// the index of the note row delta away from current, or none when there is nowhere to move.
    /// when there is no current row, a forward step lands on the first row and a backward one on
    /// the last.
    /// </summary>
    public static int? Next(IReadOnlyList<Uri> notes, Uri? current, int delta)
    {
        if (notes.Count == 0 || delta == 0)
        {
            return null;
        }
        int? index = null;
        if (current is not null)
        {
            for (var position = 0; position < notes.Count; position++)
            {
                // only the path is compared, so URLs differing in host or query still match; with
                // duplicates the first wins.
                if (notes[position].AbsolutePath == current.AbsolutePath)
                {
                    index = position;
                    break;
                }
            }
        }
        var value = index.HasValue
            ? Math.Clamp(index.Value + delta, 0, notes.Count - 1)
            : (delta > 0 ? 0 : notes.Count - 1);
        // a clamp that stays put at either end gives null; with no current row, index is null and
        // never equals value.
        return value == index ? null : value;
    }
}
