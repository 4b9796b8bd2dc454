using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides helper methods that build the menus of bar controls.
/// </summary>
internal static class MenuHelper
{
	/// <summary>
	/// Creates a <see cref="BarMenuFlyout"/> owned by a root bar control.
	/// </summary>
	/// <param name="rootBarControl">The root bar control that is notified when the menu's submenus open, if any.</param>
	/// <returns>The new menu.</returns>
	public static BarMenuFlyout CreateBarMenuFlyout(IRootBarControl? rootBarControl)
	{
		var menu = new BarMenuFlyout();
		if (rootBarControl is not null)
			menu.SetValue(BarControlService.RootBarControlProperty, rootBarControl);
		return menu;
	}

	/// <summary>
	/// Creates a <see cref="BarMenuHeading"/>.
	/// </summary>
	/// <param name="label">The label.</param>
	/// <returns>The new heading.</returns>
	public static BarMenuHeading CreateBarMenuHeading(string label)
		=> new BarMenuHeading(label);

	/// <summary>
	/// Creates a <see cref="BarMenuItem"/> that runs a command.
	/// </summary>
	/// <param name="key">The key that identifies the item, if any.</param>
	/// <param name="label">The label.</param>
	/// <param name="command">The command to run.</param>
	/// <param name="commandParameter">The parameter of the command.</param>
	/// <param name="isChecked">Whether the item is checked, or <c>null</c> if it cannot be checked.</param>
	/// <returns>The new menu item.</returns>
	public static BarMenuItem CreateBarMenuItem(string? key, string? label, ICommand? command, object? commandParameter = null, bool? isChecked = null)
	{
		var menuItem = new BarMenuItem()
		{
			Command = command,
			CommandParameter = commandParameter,
			Label = label,
		};

		if (key is not null)
			menuItem.Key = key;

		if (isChecked.HasValue)
		{
			menuItem.ToggleType = MenuItemToggleType.CheckBox;
			menuItem.IsChecked = isChecked.Value;
		}

		return menuItem;
	}

	/// <summary>
	/// Creates a <see cref="BarMenuSeparator"/>.
	/// </summary>
	/// <returns>The new separator.</returns>
	public static BarMenuSeparator CreateBarMenuSeparator()
		=> new BarMenuSeparator();

	/// <summary>
	/// Finds the bar control whose context menu is requested from an element: the element itself or its nearest ancestor
	/// that belongs to a root bar control, unless the element is in a part that disallows context menus.
	/// </summary>
	/// <param name="source">The element where the context menu was requested.</param>
	/// <returns>The bar control, or <c>null</c> if no context menu may be shown.</returns>
	public static Control? FindContextMenuTarget(Control? source)
	{
		Control? target = null;

		for (Visual? visual = source; visual is not null; visual = visual.GetVisualParent() ?? ((visual as PopupRoot)?.Parent as Visual))
		{
			if (visual is not Control control)
				continue;

			if (!BarControlService.GetAllowContextMenu(control))
				return null;

			// A part of a bar control's template (e.g. a combo box's drop-down button) stands for that control
			if ((target is null) && (control.TemplatedParent is null) && ((control is IRootBarControl) || (BarControlService.GetRootBarControl(control) is not null)))
				target = control;

			if (control is IRootBarControl)
				break;
		}

		return target;
	}
}
