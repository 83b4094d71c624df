/*
 * Builds a modal dialog of clickable rows, one per referrer with its title and the references it
 * links to, then opens the note whose row was clicked. Row click handlers and the code after the
 * dialog's await share the chosen URL and the dialog variable.
 */
using Ralviria.App.Contracts;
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
using System.Threading.Tasks;

namespace Ralviria.App.Lists;

/// <summary>Lists the notes that still link to what was moved, with the index first and flagged, so the user can look
/// them over. Modal like the folder picker.</summary>
public static class ReferrersDialog
{
	/// <summary>Clicking a row closes the dialog and then opens that note.</summary>
	public static async Task ShowAsync(IAppWindow window, ListBrushes brushes, IReadOnlyList<NativeReferrer> referrers)
	{
		if (window.XamlRoot is null)
		{
			return;
		}
		Uri? chosen = null;
		// Declared before the rows so their click handlers can capture it; it is assigned only
		// after every row is built, hence the null-conditional Hide.
		ContentDialog? dialog = null;
		var list = new StackPanel { Spacing = 4, MinWidth = 360 };
		// Descending on a bool puts index referrers first; the sort is stable, so the rest keep
		// their given order.
		foreach (var referrer in referrers.OrderByDescending(referrer => referrer.Index))
		{
			var row = new StackPanel { Spacing = 2, Padding = new Thickness(10, 8, 10, 8) };
			row.Children.Add(Ui.Text(
				referrer.Index ? referrer.Title + "  ·  Index" : referrer.Title,
				TextStyle.RowTitle,
				brushes[PaletteColor.Ink],
				maxLines: 1));
			row.Children.Add(Ui.Text(
				"Links to " + string.Join(", ", referrer.References),
				new TextStyle(13, FontWeights.Normal, false),
				brushes[PaletteColor.Muted],
				maxLines: 2));
			var url = referrer.Url;
			var button = ListParts.PlainButton(row, () =>
			{
				chosen = url;
				dialog?.Hide();
			}, brushes);
			button.CornerRadius = new CornerRadius(8);
			AutomationProperties.SetName(button, referrer.Title);
			list.Children.Add(button);
		}
		list.Children.Add(Ui.Text(
			"These notes link to what you moved. Look them over so their links and lists still make sense.",
			new TextStyle(12, FontWeights.Normal, false),
			brushes[PaletteColor.Muted]));
		dialog = new ContentDialog
		{
			XamlRoot = window.XamlRoot,
			RequestedTheme = window.Services.Theme.Current,
			Title = "Still linking here",
			Content = new ScrollViewer { Content = list, MaxHeight = 440 },
			CloseButtonText = "Done",
			DefaultButton = ContentDialogButton.Close,
		};
		await Ui.ShowAsync(dialog);
		// Stays null when the dialog is closed with Done, so nothing opens.
		if (chosen is not null)
		{
			Ui.Open(window, chosen);
		}
	}
}
