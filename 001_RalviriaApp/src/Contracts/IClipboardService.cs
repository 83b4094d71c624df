namespace Ralviria.App.Contracts;

/// <summary>The WinUI clipboard, which needs a window handle from a packaged app — the same two-line
/// incantation wherever it's used, so it lives behind a seam rather than in view code.</summary>
public interface IClipboardService
{
    /// <summary>
    /// Sets plain text only; the drag payload in NoteDrag carries richer formats.
    /// </summary>
    void SetText(string text);
}
