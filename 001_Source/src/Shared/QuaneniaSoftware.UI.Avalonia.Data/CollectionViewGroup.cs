using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a group of items in an <see cref="ICollectionView"/>.
/// </summary>
public class CollectionViewGroup
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CollectionViewGroup"/> class.
	/// </summary>
	/// <param name="name">The group name.</param>
	/// <param name="items">The items of the group.</param>
	internal CollectionViewGroup(string? name, IReadOnlyList<object?> items)
	{
		this.Name = name;
		this.Items = items;
	}

	/// <summary>
	/// Gets the group name.
	/// </summary>
	public string? Name { get; }

	/// <summary>
	/// Gets the items of the group.
	/// </summary>
	public IReadOnlyList<object?> Items { get; }
}
