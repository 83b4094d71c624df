using Ralviria.Core.Json;

namespace Ralviria.App.Lists;

/// <summary>One note's row in a native list.</summary>
public interface INoteRow
{
    /// <summary>
    /// The note is fixed for the row's life; the state setters below only change visuals.
    /// </summary>
    NativeNote Note { get; }
    Microsoft.UI.Xaml.FrameworkElement View { get; }
    string AccessibleName { get; }
    void SetMarked(bool marked);
    /// <summary>
    /// canTick false shows the row as not tickable while selecting.
    /// </summary>
    void SetTicking(bool selecting, bool ticked, bool canTick);
    void ClearHover();
}
