using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Ralviria.App.Web;

/// <summary>
/// Native script dialogs — alert, confirm and prompt — shown as a <see cref="ContentDialog"/>.
/// </summary>
public static class Dialogs
{
    public static async Task AlertAsync(XamlRoot? root, string message)
    {
        // Without a XamlRoot there is nowhere to show the alert, so it returns without showing
        // anything.
        if (root is null)
        {
            return;
        }
        ContentDialog dialog = new()
        {
            XamlRoot = root,
            Content = Body(message),
            CloseButtonText = "OK",
            DefaultButton = ContentDialogButton.Close
        };
        await ShowAsync(dialog);
    }

    public static async Task<bool> ConfirmAsync(XamlRoot? root, string title, string? detail, string yes, string no)
    {
        // Fails closed: with no root the answer is no.
        if (root is null)
        {
            return false;
        }
        ContentDialog dialog = new()
        {
            XamlRoot = root,
            Title = detail is null ? null : title,
            Content = Body(detail ?? title),
            PrimaryButtonText = yes,
            CloseButtonText = no,
            DefaultButton = ContentDialogButton.Close
        };
        return await ShowAsync(dialog) == ContentDialogResult.Primary;
    }

    public static async Task<string?> PromptAsync(XamlRoot? root, string message, string defaultText)
    {
        if (root is null)
        {
            return null;
        }
        // Callers may pass null despite the signature, and the box shows that as empty.
        TextBox entry = new() { Text = defaultText ?? "" };
        StackPanel stack = new() { Spacing = 12 };
        stack.Children.Add(Body(message));
        stack.Children.Add(entry);

        ContentDialog dialog = new()
        {
            XamlRoot = root,
            Content = stack,
            PrimaryButtonText = "OK",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };
        // Cancel or a failed show gives null, which is distinct from an empty entry.
        return await ShowAsync(dialog) == ContentDialogResult.Primary ? entry.Text : null;
    }

    private static TextBlock Body(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 };

    /// <summary>
    /// Shows a dialog, absorbing the failure mode that matters: another dialog already in the
    /// window. A second <c>ShowAsync</c> throws, which would otherwise take the native request —
    /// and so the script waiting on it — down with it. Failing closed is right: a dialog that could
    /// not be shown to the user must never commit them to a choice.
    /// </summary>
    private static async Task<ContentDialogResult> ShowAsync(ContentDialog dialog)
    {
        try
        {
            return await dialog.ShowAsync();
        }
        catch (InvalidOperationException)
        {
            return ContentDialogResult.None;
        }
        catch (COMException)
        {
            return ContentDialogResult.None;
        }
    }
}
