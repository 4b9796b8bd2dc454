using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a filtered, sorted and grouped view over a source collection.
/// </summary>
public interface ICollectionView : IEnumerable
{
	/// <summary>
	/// Gets or sets the predicate that decides whether an item is in the view, or <c>null</c> to keep every item.
	/// </summary>
	Predicate<object>? Filter { get; set; }

	/// <summary>
	/// Gets the groups of the items in the view.
	/// </summary>
	IReadOnlyList<CollectionViewGroup> Groups { get; }

	/// <summary>
	/// Gets a value indicating whether the view has a <see cref="Filter"/>.
	/// </summary>
	bool HasFilter { get; }

	/// <summary>
	/// Gets a value indicating whether the view groups its items.
	/// </summary>
	bool HasGroups { get; }

	/// <summary>
	/// Returns the distinct group names, in the order their first items appear.
	/// </summary>
	/// <param name="ignoreFilter">Whether the names of the groups of every source item are returned, rather than of the items that pass the <see cref="Filter"/>.</param>
	/// <returns>The group names.</returns>
	IEnumerable<string?> GetGroupNames(bool ignoreFilter);

	/// <summary>
	/// Rebuilds the view from its source.
	/// </summary>
	void Refresh();

	/// <summary>
	/// Returns the name of the group of an item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns>The group name, or <c>null</c> if the view does not group or the item is not of its type.</returns>
	string? ResolveGroupName(object item);
}
