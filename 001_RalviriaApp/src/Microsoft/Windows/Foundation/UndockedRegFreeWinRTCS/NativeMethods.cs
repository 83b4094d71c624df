/*
 * Binds the Windows App Runtime DLL's export that ensures the runtime is loaded; its int result is
 * the native call's status code.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
    // https://learn.microsoft.com/windows/windows-app-sdk/api/win32/microsoft.windows.system/windowsappruntime-ensureisloaded
    [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    internal static extern int WindowsAppRuntime_EnsureIsLoaded();
}
