using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Windows.Graphics;
using WinRT.Interop;
using Ralviria.App.Contracts;
using Ralviria.Core.Restoration;
using Ralviria.Core.Routing;

namespace Ralviria.App.Shell;

/// <summary>
/// Owns the app's top-level windows: one main window plus any note windows, each a
/// <see cref="MainWindow"/>. Restores them from <see cref="AppPaths.WindowsFile"/> at launch and
/// writes their placement back as they open, move, change and close, and at quit.
/// </summary>
public sealed class WindowManager : IWindowManager
{
    /// <summary>
    /// Moves and resizes come in bursts; the file is written once the burst has settled.
    /// </summary>
    private static readonly TimeSpan SaveDelay = TimeSpan.FromMilliseconds(500);

    private readonly IAppServices _services;
    /// <summary>In the order they were opened, which is the order the file keeps.</summary>
    private readonly List<MainWindow> _windows = [];
    private MainWindow? _active;
    private IDisposable? _pendingSave;
    private bool _quitting;
    /// <summary>Set when the foreground left the app's windows, so the next activation is a return.</summary>
    private bool _away;

    /// <summary>GetAncestor's flag for the window that owns a dialog, or the window itself.</summary>
    private const uint RootOwner = 3;

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern nint GetAncestor(nint window, uint flags);

    public WindowManager(IAppServices services) => _services = services;

    public IReadOnlyList<IAppWindow> All => _windows.ToList<IAppWindow>();

    public IAppWindow Active => _active ?? LastMainWindow ?? _windows.FirstOrDefault()!;

    /// <summary>The newest main window still open, or null when only note windows are left.</summary>
    public MainWindow? LastMainWindow => _windows.LastOrDefault(window => !window.IsNoteWindow && !window.IsClosed);

    public IAppWindow OpenMainWindow(WindowState? state = null)
    {
        // A fresh window is put down and to the right of the one it was opened from; a restored
        // one goes back to its saved bounds.
        var window = Open(state, noteWindow: false, state is null ? CascadeFrom() : null);
        WindowsChanged();
        return window;
    }

    public IAppWindow OpenNoteWindow(Uri note)
    {
        // The note travels as the window's saved note, which the window holds until sign-in.
        var window = Open(new WindowState { Kind = "note", OpenNote = note.AbsoluteUri }, noteWindow: true, CascadeFrom());
        WindowsChanged();
        return window;
    }

    public void RestoreOrOpen()
    {
        string? json = null;
        try
        {
            if (File.Exists(_services.Paths.WindowsFile))
            {
                json = File.ReadAllText(_services.Paths.WindowsFile);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unreadable file restores nothing; the main window opens alone.
        }
        foreach (var state in WindowSet.FromJson(json, _services.Server).Windows)
        {
            Open(state, state.IsNoteWindow, cascadeFrom: null);
        }
        if (_windows.Count == 0)
        {
            Open(null, noteWindow: false, cascadeFrom: null);
        }
        WindowsChanged();
    }

    public void SaveState()
    {
        _pendingSave?.Dispose();
        _pendingSave = null;
        var set = new WindowSet { Windows = _windows.Select(window => window.CaptureState()).ToList() };
        var path = _services.Paths.WindowsFile;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, set.ToJson());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Unwritable storage keeps the windows as they are; the next save tries again.
        }
    }

    public void Activate(Uri url)
    {
        var main = LastMainWindow ?? (MainWindow)OpenMainWindow();
        main.Activate();
        // Before sign-in the window holds the link and lands on it once someone is signed in.
        if (main.IsSignedIn)
        {
            main.Navigator.Route(url, VisitSource.App);
        }
        else
        {
            main.Hold(url);
        }
    }

    public async Task<bool> PrepareToQuitAsync()
    {
        // Each window asks in turn; the first refusal stops the quit with that window in front.
        foreach (var window in _windows.ToList())
        {
            if (!await window.ConfirmLeavingAsync())
            {
                return false;
            }
        }
        return true;
    }

    public async Task QuitAsync(bool alreadyConfirmed = false)
    {
        if (_quitting || (!alreadyConfirmed && !await PrepareToQuitAsync()))
        {
            return;
        }
        // Saved while every window is still open, so closing them one by one below does not
        // shrink the set the next launch restores.
        SaveState();
        _quitting = true;
        foreach (var window in _windows.ToList())
        {
            window.Close();
        }
        Application.Current.Exit();
    }

    /// <summary>
    /// The handle of the app's window in the foreground, or of the one that owns the dialog in the
    /// foreground; 0 when the foreground belongs to something else. The share sheet is anchored
    /// to it.
    /// </summary>
    public nint CurrentForegroundHandle()
    {
        var foreground = GetAncestor(GetForegroundWindow(), RootOwner);
        return _windows.Any(window => !window.IsClosed && WindowNative.GetWindowHandle(window.Window) == foreground) ? foreground : 0;
    }

    private MainWindow Open(WindowState? state, bool noteWindow, PointInt32? cascadeFrom)
    {
        var window = new MainWindow(_services, state, noteWindow, cascadeFrom);
        _windows.Add(window);
        window.Window.Activated += (_, args) =>
        {
            if (args.WindowActivationState == WindowActivationState.Deactivated)
            {
                // Read once the switch has settled: the app is away only when the foreground is
                // none of its windows.
                window.Window.DispatcherQueue.TryEnqueue(() => _away |= CurrentForegroundHandle() == 0);
                return;
            }
            _active = window;
            if (_away)
            {
                _away = false;
                foreach (var each in _windows.ToList())
                {
                    each.ReturnedFromAway();
                }
            }
        };
        window.StateChanged += (_, _) => ScheduleSave();
        window.Closed += (_, _) => Closed(window);
        window.Activate();
        // Only a shown window can be maximized and keep its restored bounds underneath.
        window.ApplyRestoredPresenter();
        _active = window;
        return window;
    }

    private void Closed(MainWindow window)
    {
        if (_quitting)
        {
            return;
        }
        // The last window to go is kept in the file (its state is frozen at close), so the next
        // launch opens it where it was; the app ends with it.
        if (_windows.Count == 1)
        {
            SaveState();
            _windows.Remove(window);
            Application.Current.Exit();
            return;
        }
        _windows.Remove(window);
        if (_active == window)
        {
            _active = null;
        }
        WindowsChanged();
    }

    /// <summary>
    /// The set of windows changed: it is written out and every Window menu lists it again.
    /// </summary>
    private void WindowsChanged()
    {
        SaveState();
        foreach (var window in _windows.ToList())
        {
            window.WindowsChanged();
        }
    }

    private void ScheduleSave()
    {
        if (_quitting || _pendingSave is not null)
        {
            return;
        }
        // A title change also renames the window's entry in every Window menu.
        _pendingSave = _services.Scheduler.Schedule(SaveDelay, () =>
        {
            _pendingSave = null;
            WindowsChanged();
        });
    }

    private PointInt32? CascadeFrom() =>
        Active is { IsClosed: false } from ? from.Window.AppWindow.Position : null;
}
