using Ralviria.App.Contracts;
using Ralviria.App.Theme;
using Ralviria.Core;
using Ralviria.Core.Lists;
using Ralviria.Core.Routing;
using Ralviria.Core.WebShell;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using WinRT.Interop;
using Windows.System;

namespace Ralviria.App.Web;

/// <summary>
/// The preview a right tap gives a link: a <see cref="WebView2"/> draws the
/// page and a strip of actions runs underneath it. <see cref="WebView2"/>
/// needs a window of its own, so the preview opens in one right at the
/// cursor rather than floating over the page in the main window. The view
/// is hit-test invisible, so input goes to the actions below it.
/// </summary>
public static class LinkPreview
{
	/// <summary>
	/// The preview, without its actions. Tall enough to show the top of an
	/// article rather than a postage stamp.
	/// </summary>
	private const double Width = 380;
	/// <summary>
	/// The height of the web view alone. Place adds the divider, the margins and the action rows on
	/// top of it.
	/// </summary>
	private const double PreviewHeight = 400;

	/// <summary>The preview's one window at a time, so a second right tap
	/// replaces it instead of stacking up windows.</summary>
	private static Window? _open;

	/// <summary>
	/// The index a window's owner is stored under.
	/// </summary>
	private const int OwnerIndex = -8;

	/// <summary>
	/// The cursor, in physical pixels, so the popup opens where the tap
	/// landed.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetCursorPos")]
	private static extern bool GetCursorPos(out Point point);

	/// <summary>
	/// Index OwnerIndex sets the popup's owner. An owned window stays above its owner and is
	/// minimised with it.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
	private static extern nint SetWindowLongPtr(nint window, int index, nint value);

	/// <summary>
	/// Opens the preview for <paramref name="url"/>, or only its actions as a
	/// menu where the link cannot be previewed.
	/// </summary>
	public static void Show(WebPageScreen page, IAppServices services, IAppWindow window, Uri url)
	{
		// A closed window has nowhere to put it.
		if (window.IsClosed)
		{
			return;
		}

		// The preview and every action use the link with the auto-open mark removed.
		var link = AutoOpenMark.Remove(url);
		var actions = new List<(string Icon, string Label, System.Action Run)>
		{
			("\uE8A7", "Open", () => page.HandleLink(link, backwards: false))
		};

		// Only a note opens in a window of its own.
		if (Router.IsNotePage(link))
		{
			actions.Add(("\uE8A7", "Open in New Window", () => services.Windows.OpenNoteWindow(link)));
		}

		// The copy runs even if the window has closed. Only the toast needs the window.
		actions.Add(("\uE71B", "Copy Link", () =>
		{
			services.Clipboard.SetText(link.AbsoluteUri);

			// The window the tap came from may have closed by now.
			if (!window.IsClosed)
			{
				window.Toasts.Show("Link copied.", ToastKind.Info);
			}
		}));
		actions.Add(("\uE72D", "Share", () => services.Share.ShareLink(link, "", window)));

		// A link that cannot be previewed gets its actions on their own, as
		// a menu, with nothing to load.
		if (!LinkPreviewPolicy.CanPreview(link, services.Server))
		{
			// The menu never creates a window, so the preview that is open stays open.
			ShowMenu(page, actions);
			return;
		}

		ShowWindow(services, window, link, actions);
	}

	/// <summary>
	/// Shows the actions alone, as a menu on <paramref name="page"/>.
	/// </summary>
	private static void ShowMenu(WebPageScreen page, IReadOnlyList<(string Icon, string Label, System.Action Run)> actions)
	{
		// A view that is not in a tree has nowhere to show a flyout.
		if (page.View.XamlRoot is null)
		{
			return;
		}

		var flyout = new MenuFlyout();
		foreach (var (icon, label, run) in actions)
		{
			var item = new MenuFlyoutItem { Text = label, Icon = new FontIcon { Glyph = icon } };
			item.Click += (_, _) => WebLog.Guard("link menu", run);
			flyout.Items.Add(item);
		}

		flyout.ShowAt(page.View, new FlyoutShowOptions { ShowMode = FlyoutShowMode.Standard });
	}

	/// <summary>
	/// Opens the preview in its own window, sized to the page and its
	/// actions and placed at the cursor.
	/// </summary>
	private static void ShowWindow(IAppServices services, IAppWindow owner, Uri link,
		IReadOnlyList<(string Icon, string Label, System.Action Run)> actions)
	{
		// Only one preview exists at a time. Any earlier one closes before this one is built.
		CloseOpen();

		var theme = services.Theme.Current;
		var preview = new WebView2
		{
			// The view only shows the page; the actions below it take the
			// input.
			IsHitTestVisible = false,
			Height = PreviewHeight,
			DefaultBackgroundColor = Palette.Get(PaletteColor.Background, theme)
		};

		var popup = new Window { Title = "Preview" };
		var stack = new StackPanel { Spacing = 2, Margin = new Thickness(6) };
		foreach (var (icon, label, run) in actions)
		{
			var row = new Button
			{
				Content = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Spacing = 10,
					Children =
					{
						new FontIcon { Glyph = icon, FontSize = 14 },
						new TextBlock { Text = label }
					}
				},
				HorizontalAlignment = HorizontalAlignment.Stretch,
				HorizontalContentAlignment = HorizontalAlignment.Left,
				Background = new SolidColorBrush(Colors.Transparent),
				BorderThickness = new Thickness(0)
			};
			// The popup closes first, so the action runs with the preview already gone.
			row.Click += (_, _) => WebLog.Guard("preview action", () =>
			{
				popup.Close();
				run();
			});
			stack.Children.Add(row);
		}

		var content = new Grid { RequestedTheme = theme, Background = Palette.Brush(PaletteColor.Menu, theme) };
		content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

		// A hairline between the page and the actions.
		var divider = new Border
		{
			Child = preview,
			BorderThickness = new Thickness(0, 0, 0, 1),
			BorderBrush = Palette.Brush(PaletteColor.CardBorder, theme)
		};
		Grid.SetRow(stack, 1);
		content.Children.Add(divider);
		content.Children.Add(stack);

		// Escape closes the preview.
		var keys = new KeyboardAccelerator { Key = VirtualKey.Escape };
		keys.Invoked += (_, args) =>
		{
			args.Handled = true;
			popup.Close();
		};
		content.KeyboardAccelerators.Add(keys);

		popup.Content = content;
		Place(popup, owner, actions.Count);

		// Like a menu, the preview closes once it loses the activation it
		// had.
		var activated = false;
		// A deactivation that comes before the first activation is ignored. Otherwise the popup
		// could close before it was ever shown.
		popup.Activated += (_, args) => WebLog.Guard("preview activated", () =>
		{
			if (args.WindowActivationState != WindowActivationState.Deactivated)
			{
				activated = true;
			}
			else if (activated)
			{
				popup.Close();
			}
		});

		// The preview closes with its owner. Closed removes this handler again, so a closed popup
		// is not kept reachable from the owner.
		owner.Closed += OwnerClosed;

		// Closing lets go of the owner and of the preview's web view.
		popup.Closed += (_, _) => WebLog.Guard("preview closed", () =>
		{
			owner.Closed -= OwnerClosed;
			// A newer preview may already be stored in _open. Only clear it when it is still this
			// one.
			if (_open == popup)
			{
				_open = null;
			}

			// CoreWebView2 is null when the popup closes before LoadAsync has initialised it.
			var core = preview.CoreWebView2;
			if (core is not null)
			{
				(services.Web as WebSession)?.Detach(core);
			}

			preview.Close();
		});
		_open = popup;
		popup.Activate();
		// This is not awaited. LoadAsync catches and logs every failure itself.
		_ = LoadAsync(preview, services, link);

		void OwnerClosed(object? sender, System.EventArgs e) => WebLog.Guard("preview owner closed", popup.Close);
	}

	/// <summary>Closes whatever preview is open, if the window is still there.</summary>
	private static void CloseOpen()
	{
		// _open is cleared before the close. A popup replaced this way is no longer current when
		// its Closed handler runs.
		var open = _open;
		_open = null;
		try
		{
			open?.Close();
		}
		catch (Exception exception) when (exception is InvalidOperationException or System.Runtime.InteropServices.COMException)
		{
			// Already closed; the state is gone either way.
		}
	}

	/// <summary>
	/// Owns the popup under the app's own window, makes it a fixed dialog
	/// without a title bar and places it at the cursor, sized to the preview
	/// and its actions.
	/// </summary>
	private static void Place(Window popup, IAppWindow owner, int actionCount)
	{
		SetWindowLongPtr(WindowNative.GetWindowHandle(popup), OwnerIndex,
			WindowNative.GetWindowHandle(owner.Window));

		// The preview, its divider and margins, and a row for each action.
		var desiredHeight = 416 + actionCount * 36;

		// The owner's own scale: the sizes above are device-independent, the
		// window's size and the work area are not.
		var scale = owner.XamlRoot?.RasterizationScale ?? 1;
		var presenter = OverlappedPresenter.CreateForDialog();
		presenter.IsResizable = false;
		presenter.IsMinimizable = false;
		presenter.IsMaximizable = false;

		// A border but no title bar.
		presenter.SetBorderAndTitleBar(hasBorder: true, hasTitleBar: false);
		popup.AppWindow.SetPresenter(presenter);
		popup.AppWindow.IsShownInSwitchers = false;

		// The cast truncates, so sizes round down to whole pixels.
		var rasterWidth = (int)(Width * scale);
		var rasterHeight = (int)(desiredHeight * scale);

		// Just off the cursor, clamped so the window stays inside the work
		// area of the display under it.
		GetCursorPos(out var cursor);
		var area = DisplayArea.GetFromPoint(new Windows.Graphics.PointInt32(cursor.X, cursor.Y), DisplayAreaFallback.Nearest)
			.WorkArea;
		// Clamp throws when its minimum exceeds its maximum. Max keeps the upper bound at or above
		// area.X and area.Y, so a popup larger than the work area is pinned to its left or top
		// edge. With an area at 0 that is 1920 wide and a popup 570 wide, a cursor at 1900 puts
		// the popup at x = 1350.
		var point = new Windows.Graphics.PointInt32(
			System.Math.Clamp(cursor.X + 8, area.X, System.Math.Max(area.X, area.X + area.Width - rasterWidth)),
			System.Math.Clamp(cursor.Y + 8, area.Y, System.Math.Max(area.Y, area.Y + area.Height - rasterHeight)));

		popup.AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(point.X, point.Y, rasterWidth, rasterHeight));
	}

	/// <summary>
	/// Points an uninitialised view at the page and makes it behave like a
	/// page embed rather than a browser window: nothing opens a window,
	/// downloads, or leaves for another program.
	/// </summary>
	private static async Task LoadAsync(WebView2 preview, IAppServices services, Uri url)
	{
		try
		{
			// Same environment as the pages themselves.
			var coreEnvironment = await services.Web.EnvironmentAsync();
			await preview.EnsureCoreWebView2Async(coreEnvironment);

			var core = preview.CoreWebView2;

			(services.Web as WebSession)?.Prepare(core);
			core.Settings.AreDefaultContextMenusEnabled = false;
			core.Settings.AreDevToolsEnabled = false;
			core.Settings.IsStatusBarEnabled = false;
			core.Settings.AreDefaultScriptDialogsEnabled = false;
			core.Settings.AreBrowserAcceleratorKeysEnabled = false;

			// Only the first navigation and its redirects, and only to the
			// app's own server.
			var started = false;
			// started is set only after the check. The first navigation passes if it targets the
			// app's own server. After that, only redirects of it pass, and they must target the
			// server too.
			core.NavigationStarting += (_, args) => WebLog.Guard("preview navigation", () =>
			{
				if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var target)
					|| !services.Server.IsOwn(target)
					|| (started && !args.IsRedirected))
				{
					args.Cancel = true;
				}

				started = true;
			});
			// Handling the request without setting a new window cancels the new window.
			core.NewWindowRequested += (_, args) => args.Handled = true;
			core.DownloadStarting += (_, args) => args.Cancel = true;
			core.LaunchingExternalUriScheme += (_, args) => args.Cancel = true;
			// Default script dialogs are off. With this empty handler, a dialog is answered as if
			// dismissed.
			core.ScriptDialogOpening += (_, _) => { };

			// The header marks the request as coming from a link preview.
			core.NavigateWithWebResourceRequest(coreEnvironment.CreateWebResourceRequest(
				url.AbsoluteUri, "GET", null, "X-Link-Preview: 1"));
		}
		catch (Exception exception)
		{
			WebLog.Failed("link preview", exception);
		}
	}

	/// <summary>
	/// Two 32-bit ints in this order, matching the layout GetCursorPos writes to.
	/// </summary>
	private struct Point
	{
		public int X;
		public int Y;
	}
}
