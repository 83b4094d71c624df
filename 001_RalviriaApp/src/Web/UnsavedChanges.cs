using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ralviria.App.Contracts;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace Ralviria.App.Web;

/// <summary>
/// Guards a window against closing when a page inside it has unsaved work. There is one guard
/// per window, shared by every page registered with it.
/// </summary>
public sealed class UnsavedChanges
{
    /// <summary>
    /// Keyed weakly by Window, so the table never keeps a closed window or its guard alive.
    /// </summary>
    private static readonly ConditionalWeakTable<Window, UnsavedChanges> Guards = new();

    private readonly IAppWindow _window;
    private readonly List<WebPageScreen> _pages = [];
    private bool _confirmed;
    private bool _asking;

    private UnsavedChanges(IAppWindow window)
    {
        _window = window;
        // For creates at most one guard per window, so this handler is attached only once.
        window.Window.AppWindow.Closing += Closing;
    }

    public static UnsavedChanges For(IAppWindow window) => Guards.GetValue(window.Window, _ => new UnsavedChanges(window));

    public void Register(WebPageScreen page)
    {
        // A page registered twice is still asked only once.
        if (!_pages.Contains(page))
        {
            _pages.Add(page);
        }
    }

    public void Unregister(WebPageScreen page) => _pages.Remove(page);

    private void Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        WebLog.Guard("closing", () =>
        {
            // The Close that AskAsync issues after confirmation passes through here.
            if (_confirmed || _window.IsClosed)
            {
                return;
            }
            // Note panes are asked first. The list is a snapshot, so registrations during the ask
            // do not change it.
            List<WebPageScreen> candidates = _pages.Where(page => page.MayHoldEdits).OrderBy(page => page.Role == WebPageRole.NotePane ? 0 : 1).ToList();
            // Nothing to ask about and no dialog open in the window — close as normal.
            if (candidates.Count == 0 && !_window.Modals.IsPresenting)
            {
                return;
            }
            // Close requests are cancelled while a prompt is running, without starting a second
            // one.
            args.Cancel = true;
            if (!_asking)
            {
                _ = AskAsync(candidates);
            }
        });
    }

    private async Task AskAsync(IReadOnlyList<WebPageScreen> candidates)
    {
        _asking = true;
        try
        {
            // Settle any dialog already open in the window first.
            if (!await _window.Modals.ConfirmLeavingAsync())
            {
                // Declining leaves _confirmed false, so the next close asks again.
                return;
            }

            foreach (WebPageScreen page in candidates)
            {
                if (!await page.ConfirmLeavingAsync())
                {
                    return;
                }
            }
            _confirmed = true;
            if (!_window.IsClosed)
            {
                _window.Close();
            }
        }
        catch (Exception exception)
        {
            // A failure leaves the window open.
            WebLog.Failed("close guard", exception);
        }
        finally
        {
            _asking = false;
        }
    }
}
