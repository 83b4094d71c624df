using Ralviria.App.Contracts;
using Ralviria.App.Services;
using Ralviria.App.Theme;
using Ralviria.Core.Api;
using Ralviria.Core.Json;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralviria.App.Lists;

/// <summary>Asks which folder the given notes should move to. The dialog is modal until a folder is chosen or it is
/// cancelled. Null if the window was gone, there were no notes, or nothing was chosen.</summary>
public sealed class MovePicker : IMovePicker
{
	private readonly IAppServices _services;
	/// <summary>
	/// Remembers the last folder tree with the session identity and team it was fetched for, so a
	/// reopened picker can draw it at once. It is reused only when both still match.
	/// </summary>
	private (string Identity, long? TeamId, IReadOnlyList<NativeFolderOption> Folders)? _last;

	public MovePicker(IAppServices services)
	{
		_services = services;
	}

	/// <summary>Opens with a loading line, then fetches the folder tree once the dialog is shown. The last tree fetched
	/// for the same account and team is drawn first while the fresh one loads. When access is lost the remembered tree
	/// is dropped and the error is shown instead of rows.</summary>
	public async Task<MoveChoice?> PickAsync(IAppWindow window, IReadOnlyList<NativeNote> notes, long? teamId = null)
	{
		if (window.XamlRoot is null || notes.Count == 0)
		{
			return null;
		}
		var brushes = ListBrushes.For(_services.Theme.Current);
		var list = new ListView
		{
			SelectionMode = ListViewSelectionMode.None,
			IsItemClickEnabled = true,
			MinWidth = 360,
			MaxHeight = 440,
		};
		AutomationProperties.SetName(list, "Folders");
		var status = new TextBlock
		{
			Text = "Loading folders…",
			Foreground = brushes[PaletteColor.Muted],
			TextAlignment = TextAlignment.Center,
			TextWrapping = TextWrapping.Wrap,
			Margin = new Thickness(0, 24, 0, 24),
		};
		var host = new Grid();
		host.Children.Add(list);
		host.Children.Add(status);
		// Notes from more than one folder have no single current folder, so a tick appears only
		// when every note shares one ContainerId. Notes is non-empty here, so distinct[0] always
		// exists.
		var distinct = notes.Select(note => note.ContainerId).Distinct().ToList();
		var knowsCurrent = distinct.Count == 1;
		long? current = distinct[0];
		MoveChoice? chosen = null;
		var dialog = new ContentDialog
		{
			XamlRoot = window.XamlRoot,
			RequestedTheme = _services.Theme.Current,
			Title = notes.Count == 1 ? $"Move “{notes[0].Title}” to" : $"Move {notes.Count} notes to",
			Content = host,
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close,
		};
		list.ItemClick += (_, args) =>
		{
			if (ClickedRow.Container(args.ClickedItem) is { Tag: NativeFolderOption folder } row)
			{
				chosen = new MoveChoice(folder.Id, folder.Name);
				dialog.Hide();
			}
		};
		// Cancelled once the dialog closes, so a fetch that finishes or fails afterwards changes
		// neither the remembered tree nor the rows.
		CancellationTokenSource cancel = new();
		dialog.Opened += async (_, _) =>
		{
			try
			{
				var session = await _services.Api.SessionIdentityAsync();
				// The remembered tree is drawn only while the list is still empty, and only for
				// the same session and team.
				if (_last is (var identity, var id, var folders) && identity == session && id == teamId && list.Items.Count == 0)
				{
					Render(folders);
				}
				var response = await _services.Api.GetAsync(
					NativeEndpoints.FolderOptions(_services.Server, teamId),
					NativeJsonContext.Default.NativeFolderOptionsResponse,
					false,
					false,
					null,
					cancel.Token);
				// Dismissed while it was in flight: nothing needs the tree once the picker is gone.
				if (cancel.IsCancellationRequested)
				{
					return;
				}
				// Without a session identity there is nothing to key the remembered tree on, so it
				// is left as it was.
				if (session is not null)
				{
					_last = (session, teamId, response.Folders);
				}
				Render(response.Folders);
			}
			catch (Exception ex)
			{
				if (cancel.IsCancellationRequested)
				{
					return;
				}
				// On lost access, rows from the remembered tree must not stay up as if still
				// valid. They are cleared so the error shows instead.
				if (Failures.IsAccessLost(ex))
				{
					_last = null;
					list.Items.Clear();
				}
				// For any other failure, rows already drawn from the remembered tree stay, and the
				// error is shown only when there is nothing else.
				if (list.Items.Count > 0)
				{
					return;
				}
				status.Text = Failures.ListMessage(ex, "Folders", showing: false).Text;
				status.Visibility = Visibility.Visible;
			}
		};
		await Ui.ShowAsync(dialog);
		cancel.Cancel();
		return chosen;

		void Render(IReadOnlyList<NativeFolderOption> folders)
		{
			list.Items.Clear();
			foreach (var folder in folders)
			{
				list.Items.Add(Row(folder, teamId, knowsCurrent && folder.Id == current, brushes));
			}
			// The status line stays visible over an empty tree, saying there are no folders.
			if (folders.Count == 0)
			{
				status.Text = "No folders yet.";
			}
			status.Visibility = folders.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
		}
	}

	private static ListViewItem Row(NativeFolderOption folder, long? teamId, bool ticked, ListBrushes brushes)
	{
		// The root row (Depth 0) shows the team glyph inside a team. Otherwise it shows the inbox
		// glyph when its Id is null, or the regular glyph. Deeper rows use their emoji when one is
		// set.
		FrameworkElement icon = folder.Depth switch
		{
			> 0 when !string.IsNullOrEmpty(folder.Emoji) => new TextBlock { Text = folder.Emoji, FontSize = 15 },
			> 0 => Ui.Glyph(FolderIcon.Sub, 15, brushes[PaletteColor.Accent]),
			_ when teamId is not null => Ui.Glyph(FolderIcon.Team, 15, brushes[PaletteColor.Accent]),
			_ when folder.Id is null => Ui.Glyph(FolderIcon.Inbox, 15, brushes[PaletteColor.Accent]),
			_ => Ui.Glyph(FolderIcon.Regular, 15, brushes[PaletteColor.Accent]),
		};
		// A fixed glyph box rather than the emoji's width: emoji vary in metrics and the names should still line up.
		var badge = new Grid { Width = 24 };
		badge.Children.Add(icon);
		var title = Ui.Text(folder.Name, new TextStyle(15, FontWeights.Normal, false), brushes[PaletteColor.Ink]);
		title.VerticalAlignment = VerticalAlignment.Center;
		var grid = new Grid
		{
			ColumnSpacing = 10,
			Padding = new Thickness(8 + (20 * Math.Max(folder.Depth - 1, 0)), 8, 4, 8),
		};
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		grid.Children.Add(badge);
		Grid.SetColumn(title, 1);
		grid.Children.Add(title);
		if (ticked)
		{
			var mark = Ui.Glyph(FolderIcon.Check, 14, brushes[PaletteColor.Accent]);
			Grid.SetColumn(mark, 2);
			grid.Children.Add(mark);
		}
		var item = new ListViewItem { Content = grid, Tag = folder, HorizontalContentAlignment = HorizontalAlignment.Stretch };
		AutomationProperties.SetName(item, ticked ? folder.Name + ", current folder" : folder.Name);
		return item;
	}
}
