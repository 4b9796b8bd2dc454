using System;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Describes one sort key of a <see cref="CollectionView{T}"/>.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public class SortDescription<T>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SortDescription{T}"/> class.
	/// </summary>
	/// <param name="keySelector">Returns the comparable key of an item.</param>
	/// <param name="direction">The sort direction.</param>
	public SortDescription(Func<T, object?> keySelector, ListSortDirection direction)
	{
		this.KeySelector = keySelector;
		this.Direction = direction;
	}

	/// <summary>
	/// Gets the sort direction.
	/// </summary>
	internal ListSortDirection Direction { get; }

	/// <summary>
	/// Gets the function that returns the comparable key of an item.
	/// </summary>
	internal Func<T, object?> KeySelector { get; }
}
