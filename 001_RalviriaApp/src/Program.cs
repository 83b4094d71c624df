using System;
using System.Threading;
using Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;
using Ralviria.App.Release;
using Ralviria.App.Shell;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Velopack;
using WinRT;

namespace Ralviria.App;

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // First, before anything else — Velopack's own startup.
        VelopackApp.Build()
            .SetArgs(args)
            .SetAutoApplyOnStartup(false)
            .OnAfterInstallFastCallback(Updater.Installed)
            .OnAfterUpdateFastCallback(Updater.Installed)
            .OnBeforeUninstallFastCallback(Updater.Uninstalling)
            .Run();

        // Loads the Windows App Runtime before any of its types is used; without it nothing below
        // can run, so the start fails with its HRESULT.
        int loaded = NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        if (loaded < 0)
        {
            return loaded;
        }

        // Must come before any WinRT object is created, including those used by the
        // single-instance check.
        ComWrappersSupport.InitializeComWrappers();
        if (SingleInstance.RedirectToRunningInstance())
        {
            return 0;                          // we are a duplicate — the instance we handed off to owns the app now
        }
        if (!Updater.Startup(args))
        {
            return 0;                          // the updater ran and restarted into the new version
        }
        // Telemetry starts only in the instance that goes on to run the app.
        Telemetry.Start();

        Application.Start(_ =>
        {
            // Installs the dispatcher context, so awaits in app code resume on the UI thread. The
            // routing refresh depends on this.
            SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            new App();
        });
        return 0;
    }
}
