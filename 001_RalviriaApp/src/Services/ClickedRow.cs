using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Ralviria.App.Services;

/// <summary>
/// The row behind a list's <c>ItemClick</c>. For a list filled with <see cref="ListViewItem"/>s,
/// WinUI reports the clicked item's content rather than the item, so the item, which carries the
/// row's Tag, is found by walking up from the content.
/// </summary>
public static class ClickedRow
{
    public static ListViewItem? Container(object clickedItem)
    {
        var element = clickedItem as DependencyObject;
        while (element is not null and not ListViewItem)
        {
            element = VisualTreeHelper.GetParent(element);
        }
        return element as ListViewItem;
    }
}
