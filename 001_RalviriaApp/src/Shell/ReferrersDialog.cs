/*
 * Shows a modal dialog listing the notes that link to something the user moved, with one link per
 * note. It does nothing when the window has no XamlRoot or the list is empty. Clicking a link
 * closes the dialog, and it routes inside the app only if the server owns that URL.
 */
using Ralviria.App.Contracts;
using Ralviria.Core.Json;
using Ralviria.Core.Routing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Ralviria.App.Shell;

/// <summary>
/// The notes that link to something the user moved, listed and navigable.
/// </summary>
public static class ReferrersDialog
{
    public static async Task ShowAsync(IAppWindow window, IReadOnlyList<NativeReferrer> referrers)
    {
        var root = window.XamlRoot;
        if (root is null || referrers.Count == 0)
        {
            return;
        }
        var panel = new StackPanel { Spacing = 4, MinWidth = 320 };
        panel.Children.Add(new TextBlock
        {
            Text = referrers.Count == 1
                ? "This note links to what you moved:"
                : "These notes link to what you moved:",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8),
        });
        // Declared before the loop so each click handler can capture it; it is assigned only after
        // the links are built.
        ContentDialog? dialog = null;
        foreach (var referrer in referrers)
        {
            var link = new HyperlinkButton
            {
                Content = new TextBlock { Text = referrer.Title, TextTrimming = TextTrimming.CharacterEllipsis },
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(4),
            };
            AutomationProperties.SetName(link, referrer.Title);
            link.Click += (_, _) =>
            {
                dialog?.Hide();
                // A URL the server does not own only closes the dialog.
                if (window.Services.Server.IsOwn(referrer.Url))
                {
                    window.Navigator.Route(referrer.Url, VisitSource.AppInternal, null);
                }
            };
            panel.Children.Add(link);
        }
        dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Links to what moved",
            Content = new ScrollViewer { Content = panel, MaxHeight = 400 },
            CloseButtonText = "Done",
            DefaultButton = ContentDialogButton.Close,
            RequestedTheme = window.Services.Theme.Current,
        };
        // ShowAsync throws a COMException while another dialog is open, and that case just
        // returns.
        try
        {
            await dialog.ShowAsync();
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // A second dialog is already up.
        }
    }
}
