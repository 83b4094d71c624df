using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ralviria.App.Contracts;
using Ralviria.Core.Api;
using Microsoft.UI.Dispatching;
using Microsoft.Web.WebView2.Core;
using WinRT.Interop;

namespace Ralviria.App.Web;

/// <summary>
/// Reads the signed-in session's cookies out of the shared WebViews' own cookie managers — the
/// same vault the product session is stored in — so the native client and the web pages cannot
/// disagree about who is signed in.
/// </summary>
/// <remarks>
/// The windows' own views are asked first, in the order they were attached. With no window view
/// attached, one hidden view made on the shared environment answers instead.
/// </remarks>
public sealed class WebViewCookieProvider(DispatcherQueue queue, WebSession session, IAppServices services) : ICookieProvider
{
    /// <summary>How long one view may take to answer before the read falls through to the next.</summary>
    private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(2);

    private readonly DispatcherQueue _queue = queue;
    private readonly WebSession _session = session;
    private readonly IAppServices _services = services;
    private CoreWebView2Controller? _hidden;
    private readonly List<CoreWebView2> _live = [];

    /// <summary>Registers a window's web view, so the session's own pages answer first of all.</summary>
    public void Attach(CoreWebView2 core)
    {
        // A view is listed once even if attached twice.
        if (!_live.Contains(core)) _live.Add(core);
    }

    public void Detach(CoreWebView2 core) => _live.Remove(core);

    /// <summary>Forgets every managed view: their environment is gone, and asking one would fail.
    /// With <paramref name="keepWindowViews"/> only the hidden view goes, as when its window
    /// closed while the environment lives on.</summary>
    public void Reset(bool keepWindowViews = false)
    {
        // Every window view is dropped too, since all of them shared the environment that ended.
        if (!keepWindowViews) _live.Clear();
        var hidden = _hidden;
        _hidden = null;
        try
        {
            // Read and cleared before Close, so a failure while closing still leaves no hidden
            // view behind.
            hidden?.Close();
        }
        catch (Exception error) when (error is InvalidOperationException or COMException)
        {
            // Already unusable: dropping the reference is all that is left.
        }
    }

    public Task<IReadOnlyList<SessionCookie>> GetCookiesAsync(Uri url, CancellationToken cancellationToken = default)
    {
        // WebView2 objects must be used on the thread that made them, so only the dispatcher
        // thread reads directly.
        if (_queue.HasThreadAccess) return ReadAsync(url);

        // Off the dispatcher's thread, the read is marshalled to it.
        var answer = new TaskCompletionSource<IReadOnlyList<SessionCookie>>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Cancellation only ends the wait; the queued read still runs and its result is dropped.
        var registration = cancellationToken.Register(() => answer.TrySetCanceled(cancellationToken));
        if (!_queue.TryEnqueue(async () =>
            {
                try
                {
                    answer.TrySetResult(await ReadAsync(url));
                }
                catch (Exception error)
                {
                    answer.TrySetException(error);
                }
                finally
                {
                    registration.Dispose();
                }
            }))
        {
            // The queue refuses work only when it is shutting down; the registration is not
            // disposed on this path.
            answer.TrySetException(new HttpRequestException(
                "The app is closing; the session could not be read."));
        }
        return answer.Task;
    }

    /// <summary>At most three attempts, each on a view not asked before.</summary>
    private async Task<IReadOnlyList<SessionCookie>> ReadAsync(Uri url)
    {
        var asked = new List<CoreWebView2>();
        // Three attempts at most, even when more views are attached.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            var core = await LiveViewAsync(asked);
            if (core is null) break;
            asked.Add(core);
            try
            {
                var cookies = await core.CookieManager
                    .GetCookiesAsync(url.AbsoluteUri)
                    .AsTask()
                    .WaitAsync(ReadTimeout);
                // Copied into plain values so the result does not hold WebView2 objects after the
                // read.
                return cookies.Select(cookie =>
                    new SessionCookie(cookie.Name, cookie.Value, cookie.Domain, cookie.Path)).ToList();
            }
            catch (TimeoutException)
            {
                // This view would not answer in time; the next one still might.
            }
            catch (Exception error) when (error is InvalidOperationException or COMException)
            {
                // Its environment went away between the check and the call: stop offering it.
                _live.Remove(core);
                // A failed hidden view is closed and forgotten, so the next read makes a new one.
                if (_hidden?.CoreWebView2 == core) Reset();
            }
        }
        // An empty list would read as "signed out" to every caller: none is invented here.
        throw new HttpRequestException("No web view could read the session's cookies.");
    }

    /// <summary>A view not asked yet: a window's own first, the hidden view otherwise, made on
    /// the first open window when needed. <c>null</c> when there is none to ask.</summary>
    private async Task<CoreWebView2?> LiveViewAsync(List<CoreWebView2> asked)
    {
        foreach (var core in _live)
        {
            if (!asked.Contains(core)) return core;
        }
        // When window views exist but all were asked, the hidden view is not used.
        if (_live.Count > 0) return null;

        var existing = _hidden;
        // The hidden view is asked only once per read.
        if (existing is not null) return asked.Contains(existing.CoreWebView2) ? null : existing.CoreWebView2;

        // The hidden view needs a window handle as its parent; with no open window there is no
        // view to ask.
        if (_services.Windows?.All.FirstOrDefault(candidate => !candidate.IsClosed) is not { } window) return null;
        try
        {
            var handle = WindowNative.GetWindowHandle(window.Window);
            var environment = await _session.EnvironmentAsync();
            // The window handle is widened through nuint into the ulong that the reference API
            // takes.
            var controller = await environment.CreateCoreWebView2ControllerAsync(
                CoreWebView2ControllerWindowReference.CreateFromWindowHandle((ulong)(nuint)handle));

            // Never shown; closed at once if its window went away meanwhile, and dropped when
            // the window closes.
            controller.IsVisible = false;
            // The awaits above can outlast the window; a view made on a closed window is not kept,
            // nor a second one when another read made the hidden view meanwhile: that one answers.
            if (window.IsClosed || _hidden is not null)
            {
                controller.Close();
                return window.IsClosed ? null : _hidden!.CoreWebView2;
            }
            _hidden = controller;
            window.Closed += (_, _) =>
            {
                // Only the controller made for this window is reset; a newer hidden view stays.
                if (_hidden != controller) return;
                Reset(keepWindowViews: true);
            };
            return controller.CoreWebView2;
        }
        catch (Exception error) when (error is InvalidOperationException or COMException or ArgumentException)
        {
            // Its environment ended between the check and the creation.
            return null;
        }
    }
}
