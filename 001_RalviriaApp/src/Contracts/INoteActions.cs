using Ralviria.Core.Json;

namespace Ralviria.App.Contracts;

/// <summary>
/// Row actions for one note. Move/archive/delete call the API and <b>throw</b> on failure, which is
/// every caller's to handle.
/// </summary>
public interface INoteActions
{
    /// <summary>
    /// Identity of the row; CanFile gates whether MoveAsync makes sense for it.
    /// </summary>
    NativeNote Note { get; }
    bool CanFile { get; }
    /// <summary>
    /// Open and the copy/share actions are synchronous and do not throw API failures like the Task
    /// methods.
    /// </summary>
    void Open();
    void OpenInNewWindow();
    Task MoveAsync();
    Task ArchiveAsync();
    Task DeleteAsync();
    void CopyLink();
    void Share();
}
