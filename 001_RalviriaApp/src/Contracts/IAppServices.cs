/*
 * Gathers the services a window's content draws on: core pieces such as the server, router, native
 * API, settings and scheduler, then app-side WinUI services. IAppWindow exposes this set as its
 * Services.
 */
using Ralviria.Core;
using Ralviria.Core.Api;
using Ralviria.Core.Commands;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Ralviria.Core.Settings;

namespace Ralviria.App.Contracts;

public interface IAppServices
{
    Server Server { get; }
    Router Router { get; }
    NativeApi Api { get; }
    ISettingsStore Settings { get; }
    SortMemory Sorts { get; }
    IScheduler Scheduler { get; }
    AppPaths Paths { get; }

    /// <summary>
    /// From here on, each member is typed by an interface declared in Ralviria.App.Contracts.
    /// </summary>
    IWindowManager Windows { get; }
    IThemeService Theme { get; }
    IWebSession Web { get; }
    IWebPageFactory WebPages { get; }
    IDownloads Downloads { get; }
    IShareService Share { get; }
    IListScreenFactory ListScreens { get; }
    IMovePicker MovePicker { get; }
    IClipboardService Clipboard { get; }
    IExternalLauncher Launcher { get; }
}
