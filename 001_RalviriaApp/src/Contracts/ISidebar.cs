namespace Ralviria.App.Contracts;

/// <summary>
/// The native destinations column.
/// </summary>
public interface ISidebar
{
    /// <summary>
    /// Settable so the window can hide the column when space is short.
    /// </summary>
    bool IsVisible { get; set; }

    /// <summary>Re-render: rows plus counts.</summary>
    void Refresh(bool force = false);

    /// <summary>Mark <paramref name="key"/> as the current destination; nothing else changes.</summary>
    void Mark(string key);

    /// <summary>
    /// Null clears the count rather than showing zero.
    /// </summary>
    void SetInboxCount(int? count);

    /// <summary>Light or clear the dot on the settings item.</summary>
    void SetSettingsDot(bool dot);
}
