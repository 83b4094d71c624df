using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;

namespace Ralviria.App.Release;

/// <summary>
/// Presence of the Microsoft Edge WebView2 Runtime for this process.
///
/// When it is missing, the user is offered Microsoft's installer before the app goes on.
/// </summary>
[SuppressMessage(
    "Design",
    "CA1031:Do not catch general exception types",
    Justification = "CoreWebView2Environment.GetAvailableBrowserVersionString has no non-throwing alternative; only the documented failures are caught.")]
internal static class WebViewRuntime
{
    /// <summary>
    /// Microsoft's online installer.
    /// </summary>
    public const string BootstrapperUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

    private const uint MB_OK = 0x00000000;
    private const uint MB_YESNO = 0x00000004;
    private const uint MB_ICONWARNING = 0x00000030;
    private const uint MB_ICONINFORMATION = 0x00000040;
    private const int IDYES = 6;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "MessageBoxW")]
    private static extern int MessageBoxW(nint owner, string text, string caption, uint type);

    /// <summary>
    /// Whether a WebView2 Runtime can be found for this process.
    /// </summary>
    /// <returns><c>false</c> when no runtime version is reported.</returns>
    public static bool IsInstalled()
    {
        try
        {
            // An empty or null version string counts as absent, the same as a thrown error.
            return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
        }
        catch (Exception error) when (error is COMException or DllNotFoundException or FileNotFoundException)
        {
            // No runtime at all. A machine with nothing installed throws rather than returning
            // null, and that must not crash the app before it can tell the user what is wrong.
            return false;
        }
    }

    /// <summary>
    /// Checks for the runtime and, when it is missing, offers to open Microsoft's installer.
    /// </summary>
    /// <returns><c>false</c> when the runtime is missing.</returns>
    public static bool EnsureAvailable()
    {
        if (IsInstalled())
        {
            return true;
        }

        if (MessageBox(
                "Ralviria needs the Microsoft Edge WebView2 Runtime, which is not on this PC.\n\n" +
                "Download Microsoft's installer now? Your browser downloads it; run it, then open Ralviria again.",
                MB_YESNO | MB_ICONINFORMATION) != IDYES)
        {
            return false;
        }

        try
        {
            // The shell opens the URL in the default browser; the returned process is only
            // disposed, never waited on.
            Process.Start(new ProcessStartInfo(BootstrapperUrl) { UseShellExecute = true })?.Dispose();
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // No browser registered, or it could not be launched, so say so and let the caller
            // give up.
            MessageBox(
                "No browser could be opened. Download the WebView2 Evergreen Runtime from Microsoft, install it, then open Ralviria again.",
                MB_OK | MB_ICONWARNING);
        }

        // False even after the installer opens, because this process cannot use a runtime
        // installed after it started.
        return false;
    }

    /// <summary>
    /// A zero owner leaves the box without a parent window; it runs before any window exists.
    /// </summary>
    private static int MessageBox(string text, uint type) => MessageBoxW(IntPtr.Zero, text, "Ralviria", type);
}
