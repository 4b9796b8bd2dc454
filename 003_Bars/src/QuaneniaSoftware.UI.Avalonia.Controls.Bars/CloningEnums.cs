using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies which element is cloned when a control is added to the Quick Access Toolbar.
/// </summary>
public enum CloneToRibbonQuickAccessToolBarStrategy
{
	/// <summary>The control itself is cloned.</summary>
	Self,

	/// <summary>The control's parent (for example its gallery or popup button) is cloned.</summary>
	Parent,
}

/// <summary>
/// Specifies which parts of a ribbon's customization a <see cref="RibbonSerializer"/> saves and restores.
/// </summary>
[Flags]
public enum RibbonSerializerOptions
{
	/// <summary>Nothing.</summary>
	None = 0,

	/// <summary>The layout mode.</summary>
	LayoutMode = 1,

	/// <summary>Whether the ribbon is minimized.</summary>
	MinimizedState = 2,

	/// <summary>Whether labels are allowed on the Quick Access Toolbar.</summary>
	QuickAccessToolBarAllowLabels = 4,

	/// <summary>The items of the Quick Access Toolbar.</summary>
	QuickAccessToolBarItems = 8,

	/// <summary>The location of the Quick Access Toolbar.</summary>
	QuickAccessToolBarLocation = 16,

	/// <summary>The mode of the Quick Access Toolbar.</summary>
	QuickAccessToolBarMode = 32,

	/// <summary>Everything.</summary>
	All = LayoutMode | MinimizedState | QuickAccessToolBarAllowLabels | QuickAccessToolBarItems | QuickAccessToolBarLocation | QuickAccessToolBarMode,
}
