using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core.WebShell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Ralviria.App.Web;

/// <summary>
/// The pane beside the notes list on a wide window: a page like the big one seen through
/// a narrow window, not a separate control. It does the same navigation itself; its page
/// owns a webview, so it is closed when the window closes rather than left to drift.
/// </summary>
public sealed class NotePane : INotePane
{
    private readonly IAppServices _services;
    private readonly IAppWindow _window;
    private readonly Grid _view;
    private readonly FrameworkElement _placeholder;
    private readonly TextBlock _placeholderText;
    /// <summary>
    /// Created on the first Show and reused for later notes; disposed only when the window closes.
    /// </summary>
    private WebPageScreen? _page;
    /// <summary>
    /// Null whenever the pane shows its placeholder; Page, Reload and GoBack all treat the pane as
    /// empty then.
    /// </summary>
    private Uri? _current;
    /// <summary>
    /// Bumped by every show and every clear. A prompt can resolve after a newer request
    /// has swapped the note underneath it; without the check the older keep-or-discard
    /// answer applies to the wrong note.
    /// </summary>
    private int _showing;

    public NotePane(IAppServices services, IAppWindow window)
    {
        _services = services;
        _window = window;
        _view = new Grid();
        _placeholder = _placeholderText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(24),
        };
        _view.Children.Add(_placeholder);
        Restyle();
        EventHandler themeChanged = (_, _) => WebLog.Guard("pane theme", Restyle);
        EventHandler signedOut = (_, _) => WebLog.Guard("pane sign-out", () =>
        {
            // Bumped so a prompt still waiting resolves as stale and does not restart the parked
            // page.
            _showing++;
            _page?.Park();
            Hide("Choose a note to read it here.");
        });
        services.Theme.Changed += themeChanged;
        services.Web.SignedOut += signedOut;
        window.Closed += (_, _) => WebLog.Guard("pane teardown", () =>
        {
            // Unsubscribed because the services outlive this window.
            _services.Theme.Changed -= themeChanged;
            _services.Web.SignedOut -= signedOut;
            // Bumped so any prompt still waiting resolves as stale and does not touch the disposed
            // page.
            _showing++;
            _page?.Dispose();
            _page = null;
            _current = null;
        });
        Clear("Choose a note to read it here.");
    }

    public FrameworkElement View => _view;

    public event EventHandler? TitleChanged;

    public event EventHandler? KeptEditing;

    public event EventHandler<Uri>? Navigated;

    public Uri? CurrentUrl => _current;

    public IWebPageScreen? Page => _current is null ? null : _page;

    public string? Title => Page?.Title;

    public void Show(Uri url)
    {
        _ = ShowAsync(url);
    }

    private async Task ShowAsync(Uri url)
    {
        try
        {
            // Taken before any await so a later Show or Clear can make this request stale while
            // the prompt is open.
            int ticket = ++_showing;
            WebPageScreen? page = _page;
            if (page is not null && _current is not null && page.MayHoldEdits)
            {
                // Asking for the note already open does nothing and raises no prompt.
                if (VisitPolicy.SamePage(url, page.Url))
                {
                    return;
                }
                if (!await page.ConfirmLeavingAsync())
                {
                    if (ticket == _showing && !_window.IsClosed)
                    {
                        KeptEditing?.Invoke(this, EventArgs.Empty);
                    }
                    return;
                }
            }
            // A newer request, or a closed window, makes this answer stale.
            if (ticket != _showing || _window.IsClosed)
            {
                return;
            }

            if (_page is null)
            {
                _page = new WebPageScreen(_services, _window, url, WebPageRole.NotePane);
                _page.Navigated += (_, moved) => WebLog.Guard("pane navigated", () =>
                {
                    // While the pane is hidden, its page's navigations are not the pane's.
                    if (_current is null)
                    {
                        return;
                    }
                    _current = moved;
                    Navigated?.Invoke(this, moved);
                });
                _page.Changed += (_, _) => TitleChanged?.Invoke(this, EventArgs.Empty);
                _view.Children.Add(_page.View);
            }
            else
            {
                // Restart reuses the existing webview instead of mounting a second one.
                _page.Restart(url);
            }
            _current = url;
            _page.View.Visibility = Visibility.Visible;
            _placeholder.Visibility = Visibility.Collapsed;
            // Raised here as well as by the page, so listeners learn the requested URL even before
            // the page reports its own navigation.
            Navigated?.Invoke(this, url);
        }
        catch (Exception ex)
        {
            WebLog.Failed("pane show", ex);
        }
    }

    public void Clear(string placeholder)
    {
        // Bumped even when no prompt is needed, which invalidates any Show still waiting on an
        // answer.
        int ticket = ++_showing;
        WebPageScreen? page = _page;
        if (page is not null && _current is not null && page.MayHoldEdits)
        {
            // The page stays mounted until the answer arrives: tearing its webview out
            // underneath a prompt would let it answer for a screen that is gone.
            _ = ClearAskingAsync(page, placeholder, ticket);
            return;
        }
        Hide(placeholder);
    }

    private async Task ClearAskingAsync(WebPageScreen page, string placeholder, int ticket)
    {
        try
        {
            if (!await page.ConfirmLeavingAsync())
            {
                if (ticket == _showing && !_window.IsClosed)
                {
                    KeptEditing?.Invoke(this, EventArgs.Empty);
                }
                return;
            }
            // Something newer asked, or the window is gone: either way this answer is stale
            // and must not blank a page that is now right.
            if (ticket != _showing || _window.IsClosed)
            {
                return;
            }
            // Parked only after a confirmed discard; the no-prompt path in Clear just hides.
            page.Park();
            Hide(placeholder);
        }
        catch (Exception ex)
        {
            WebLog.Failed("pane clear", ex);
        }
    }

    private void Hide(string placeholder)
    {
        _current = null;
        // Only hidden, not parked: the next note reuses it.
        if (_page is not null)
        {
            _page.View.Visibility = Visibility.Collapsed;
        }
        _placeholderText.Text = placeholder ?? "";
        // A null placeholder hides the text too, leaving the pane blank.
        _placeholder.Visibility = placeholder is null ? Visibility.Collapsed : Visibility.Visible;
    }

    public void Reload()
    {
        if (_current is not null)
        {
            _page?.Reload(true);
        }
    }

    public bool GoBack()
    {
        // Returns false while the pane is hidden, so Back falls through to whatever else handles
        // it.
        return _current is not null && _page is not null && _page.GoBack();
    }

    private void Restyle()
    {
        ElementTheme theme = _services.Theme.Current;
        _view.RequestedTheme = theme;
        _view.Background = Palette.Brush(PaletteColor.Background, theme);
        _placeholderText.Foreground = Palette.Brush(PaletteColor.Muted, theme);
    }
}
