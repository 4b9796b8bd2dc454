using System.Collections.Generic;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an item that can be displayed in several variant sizes.
/// </summary>
public interface IVariantSizeItem
{
	/// <summary>
	/// Gets the locator that identifies the item, used by <see cref="ISizeVariant.TargetKey"/>.
	/// </summary>
	string? Key { get; }

	/// <summary>
	/// Gets or sets the current variant size.
	/// </summary>
	VariantSize VariantSize { get; set; }

	/// <summary>
	/// Gets or sets the index of the current step within the current variant size.
	/// </summary>
	int VariantStepIndex { get; set; }

	/// <summary>
	/// Returns the number of steps the item supports within a variant size.
	/// </summary>
	/// <param name="variantSize">The variant size.</param>
	/// <returns>The number of steps.</returns>
	int GetVariantStepCount(VariantSize variantSize);

	/// <summary>
	/// Returns whether the item supports a variant size.
	/// </summary>
	/// <param name="container">The container in which the item resides, if any.</param>
	/// <param name="variantSize">The variant size.</param>
	/// <returns><c>true</c> if the variant size is supported; otherwise, <c>false</c>.</returns>
	bool IsVariantSizeSupported(IVariantSizeItemContainer? container, VariantSize variantSize);

	/// <summary>
	/// Measures the item in its current variant size.
	/// </summary>
	/// <param name="container">The container in which the item resides.</param>
	/// <param name="availableSize">The available size.</param>
	/// <returns>The desired size of the item.</returns>
	Size MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize);
}

/// <summary>
/// Represents a variant size item that contains other variant size items.
/// </summary>
public interface ISubContainerVariantSizeItem : IVariantSizeItem
{
	/// <summary>
	/// Gets or sets whether some contained items have overflowed.
	/// </summary>
	bool HasOverflowedItems { get; set; }

	/// <summary>
	/// Gets whether the item acts as a sub-container of the items that follow it.
	/// </summary>
	bool IsSubContainer { get; }

	/// <summary>
	/// Gets whether overflowed items are shown by this item itself instead of the container.
	/// </summary>
	bool OverflowsToSelf { get; }
}

/// <summary>
/// Represents a container that sizes its items through variant sizes.
/// </summary>
public interface IVariantSizeItemContainer : IOrientedElement
{
	/// <summary>
	/// Gets or sets whether some items have overflowed.
	/// </summary>
	bool HasOverflowedItems { get; set; }

	/// <summary>
	/// Gets the variant size items, in order.
	/// </summary>
	IEnumerable<IVariantSizeItem> Items { get; }

	/// <summary>
	/// Gets the custom variants that define the order in which items change size, if any.
	/// </summary>
	IEnumerable<IVariant>? Variants { get; }

	/// <summary>
	/// Applies the variant sizes that make the items fit the available size.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <returns>The size the items need.</returns>
	Size ApplyVariantSizing(Size availableSize);
}

/// <summary>
/// Represents a variant (a size variant or a set of them).
/// </summary>
public interface IVariant
{
}

/// <summary>
/// Represents a variant that sets one item to a variant size.
/// </summary>
public interface ISizeVariant : IVariant
{
	/// <summary>
	/// Gets the variant size to apply.
	/// </summary>
	VariantSize Size { get; }

	/// <summary>
	/// Gets the key of the item to size.
	/// </summary>
	string? TargetKey { get; }
}

/// <summary>
/// Represents a variant that applies several size variants at once.
/// </summary>
public interface IVariantSet : IVariant
{
	/// <summary>
	/// Gets the size variants of the set.
	/// </summary>
	IEnumerable<ISizeVariant> SizeVariants { get; }
}
