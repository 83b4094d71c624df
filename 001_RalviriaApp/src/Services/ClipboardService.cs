using System.Runtime.InteropServices;
using Ralviria.App.Contracts;
using Windows.ApplicationModel.DataTransfer;

namespace Ralviria.App.Services;

/// <summary>
/// Plain text on the system clipboard.
/// </summary>
public sealed class ClipboardService : IClipboardService
{
    public void SetText(string text)
    {
        var package = new DataPackage { RequestedOperation = DataPackageOperation.Copy };
        package.SetText(text);
        try
        {
            Clipboard.SetContent(package);
            // Flushed, so the text stays on the clipboard after the app quits.
            Clipboard.Flush();
        }
        catch (COMException)
        {
            // Another app holds the clipboard open; the copy is missed rather than ending the app.
        }
    }
}
