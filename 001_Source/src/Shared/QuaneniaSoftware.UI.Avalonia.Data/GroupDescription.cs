using System;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Describes how the items of a <see cref="CollectionView{T}"/> are grouped.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public class GroupDescription<T>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="GroupDescription{T}"/> class.
	/// </summary>
	/// <param name="groupNameSelector">Returns the group name of an item.</param>
	public GroupDescription(Func<T?, string> groupNameSelector)
		=> this.GroupNameSelector = groupNameSelector;

	/// <summary>
	/// Gets the function that returns the group name of an item.
	/// </summary>
	internal Func<T?, string> GroupNameSelector { get; }
}
