using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the container of a group of a collection view: a header (the group's name) above the group's items.
/// </summary>
public class GroupItem : HeaderedItemsControl
{
}
