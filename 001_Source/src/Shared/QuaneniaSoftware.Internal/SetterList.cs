using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// A list created from the items it is given.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
internal class SetterList<T> : List<T>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SetterList{T}"/> class.
	/// </summary>
	/// <param name="items">The items of the list.</param>
	public SetterList(params T[] items)
		: base(items)
	{
	}
}
