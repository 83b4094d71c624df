using System.Runtime.InteropServices;
using Ralviria.App.Contracts;
using Velopack;
using Velopack.Locators;

namespace Ralviria.App.Release;

/// <summary>
/// Keeps the installed app current: it asks the hosted feed whether a newer Ralviria exists,
/// downloads it in the background, and offers a restart once it is ready.
/// </summary>
public static class Updater
{
    /// <summary>
    /// The hosted Windows update feed.
    /// </summary>
    public const string FeedUrl = "https://ralviria.com/download/windows/feed";

    /// <summary>
    /// The name of the environment variable for a feed override.
    /// </summary>
    public const string FeedOverrideVariable = "RALVIRIA_UPDATE_URL";

    private static readonly TimeSpan FirstCheckDelay = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(4);

    private static IAppServices? _services;
    private static UpdateManager? _manager;
    private static VelopackAsset? _ready;
    private static Task<VelopackAsset?>? _inFlight;
    private static bool _restarting;

    /// <summary>
    /// Raised once a new version has been downloaded, whether or not a window was open to
    /// announce it.
    /// </summary>
    public static event EventHandler? UpdateReady;

    /// <summary>
    /// Whether a downloaded update is waiting on a restart.
    /// </summary>
    public static bool IsUpdateReady => _ready is not null;

    /// <summary>
    /// The version waiting on a restart, when there is one.
    /// </summary>
    public static string? ReadyVersion => _ready?.Version.ToString();

    /// <summary>
    /// What Velopack runs once the installer has finished laying the app down. It registers the
    /// link protocol unless this is a portable copy.
    /// </summary>
    /// <param name="version">The version that was just installed.</param>
    public static void Installed(SemanticVersion version)
    {
        // A portable copy passes false, which the name suggests clears any handler rather than
        // adding one.
        ProtocolRegistration.Ensure(registered: !IsPortableCopy());
    }

    /// <summary>
    /// What Velopack runs when the app is removed. It removes the protocol registration of this
    /// install folder and deletes the app's data folder.
    /// </summary>
    /// <param name="version">The version being uninstalled.</param>
    public static void Uninstalling(SemanticVersion version)
    {
        try
        {
            // Remove only the registration that is pinned to this install folder, and only when
            // one is active.
            if (VelopackLocator.IsCurrentSet)
            {
                var root = VelopackLocator.Current.RootAppDir;
                if (!string.IsNullOrEmpty(root))
                {
                    ProtocolRegistration.Remove(root);
                }
            }
        }
        catch (Exception)
        {
            // The package is on its way out either way; a registration that survives is a dead
            // link, not data.
        }

        // Runs after the registration step whether or not that succeeded.
        DataFolder.DeleteForUninstall();
    }

    /// <summary>
    /// Runs before the single-instance check.
    ///
    /// A launch that lands while an update is waiting hands the update off instead: the process
    /// applies it and restarts into the fresh version.
    /// </summary>
    /// <param name="args">The process arguments, carried across the restart.</param>
    /// <returns><c>false</c> when this process is handing off to the installed version or the
    /// WebView2 Runtime is missing; otherwise <c>true</c>.</returns>
    public static bool Startup(string[] args)
    {
        // This runs before anything else at launch so the handoff happens before the app takes its
        // single-instance lock or opens windows.
        if (ApplyWaitingUpdate(args))
        {
            return false;
        }

        // Only the installed copy gets a handler, and never a portable one.
        ProtocolRegistration.Ensure(registered: IsInstalledCopy() && !IsPortableCopy());

        return WebViewRuntime.EnsureAvailable();
    }

    /// <summary>
    /// Applies a downloaded update, or returns <c>false</c> so the launch carries on.
    /// <c>WaitExitThenApplyUpdates</c> hands off to a process that waits for this one to be gone,
    /// applies, and relaunches. It is given the same arguments, so the launch that triggered this
    /// is not lost.
    /// </summary>
    private static bool ApplyWaitingUpdate(string[] args)
    {
        try
        {
            var manager = Manager();
            var pending = manager?.UpdatePendingRestart;
            if (pending is null || manager is null)
            {
                return false;
            }

            // Unlike RestartToUpdate, the launch arguments are passed on, so a link that started
            // this process reaches the new version.
            manager.WaitExitThenApplyUpdates(pending, silent: false, restartArgs: args);
            return true;
        }
        catch (Exception)
        {
            // Any failure lets the current version launch normally rather than blocking startup.
            return false;
        }
    }

    /// <summary>
    /// Schedules the quiet background check if this build has an update manager.
    /// Called once every service is up; the goal is to have the next version already on disk before
    /// someone asks for it.
    /// </summary>
    /// <param name="services">The window's dependencies, kept for the scheduler and re-announcing.</param>
    public static void StartBackgroundChecks(IAppServices services)
    {
        _services = services;

        if (Manager() is not null)
        {
            services.Scheduler.Schedule(FirstCheckDelay, BackgroundCheck);
        }
    }

    /// <summary>
    /// The "Check for Updates…" menu item.
    /// </summary>
    public static async Task CheckNowAsync(IAppWindow window)
    {
        try
        {
            // The menu can be used before background checks start, so the window's services are
            // kept for RestartToUpdate.
            _services ??= window.Services;

            if (IsUpdateReady)
            {
                OfferRestart(window);
                return;
            }

            var manager = Manager();
            if (manager is null)
            {
                window.Toasts.Show(
                    string.IsNullOrEmpty(Feed())
                        ? "Updates are not set up in this build."
                        : "Updates work in an installed copy of Ralviria, not in this one.");
                return;
            }

            window.Toasts.Show("Checking for updates…");

            var release = await CheckAndDownloadAsync(manager);
            if (release is null)
            {
                window.Toasts.Show($"Ralviria {BuildInfo.Version} is the newest version.");
                return;
            }

            Ready(release, window);
        }
        catch (Exception error)
        {
            Telemetry.CaptureHandled(error, "update.check_failed");
            window.Toasts.Show("Could not check for updates. Try again later.", ToastKind.Alert);
        }
    }

    /// <summary>
    /// Async void, as a scheduler callback with no caller to observe it; every exception must be
    /// caught inside or it would take down the process.
    /// </summary>
    private static async void BackgroundCheck()
    {
        try
        {
            var manager = Manager();
            // Once an update is waiting, checks stop downloading, but the finally block still
            // reschedules.
            if (manager is null || IsUpdateReady)
            {
                return;
            }

            var release = await CheckAndDownloadAsync(manager);
            if (release is not null)
            {
                Ready(release, _services?.Windows.Active);
            }
        }
        catch (Exception error) when (IsOffline(error))
        {
            // Routine; the next check tries again, and nothing is lost.
        }
        catch (Exception error)
        {
            Telemetry.CaptureHandled(error, "update.background_failed");
        }
        finally
        {
            try
            {
                // Rescheduling sits in finally so every outcome, including a failed or skipped
                // check, keeps the four-hour cycle alive; a throw from Schedule is caught here
                // because nothing awaits this async void.
                _services?.Scheduler.Schedule(CheckInterval, BackgroundCheck);
            }
            catch (Exception error)
            {
                Telemetry.CaptureHandled(error, "update.schedule_failed");
            }
        }
    }

    /// <summary>
    /// One check at a time: a manual check that lands while the background one is mid-download
    /// joins it instead of downloading the same package twice.
    /// </summary>
    private static Task<VelopackAsset?> CheckAndDownloadAsync(UpdateManager manager)
    {
        // Only an unfinished task is joined; a completed or faulted one is replaced, so a failed
        // check never sticks for later callers.
        var existing = _inFlight;
        if (existing is { IsCompleted: false })
        {
            return existing;
        }

        // The field is assigned before the await inside runs, so a second caller arriving during
        // the check sees this task and joins it.
        return _inFlight = CheckAndDownload();

        async Task<VelopackAsset?> CheckAndDownload()
        {
            var update = await manager.CheckForUpdatesAsync();
            if (update is null)
            {
                return null;
            }

            // The window only shows a finished download, so no progress callback is passed.
            await manager.DownloadUpdatesAsync(update);
            return update.TargetFullRelease;
        }
    }

    /// <summary>
    /// Restarts into the downloaded version, once the windows have agreed to quit.
    /// </summary>
    public static async void RestartToUpdate()
    {
        // Guards a second click on the toast while a restart is under way, and the case where
        // background checks were never started and no services are known.
        if (_restarting || _ready is not { } ready || _services is not { } services)
        {
            return;
        }

        _restarting = true;
        try
        {
            var manager = Manager();
            if (manager is null)
            {
                return;
            }

            // The windows may refuse to quit, for example on unsaved work; the ready release stays
            // recorded, so the next launch applies it in Startup.
            if (!await services.Windows.PrepareToQuitAsync())
            {
                return; // The update waits for the next launch.
            }

            // Start the installer before the app quits, so the PID to wait on still exists.
            // No arguments are passed along.
            manager.WaitExitThenApplyUpdates(ready, silent: false);
            await services.Windows.QuitAsync(alreadyConfirmed: true);
        }
        catch (Exception error)
        {
            Telemetry.CaptureHandled(error, "update.restart_failed");
            services.Windows.Active?.Toasts.Show(
                "Could not restart into the update. It installs the next time Ralviria starts.",
                ToastKind.Alert);
        }
        finally
        {
            // Cleared on every path, so a refused or failed restart can be retried from the toast.
            _restarting = false;
        }
    }

    /// <summary>
    /// Records the downloaded release, raises <see cref="UpdateReady"/>, and then offers the
    /// restart on the given window, if there is one.
    /// </summary>
    private static void Ready(VelopackAsset release, IAppWindow? window)
    {
        // Recorded before the event fires, so handlers already see IsUpdateReady and ReadyVersion
        // set.
        _ready = release;

        UpdateReady?.Invoke(null, EventArgs.Empty);

        if (window is not null)
        {
            OfferRestart(window);
        }
    }

    private static void OfferRestart(IAppWindow window)
    {
        window.Toasts.Show(
            $"Ralviria {ReadyVersion} is ready. It installs when you restart.",
            action: new ToastAction("Restart to Update", () =>
            {
                RestartToUpdate();
                return Task.CompletedTask;
            }));
    }

    /// <summary>
    /// The update manager, or <c>null</c> when updates do not apply: no configured update URL, or
    /// a copy of Ralviria that was not installed by the setup package.
    ///
    /// A copy that is not installed must say so here rather than fail later with an exception
    /// from inside Velopack.
    /// </summary>
    private static UpdateManager? Manager()
    {
        // Only a working, installed manager is cached; a null result is recomputed on every call.
        if (_manager is not null)
        {
            return _manager;
        }

        var url = Feed();
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }

        try
        {
            var manager = new UpdateManager(url);
            // A copy not laid down by the setup package gets null here instead of an exception
            // from Velopack later.
            if (!manager.IsInstalled)
            {
                return null;
            }

            return _manager = manager;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Where this build looks for updates: the feed named by <see cref="FeedOverrideVariable"/> when
    /// it is set, else <see cref="FeedUrl"/>, and only when it is an HTTPS URL. Otherwise an empty
    /// string.
    /// </summary>
    private static string Feed()
    {
        var feed = Environment.GetEnvironmentVariable(FeedOverrideVariable);
        if (string.IsNullOrEmpty(feed))
        {
            feed = FeedUrl;
        }

        if (!feed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return "";
        }

        return feed;
    }

    /// <summary>
    /// Whether this copy was installed by the setup package.
    /// </summary>
    private static bool IsInstalledCopy()
    {
        try
        {
            return VelopackLocator.IsCurrentSet && VelopackLocator.Current.CurrentlyInstalledVersion is not null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Whether this copy is a portable one, which runs from where it sits.
    /// </summary>
    private static bool IsPortableCopy()
    {
        try
        {
            return VelopackLocator.IsCurrentSet && VelopackLocator.Current.IsPortable;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool IsOffline(Exception error)
    {
        if (error is HttpRequestException or TaskCanceledException or TimeoutException)
        {
            return true;
        }

        // An aggregate counts as offline only when every inner failure does; an empty aggregate
        // also counts, since All is true on an empty set.
        return error is AggregateException aggregate
               && aggregate.InnerExceptions.All(IsOffline);
    }

    /// <summary>
    /// The data folder the uninstaller deletes.
    /// </summary>
    /// <remarks>
    /// Two checks stand between a bad path and the delete: the path taken from
    /// <see cref="AppPaths"/> must match the one computed from <c>%LOCALAPPDATA%</c> on its own,
    /// and the folder must exist.
    /// </remarks>
    private static class DataFolder
    {
        public static void DeleteForUninstall()
        {
            try
            {
                var localAppData = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify);
                // DoNotVerify may return a path that does not exist; a relative or empty one would
                // make the combined path resolve against the working directory.
                if (string.IsNullOrWhiteSpace(localAppData) || !Path.IsPathFullyQualified(localAppData))
                {
                    return;
                }

                var expected = Path.GetFullPath(Path.Combine(localAppData, "Ralviria"));

                var paths = AppPaths.ForCurrentUser();

                // The configured location and the one under LOCALAPPDATA must be the same place.
                var chosen = Path.GetFullPath(paths.Root);
                // Deletion needs both paths to agree; a misconfigured or redirected root leaves
                // everything in place.
                if (!string.Equals(expected, chosen, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (!Directory.Exists(chosen))
                {
                    return;
                }

                Delete(new DirectoryInfo(chosen));
            }
            catch (Exception)
            {
                // Uninstall has nowhere to report this to, and the package is already going.
            }
        }

        /// <summary>
        /// Deletes the tree without following reparse points.
        /// </summary>
        private static void Delete(DirectoryInfo folder)
        {
            // Checked before enumerating, so a junction inside the tree never leads the delete
            // outside it.
            if (folder.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                // Only the link is removed, never what it points at.
                folder.Delete(recursive: false);
                return;
            }

            foreach (var entry in folder.EnumerateFileSystemInfos())
            {
                try
                {
                    if (entry is DirectoryInfo subfolder)
                    {
                        Delete(subfolder);
                        continue;
                    }

                    // Read-only is what stops a plain delete.
                    entry.Attributes = FileAttributes.Normal;
                    entry.Delete();
                }
                catch (Exception error) when (error is IOException or UnauthorizedAccessException or COMException)
                {
                    // A locked file does not stop the rest of the tree from being removed.
                }
            }

            // Fails when a locked entry survived; that exception goes up to the caller, whose
            // catch ends the walk quietly.
            folder.Delete(recursive: false);
        }
    }
}
