/*
 * Links each tab in a tabbed MDI container to the docking window it shows. Each item gets a new
 * DockingWindowContainerTabItem. On preparation, that tab's look and state properties are bound
 * one way from the window, and its layout kind is bound both ways. On clearing, those values are
 * removed and the tab's last layout kind is copied back to the window, so the container can be
 * reused cleanly.
 */
using QuaneniaSoftware.UI.Avalonia.Controls;
using Avalonia.Controls;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the tab control within a <see cref="TabbedMdiContainer"/>.
/// </summary>
public class TabbedMdiContainerTabControl : AdvancedTabControl
{
	/// <inheritdoc />
	protected override void ClearContainerForItemOverride(Control element)
	{
		if (element is AdvancedTabItem item)
		{
			// The layout kind is read before the values are cleared, because clearing resets it.
			// This lets the window keep the tab's final layout kind once the two-way binding is
			// gone.
			var layoutKind = item.LayoutKind;
			item.ClearValue(AdvancedTabItem.TintColorProperty);
			item.ClearValue(AdvancedTabItem.FlashColorProperty);
			item.ClearValue(ToolTip.TipProperty);
			item.ClearValue(AdvancedTabItem.FlashModeProperty);
			item.ClearValue(AdvancedTabItem.IsReadOnlyProperty);
			item.ClearValue(AdvancedTabItem.IconProperty);
			item.ClearValue(AdvancedTabItem.IconTemplateProperty);
			item.ClearValue(AdvancedTabItem.CanCloseProperty);
			item.ClearValue(AdvancedTabItem.LayoutKindProperty);
			item.ClearValue(AdvancedTabItem.ContextContentTemplateProperty);

			// The layout kind is written back only when the tab's data context is a DockingWindow.
			if (item.DataContext is DockingWindow window)
				window.TabbedMdiLayoutKind = layoutKind;
		}

		base.ClearContainerForItemOverride(element);
	}

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> new DockingWindowContainerTabItem();

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control element, object? item, int index)
	{
		base.PrepareContainerForItemOverride(element, item, index);

		// Bindings are skipped when the container is the item itself and its layout is suspended.
		if (element is AdvancedTabItem tabItem &&
			item is DockingWindow tabWindow &&
			(tabItem != item || !tabItem.GetLayoutSuspended()))
		{
			tabItem.BindToProperty(AdvancedTabItem.FlashModeProperty, tabWindow, DockingWindow.TabFlashModeProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.FlashColorProperty, tabWindow, DockingWindow.TabFlashColorProperty, BindingMode.OneWay);
			tabItem.BindToProperty(ToolTip.TipProperty, tabWindow, DockingWindow.TabToolTipProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.IconProperty, tabWindow, DockingWindow.IconProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.IconTemplateProperty, tabWindow, DockingWindow.IconTemplateProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.CanCloseProperty, tabWindow, DockingWindow.CanCloseResolvedProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.ContextContentTemplateProperty, tabWindow, DockingWindow.TabbedMdiTabContextContentTemplateProperty, BindingMode.OneWay);
			tabItem.BindToProperty(AdvancedTabItem.TintColorProperty, tabWindow, DockingWindow.TabTintColorProperty, BindingMode.OneWay);
			// This binding is two-way, so a layout kind changed on the tab flows back into the
			// window's TabbedMdiLayoutKind.
			tabItem.BindToProperty(AdvancedTabItem.LayoutKindProperty, tabWindow, DockingWindow.TabbedMdiLayoutKindProperty, BindingMode.TwoWay);

			// Only document windows drive the tab's read-only state. For other windows, IsReadOnly
			// keeps its default value.
			if (tabWindow is DocumentWindow)
			{
				tabItem.BindToProperty(AdvancedTabItem.IsReadOnlyProperty, tabWindow, DocumentWindow.IsReadOnlyProperty, BindingMode.OneWay);
			}
		}
	}
}
