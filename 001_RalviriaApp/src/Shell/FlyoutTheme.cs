using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Ralviria.App.Shell;

/// <summary>
/// <see cref="MenuFlyout"/> puts its items in a child popup the host can't reach, and an item drawn
/// before it had one keeps that (dark) look until it redraws.
/// </summary>
public static class FlyoutTheme
{
    public static void Apply(MenuFlyout menu, ElementTheme theme)
    {
        // The presenter style themes the popup that holds the items, which the host's theme never
        // reaches.
        menu.MenuFlyoutPresenterStyle = new Style(typeof(MenuFlyoutPresenter))
        {
            Setters = { new Setter(FrameworkElement.RequestedThemeProperty, theme) },
        };
        Apply(menu.Items, theme);
    }

    /// <summary>
    /// Each item gets the theme itself as well, so one drawn before the popup existed picks it up
    /// when it redraws.
    /// </summary>
    public static void Apply(IList<MenuFlyoutItemBase> items, ElementTheme theme)
    {
        foreach (var item in items)
        {
            item.RequestedTheme = theme;
            if (item is MenuFlyoutSubItem sub)
            {
                // Submenus open their own popups, so their items need the theme too.
                Apply(sub.Items, theme);
            }
        }
    }
}
