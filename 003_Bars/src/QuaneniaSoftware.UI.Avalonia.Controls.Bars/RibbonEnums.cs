namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the layout mode of a <see cref="Ribbon"/> and its items.
/// </summary>
public enum RibbonLayoutMode
{
	/// <summary>The classic layout, where groups arrange their items in up to three rows.</summary>
	Classic,

	/// <summary>The simplified layout, where groups arrange their items in a single row.</summary>
	Simplified,
}

/// <summary>
/// Specifies whether the Quick Access Toolbar of a <see cref="Ribbon"/> is shown.
/// </summary>
public enum RibbonQuickAccessToolBarMode
{
	/// <summary>The ribbon has no Quick Access Toolbar.</summary>
	None,

	/// <summary>The Quick Access Toolbar is hidden, but the user may show it.</summary>
	Hidden,

	/// <summary>The Quick Access Toolbar is visible.</summary>
	Visible,
}

/// <summary>
/// Specifies where the Quick Access Toolbar of a <see cref="Ribbon"/> is located.
/// </summary>
public enum RibbonQuickAccessToolBarLocation
{
	/// <summary>Above the ribbon (in the title bar when hosted externally).</summary>
	Above,

	/// <summary>Below the ribbon.</summary>
	Below,
}

/// <summary>
/// Specifies the alignment of an item within the header of a <see cref="RibbonBackstage"/>.
/// </summary>
public enum RibbonBackstageHeaderAlignment
{
	/// <summary>The item is aligned to the top of the header.</summary>
	Top,

	/// <summary>The item is aligned to the bottom of the header.</summary>
	Bottom,
}

/// <summary>
/// Specifies when the labels of ribbon groups are displayed.
/// </summary>
public enum RibbonGroupLabelMode
{
	/// <summary>Group labels are shown in the classic layout and hidden in the simplified layout.</summary>
	Default,

	/// <summary>Group labels are never shown.</summary>
	Hidden,
}

/// <summary>
/// Specifies how a ribbon group panel arranges its items.
/// </summary>
public enum RibbonGroupPanelLayoutMode
{
	/// <summary>Items are stacked in a single row.</summary>
	Stacking,

	/// <summary>Items are arranged in two rows.</summary>
	TwoRow,

	/// <summary>Items are arranged in three rows.</summary>
	ThreeRow,
}

/// <summary>
/// Specifies when separators are displayed between the items of a <see cref="RibbonControlGroup"/>.
/// </summary>
public enum RibbonControlGroupSeparatorMode
{
	/// <summary>The default behavior of the control group.</summary>
	Default,

	/// <summary>Separators are always displayed.</summary>
	Always,

	/// <summary>Separators are never displayed.</summary>
	Never,

	/// <summary>Separators are displayed when stacking and the neighboring items have the same variant size.</summary>
	StackingNeighborSameVariantSize,

	/// <summary>Separators are displayed when stacking and the neighboring items have a different variant size.</summary>
	StackingNeighborDifferentVariantSize,

	/// <summary>Separators are displayed only in a two-row multi-row layout.</summary>
	MultiRowTwoRowOnly,

	/// <summary>Separators are displayed only in a three-row multi-row layout.</summary>
	MultiRowThreeRowOnly,
}
