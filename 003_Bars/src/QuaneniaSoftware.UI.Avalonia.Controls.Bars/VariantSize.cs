namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the size variant of a bar item, ordered from the smallest to the largest.
/// </summary>
public enum VariantSize
{
	/// <summary>The item is collapsed (not displayed, or moved into an overflow menu).</summary>
	Collapsed,

	/// <summary>The small size, usually a small icon with an optional label.</summary>
	Small,

	/// <summary>The medium size, usually a small icon with a label.</summary>
	Medium,

	/// <summary>The large size, usually a large icon with a label below it.</summary>
	Large,
}

/// <summary>
/// Specifies which variant sizes an item supports.
/// </summary>
public enum ItemVariantBehavior
{
	/// <summary>All variant sizes are supported.</summary>
	All,

	/// <summary>Only the small variant size is supported.</summary>
	AlwaysSmall,

	/// <summary>Only the medium variant size is supported.</summary>
	AlwaysMedium,

	/// <summary>Only the large variant size is supported.</summary>
	AlwaysLarge,

	/// <summary>All variant sizes except small are supported.</summary>
	NeverSmall,

	/// <summary>All variant sizes except medium are supported.</summary>
	NeverMedium,

	/// <summary>All variant sizes except large are supported.</summary>
	NeverLarge,
}

/// <summary>
/// Specifies whether an item may collapse into an overflow menu.
/// </summary>
public enum ItemCollapseBehavior
{
	/// <summary>The item collapses when space runs out.</summary>
	Default,

	/// <summary>The item never collapses.</summary>
	Never,

	/// <summary>The item is always collapsed.</summary>
	Always,
}
