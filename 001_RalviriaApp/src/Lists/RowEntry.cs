/*
 * Pairs a UI element with a key and, for note rows only, the row that supplied the element.
 */
using Microsoft.UI.Xaml;

namespace Ralviria.App.Lists;

public sealed class RowEntry
{
    RowEntry(string key, FrameworkElement element, INoteRow? note)
    {
        (Key, Element, Note) = (key, element, note);
    }

    /// <summary>
    /// A note entry takes its element from the row's own view.
    /// </summary>
    public static RowEntry ForNote(string key, INoteRow row) => new(key, row.View, row);
    public static RowEntry ForElement(string key, FrameworkElement element) => new(key, element, null);
    public string Key { get; }
    public FrameworkElement Element { get; }
    public INoteRow? Note { get; }
}
