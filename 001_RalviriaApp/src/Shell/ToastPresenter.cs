using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Ralviria.App.Contracts;
using Ralviria.App.Theme;

namespace Ralviria.App.Shell;

/// <summary>
/// A window's non-modal messages: toasts stacked at the bottom of the content row, over the
/// columns, each with up to two buttons. A plain Info toast goes by itself after a few seconds;
/// one with buttons, or an Alert, stays longer. Follows the theme.
/// </summary>
public sealed class ToastPresenter : IToastPresenter
{
    private static readonly TimeSpan PlainFor = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan LongFor = TimeSpan.FromSeconds(10);

    private readonly IThemeService _theme;
    private readonly StackPanel _stack = new()
    {
        Spacing = 8,
        Margin = new Thickness(16, 0, 16, 16),
        MaxWidth = 560,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Bottom,
    };
    /// <summary>Each shown toast's painter, run again when the theme changes.</summary>
    private readonly Dictionary<Border, Action> _painters = [];
    private readonly EventHandler _onThemeChanged;

    public ToastPresenter(IThemeService theme)
    {
        _theme = theme;
        _onThemeChanged = (_, _) =>
        {
            foreach (var paint in _painters.Values)
            {
                paint();
            }
        };
        theme.Changed += _onThemeChanged;
        AutomationProperties.SetName(_stack, "Messages");
    }

    /// <summary>The overlay; it has no background, so clicks between toasts reach the page.</summary>
    public FrameworkElement View => _stack;

    public void Show(string message, ToastKind kind = ToastKind.Info, ToastAction? action = null, ToastAction? secondary = null)
    {
        var alert = kind == ToastKind.Alert;
        var text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        var row = new Grid { ColumnSpacing = 4 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.Children.Add(text);
        var toast = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 6, 6, 6),
            Child = row,
        };
        // An Alert interrupts a screen reader; Info waits its turn.
        AutomationProperties.SetLiveSetting(text, alert ? AutomationLiveSetting.Assertive : AutomationLiveSetting.Polite);

        var buttons = new List<Button>();
        foreach (var each in new[] { action, secondary })
        {
            if (each is null)
            {
                continue;
            }
            var button = new Button { Content = each.Title, FontWeight = FontWeights.SemiBold };
            // The toast stays while the action runs and goes once it is done.
            button.Click += async (_, _) =>
            {
                foreach (var other in buttons)
                {
                    other.IsEnabled = false;
                }
                try
                {
                    await each.Run();
                }
                finally
                {
                    Remove(toast);
                }
            };
            buttons.Add(button);
        }
        foreach (var button in buttons)
        {
            button.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            button.BorderThickness = new Thickness(0);
            button.VerticalAlignment = VerticalAlignment.Center;
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(button, row.ColumnDefinitions.Count - 1);
            row.Children.Add(button);
        }

        void Paint()
        {
            toast.Background = _theme.Brush(alert ? PaletteColor.AlertFill : PaletteColor.Card);
            toast.BorderBrush = _theme.Brush(alert ? PaletteColor.AlertBorder : PaletteColor.CardBorder);
            text.Foreground = _theme.Brush(alert ? PaletteColor.Alert : PaletteColor.Ink);
            foreach (var button in buttons)
            {
                button.Foreground = _theme.Brush(alert ? PaletteColor.Alert : PaletteColor.Accent);
            }
        }
        Paint();
        _painters[toast] = Paint;
        _stack.Children.Add(toast);

        var timer = _stack.DispatcherQueue.CreateTimer();
        timer.Interval = alert || action is not null ? LongFor : PlainFor;
        timer.IsRepeating = false;
        timer.Tick += (_, _) =>
        {
            // A toast whose action is running stays until the action is done.
            if (buttons.All(button => button.IsEnabled))
            {
                Remove(toast);
            }
        };
        timer.Start();
    }

    /// <summary>The window is closing: stop following the theme.</summary>
    public void Detach()
    {
        _theme.Changed -= _onThemeChanged;
        _painters.Clear();
    }

    private void Remove(Border toast)
    {
        _painters.Remove(toast);
        _stack.Children.Remove(toast);
    }
}
