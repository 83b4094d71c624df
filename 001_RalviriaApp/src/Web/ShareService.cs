/*
 * Opens the Windows share sheet for one link, anchored to whichever app window is in front after
 * the asking window is activated. One DataTransferManager is fetched per window handle through the
 * COM interop interface and cached with a Pending holder. Its DataRequested handler reads that
 * holder only when Windows asks for data. Each call therefore stores its link and title in the
 * holder first and only then shows the sheet. A cached entry is dropped when the window that owns
 * the handle closes.
 */
using System.Runtime.InteropServices;
using Ralviria.App.Contracts;
using Ralviria.App.Shell;
using WinRT.Interop;
using Microsoft.UI.Xaml;
using Windows.ApplicationModel.DataTransfer;

namespace Ralviria.App.Web;

/// <summary>
/// Opens the Windows share sheet with a web link to a record.
/// </summary>
/// <remarks>
/// The sheet belongs to a window, so a manager is asked for per window and kept until
/// that window closes.
/// </remarks>
public sealed class ShareService : IShareService
{
    /// <summary>
    /// Keyed by window handle; the Pending in each tuple is the same object the manager's
    /// DataRequested handler captured, so updating it here changes what that handler shares.
    /// </summary>
    private readonly Dictionary<nint, (DataTransferManager Manager, Pending Pending)> _managers = new();

    public void ShareLink(Uri url, string? title, IAppWindow window)
    {
        WebLog.Guard("share", () =>
        {
            // Brings the asking window forward first, so the foreground handle read next belongs
            // to this app.
            window.Activate();

            // Zero means either the window service is not a WindowManager or no handle was found,
            // and the throw below then ends this share.
            nint handle = window.Services.Windows is WindowManager windows ? windows.CurrentForegroundHandle() : 0;
            if (handle == 0)
            {
                throw new InvalidOperationException("No app window is available to anchor the Share sheet.");
            }

            IDataTransferManagerInterop? interop = DataTransferManager.As<IDataTransferManagerInterop>();
            if (interop is null)
            {
                throw new InvalidOperationException("Windows returned no DataTransferManager interop.");
            }

            // A manager is built only the first time a handle is seen, so DataRequested gets one
            // handler per handle instead of one per share.
            if (!_managers.TryGetValue(handle, out var held) || held.Manager is null)
            {
                Guid managerId = DataTransferManagerId;
                DataTransferManager manager = DataTransferManager.FromAbi(
                    interop.GetForWindow(handle, ref managerId));
                if (manager is null)
                {
                    throw new InvalidOperationException("Windows returned no DataTransferManager.");
                }

                Pending pending = new();
                manager.DataRequested += (_, args) =>
                    WebLog.Guard("share", () =>
                    {
                        Uri? link = pending.Url;
                        if (link is null)
                        {
                            return;
                        }
                        DataPackage package = args.Request.Data;
                        package.Properties.Title = string.IsNullOrWhiteSpace(pending.Title) ? link.Host : pending.Title.Trim();
                        package.SetWebLink(link);
                        package.SetText(link.AbsoluteUri);
                    });
                held = (manager, pending);
                _managers[handle] = held;

                // The handle is reused once a window closes, and a stale entry would
                // then read another window's title bar.
                if (window.Services.Windows.All.FirstOrDefault(w => WindowNative.GetWindowHandle(w.Window) == handle) is { } owner)
                {
                    owner.Closed += (_, _) => _managers.Remove(handle);
                }
            }

            // Set before the sheet opens because the handler reads these values only when Windows
            // raises DataRequested.
            held.Pending.Url = url;
            held.Pending.Title = title;
            if (!DataTransferManager.IsSupported())
            {
                throw new InvalidOperationException("Sharing is not available on this device.");
            }

            interop.ShowShareUIForWindow(handle);
        });
    }

    /// <summary>
    /// A mutable holder shared by reference between the cache and the handler closure.
    /// </summary>
    private sealed class Pending
    {
        public Uri? Url { get; set; }

        public string? Title { get; set; }
    }

    [ComImport]
    [Guid("3A3DCD6C-3EAB-43DC-BCDE-45671CE800C8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDataTransferManagerInterop
    {
        nint GetForWindow(
            [In] nint appWindow,
            [In] ref Guid riid);

        void ShowShareUIForWindow(nint appWindow);
    }

    private static readonly Guid DataTransferManagerId = new("a5caee9b-8708-49d1-8d36-67d25a8da00c");
}
