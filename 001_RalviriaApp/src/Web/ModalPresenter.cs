using Ralviria.App.Contracts;
using Ralviria.App.Services;
using Ralviria.Core.Routing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Runtime.InteropServices;
using Windows.Graphics;
using Windows.System;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;

namespace Ralviria.App.Web;
public sealed class ModalPresenter : IModalPresenter
{
    const double DialogWidth = 760, DialogHeight = 720;

    const int OwnerIndex = -8;

    readonly IAppServices _services;
    readonly IAppWindow _window;
    readonly DispatcherQueue _queue;

    Window? _dialog;
    WebPageScreen? _page;
    bool _closeConfirmed;
    bool _askingToClose;

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
    static extern nint SetWindowLongPtr(nint window, int index, nint value);

    public ModalPresenter(IAppServices services, IAppWindow window)
    {
        _services = services;
        _window = window;
        _queue = DispatcherQueue.GetForCurrentThread();
        // If the main window closes, the dialog goes with it without asking.
        window.Closed += (_, _) => WebLog.Guard("dialog teardown", Dismiss);
    }

    public bool IsPresenting => _dialog is not null;

    public Task PresentAsync(Uri url, ModalKind kind)
    {
        if (_window.IsClosed) return Task.CompletedTask;
        var existing = _dialog;
        if (existing is not null)
        {
            // Only one dialog at a time: a second request brings the open one forward, and the
            // caller's task completes at once rather than when that dialog closes.
            existing.Activate();
            return Task.CompletedTask;
        }

        var closed = new TaskCompletionSource();

        var page = new WebPageScreen(_services, _window, url, WebPageRole.Modal, null);
        var cancel = new Button { Content = kind == ModalKind.Capture ? "Cancel" : "Close", VerticalAlignment = VerticalAlignment.Center };
        cancel.Click += (_, _) => _ = CloseAskingAsync();
        page.Bar.AddTrailing(cancel);

        var dialog = new Window { Title = TitleFor(kind) };
        page.HostWindow = dialog;

        var shell = new Grid();
        shell.RequestedTheme = _services.Theme.Current;
        shell.Children.Add(page.View);
        page.EscapePressed += (_, _) => _ = CloseAskingAsync();

        // Own the dialog's Escape the way the main window does: a focused web page gets it first.
        var escape = new KeyboardAccelerator { Key = VirtualKey.Escape };
        escape.Invoked += (sender, args) =>
        {
            // While the discard question is showing, Escape belongs to that dialog, and a focused
            // page handles its own Escape through EscapePressed.
            if (_askingToClose || page.HoldsFocus) return;
            args.Handled = true;
            _ = CloseAskingAsync();
        };
        shell.KeyboardAccelerators.Add(escape);

        dialog.Content = shell;
        page.Changed += (_, _) => WebLog.Guard("dialog title", () => dialog.Title = page.Title ?? TitleFor(kind));

        _dialog = dialog;
        _page = page;
        // A new dialog starts unconfirmed, or the flag left by the previous Dismiss would let its
        // frame close skip the question.
        _closeConfirmed = false;
        MakeModal(dialog);

        dialog.AppWindow.Closing += (sender, args) => WebLog.Guard("dialog closing", () =>
        {
            // A close already confirmed by Dismiss passes through; any other frame close is
            // cancelled and routed through the discard question.
            if (_closeConfirmed) return;
            args.Cancel = true;
            _ = CloseAskingAsync();
        });
        dialog.Closed += (_, _) => WebLog.Guard("dialog closed", () =>
        {
            page.Dispose();
            // Closed from inside (the compose screen's own "Close" button) rather than through Dismiss():
            // drop the stale reference, or a later PresentAsync hears a live dialog and reuses a corpse.
            if (ReferenceEquals(_dialog, dialog)) { _dialog = null; _page = null; }
            // Return focus to the main window unless it is itself closing.
            if (!_window.IsClosed) _window.Activate();
            closed.TrySetResult();
        });

        dialog.Activate();
        page.FocusPageWhenLoaded();
        // Completes only when the dialog's Closed event fires, whichever way it was closed.
        return closed.Task;
    }

    // Close the dialog now, without asking: it was cancelled, submitted, or the owner is going away.
    // Detaches the page first, so the dialog's own cleanup leaves the surviving compose alone.
    public void Dismiss()
    {
        if (_dialog is null) return;
        // Set before Close so the Closing handler lets this close through instead of asking again.
        _closeConfirmed = true;
        var dialog = _dialog;
        _dialog = null;
        var page = _page;
        _page = null;

        page?.LeaveSession();                  // the surviving compose must not discard its note on exit
        page?.Park();                          // actively reclaim: closing the window does not end the engine
        // Close only after the callstack unwinds: WebGuard awaits completions, and one resuming with
        // its Window gone answers "Element not found". Off the dispatcher queue this runs straight away.
        if (!_queue.TryEnqueue(() => WebLog.Guard("dialog close", dialog.Close)))
            dialog.Close();
    }

    // The dialog is covered: may its compose page be discarded?
    public async Task<bool> ConfirmLeavingAsync()
    {
        if (_dialog is not { } dialog || _page is not { } page) return true;
        try
        {
            dialog.Activate();
            var keepEditing = await page.IsDirtyAsync()
                && !await Dialogs.ConfirmAsync(page.View.XamlRoot, "Discard what you typed?",
                    "The note you were writing will be lost.", "Discard", "Keep editing");
            // The user chose to keep editing, so the covering action must not go ahead.
            if (keepEditing) return false;
            Dismiss();
            return true;
        }
        catch (Exception ex)
        {
            WebLog.Failed("dialog confirm", ex);      // a fault keeps the page: losing a screen is the worse error
            return false;
        }
    }

    async Task CloseAskingAsync()
    {
        // Cancel, Escape and the frame can all fire together; only one discard question may be
        // open at a time.
        if (_askingToClose) return;
        _askingToClose = true;
        try
        {
            if (_page is { } page && !await page.ConfirmLeavingAsync()) return;
            Dismiss();
        }
        catch (Exception ex)
        {
            WebLog.Failed("dialog cancel", ex);
        }
        finally
        {
            _askingToClose = false;
        }
    }

    static string TitleFor(ModalKind kind) => kind switch
    {
        ModalKind.Capture => "New note",
        ModalKind.Folder => "Folder",
        _ => "Ralviria",
    };

    // An owned window above the owner: XAML's own `Owner` does not exist, and an unowned window can sit
    // behind the app it relates to. The style swap does not disable the owner by itself — only `IsModal` does.
    void MakeModal(Window dialog)
    {
        var owner = _window.Window;
        var ownerHwnd = WinRT.Interop.WindowNative.GetWindowHandle(owner);
        // OwnerIndex (-8) is the GWLP_HWNDPARENT slot, so this sets the dialog's owner window,
        // which keeps it above the main window; it must precede IsModal, which needs an owner.
        SetWindowLongPtr(WinRT.Interop.WindowNative.GetWindowHandle(dialog), OwnerIndex, ownerHwnd);

        var presenter = OverlappedPresenter.CreateForDialog();
        presenter.IsMinimizable = false;
        presenter.IsMaximizable = false;
        presenter.IsResizable = true;
        dialog.AppWindow.SetPresenter(presenter);

        AppIcon.Apply(dialog.AppWindow);        // AppWindow is settable only before the window activates

        try { presenter.IsModal = true; }
        catch (Exception ex) when (ex is COMException or InvalidOperationException or ArgumentException) { /* unowned or no longer active: stays a floating dialog */ }

        // DialogWidth and DialogHeight are in effective pixels; AppWindow sizes are physical, so
        // scale by the main window's DPI factor, or 1 before it has a XamlRoot.
        var scale = _window.XamlRoot?.RasterizationScale ?? 1;
        var width = (int)(DialogWidth * scale);
        var height = (int)(DialogHeight * scale);
        var ownerPos = owner.AppWindow.Position;
        var ownerSize = owner.AppWindow.Size;
        // Clamp to the owner's size less a 40-pixel margin, but never below 480×400: at scale 1.5
        // the 760 width becomes 1140, and an owner 900 wide limits it to 860.
        width = Math.Min(width, Math.Max(480, ownerSize.Width - 40));
        height = Math.Min(height, Math.Max(400, ownerSize.Height - 40));
        // Centre on the owner in physical pixels; a dialog larger than the owner gets a negative
        // offset and overhangs both edges equally.
        dialog.AppWindow.MoveAndResize(new RectInt32(
            ownerPos.X + (ownerSize.Width - width) / 2,
            ownerPos.Y + (ownerSize.Height - height) / 2,
            width, height));
    }
}
