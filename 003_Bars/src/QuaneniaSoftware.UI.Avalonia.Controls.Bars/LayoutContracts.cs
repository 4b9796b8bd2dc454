using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an item that may take the remaining space of its panel (star sizing).
/// </summary>
public interface ISupportsStarSizing
{
	/// <summary>
	/// Gets whether the item may be star-sized.
	/// </summary>
	bool IsStarSizingAllowed { get; }
}

/// <summary>
/// Represents a bar items control whose items may overflow into an overflow panel.
/// </summary>
public interface IOverflowingBarItemsControl : IOverflowingItemsControl, IOrientedElement
{
	/// <summary>
	/// Gets whether some items have overflowed.
	/// </summary>
	bool IsOverflowed { get; }

	/// <summary>
	/// Gets the distance between the items.
	/// </summary>
	double ItemSpacing { get; }
}

/// <summary>
/// Specifies when a child of an overflowing inline panel is visible.
/// </summary>
public enum OverflowVisibilityMode
{
	/// <summary>The child is always visible.</summary>
	Default,

	/// <summary>The child is visible only while items have overflowed.</summary>
	VisibleWhenOverflowed,

	/// <summary>The child is collapsed while items have overflowed.</summary>
	CollapsedWhenOverflowed,

	/// <summary>The child is never visible.</summary>
	NeverVisible,
}

/// <summary>
/// Specifies where a panel should add extra spacing around an item.
/// </summary>
[Flags]
public enum PanelSpacingSuggestion
{
	/// <summary>No extra spacing.</summary>
	None = 0,

	/// <summary>Extra spacing before the item.</summary>
	Before = 1,

	/// <summary>Extra spacing after the item.</summary>
	After = 2,

	/// <summary>Extra spacing before and after the item.</summary>
	Both = Before | After,

	/// <summary>Extra spacing before the first item of a group, which the parent panel adds before the group.</summary>
	BeforeFirst = Before,

	/// <summary>Extra spacing after the last item of a group, which the parent panel adds after the group.</summary>
	AfterLast = After,
}
