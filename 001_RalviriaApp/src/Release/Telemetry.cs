using System.Text;
using Ralviria.App.Contracts;
using Ralviria.Core.Diagnostics;

namespace Ralviria.App.Release;

/// <summary>
/// Crash and failure reports. No report service is set up, so each report is written as a text
/// file in the app's folder on this machine, scrubbed of private URLs, file names and the user
/// name by <see cref="ReportScrubber"/> first.
/// </summary>
public static class Telemetry
{
    /// <summary>
    /// Null until <see cref="Start"/>, so a process that never goes on to run the app reports
    /// nothing.
    /// </summary>
    private static string? _folder;
    private static Exception? _lastCrash;

    /// <summary>
    /// Turns reporting on. Called once, in the instance that goes on to run the app; crashes off
    /// the UI thread are caught here, those on it through the app's own handler.
    /// </summary>
    public static void Start()
    {
        _folder = Path.Combine(AppPaths.ForCurrentUser().Root, "Reports");
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception error)
            {
                CaptureUnhandled(error);
            }
        };
    }

    /// <summary>
    /// Records a crash. It leaves the exception unhandled, so the app still ends.
    /// </summary>
    public static void CaptureUnhandled(Exception error)
    {
        // The same crash may reach both the app's handler and the domain's; it is written once.
        if (ReferenceEquals(Interlocked.Exchange(ref _lastCrash, error), error))
        {
            return;
        }
        Write(error, "crash");
    }

    /// <summary>
    /// Records a failure the app recovered from, under the name of what failed
    /// (for example <c>update.check_failed</c>).
    /// </summary>
    public static void CaptureHandled(Exception error, string eventName) => Write(error, eventName);

    private static void Write(Exception error, string eventName)
    {
        if (_folder is not { } folder)
        {
            return;
        }
        try
        {
            var user = Environment.UserName;
            var report = new StringBuilder()
                .AppendLine($"event: {eventName}")
                .AppendLine($"time: {DateTimeOffset.UtcNow:O}")
                .AppendLine($"version: {BuildInfo.Version}")
                .AppendLine($"os: {Environment.OSVersion.VersionString}")
                .AppendLine($"app: {ReportScrubber.ModulePath(Environment.ProcessPath, user)}")
                .AppendLine()
                // The exception's text carries the type, message, inner exceptions and stack.
                .AppendLine(ReportScrubber.Text(error.ToString(), user))
                .ToString();
            Directory.CreateDirectory(folder);
            // The random part keeps two reports in the same millisecond apart.
            var name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid().ToString("N")[..6]}-{eventName}.txt";
            File.WriteAllText(Path.Combine(folder, name), report);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // A report that cannot be written is lost; reporting must never be what fails the app.
        }
    }
}
