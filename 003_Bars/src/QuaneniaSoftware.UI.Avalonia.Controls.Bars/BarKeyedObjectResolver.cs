using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Finds the bar items (controls or data items) of a <see cref="Ribbon"/> by their keys.
/// </summary>
internal static class BarKeyedObjectResolver
{
	/// <summary>
	/// Finds the item of a ribbon that has a key, searching its tabs, groups and items, the common items of its
	/// Quick Access Toolbar, its application button and its backstage (but not the Quick Access Toolbar's own items).
	/// </summary>
	/// <param name="ribbon">The ribbon.</param>
	/// <param name="key">The key.</param>
	/// <returns>The control or data item with the key, or <c>null</c> if there is none.</returns>
	public static object? Find(Ribbon ribbon, string key)
	{
		var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
		return FindIn(ribbon, key, visited)
			?? FindIn(ribbon.QuickAccessToolBar?.CommonItems, key, visited)
			?? FindIn(ribbon.ApplicationButton, key, visited)
			?? FindIn(ribbon.Backstage, key, visited);
	}

	/// <summary>
	/// Returns the key of a data item (not an <see cref="AvaloniaObject"/>): the value of its public string <c>Key</c>
	/// property, such as a view model's.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns>The key, or <c>null</c> if the item has none.</returns>
	public static string? GetObjectKey(object item)
	{
		var property = TypeDescriptor.GetProperties(item)["Key"];
		return (property?.PropertyType == typeof(string)) ? (string?)property.GetValue(item) : null;
	}

	/// <summary>
	/// Searches an object, its logical descendants and the data items of its items controls for a key.
	/// </summary>
	private static object? FindIn(object? obj, string key, HashSet<object> visited)
	{
		if ((obj is null) || (obj is string) || !visited.Add(obj))
			return null;

		if (obj is AvaloniaObject avaloniaObject)
		{
			// The Quick Access Toolbar's items are clones of the items being searched for
			if ((obj is RibbonQuickAccessToolBar) || BarControlService.GetIsInRibbonQuickAccessToolBar(avaloniaObject))
				return null;

			if (BarControlService.GetKey(avaloniaObject) == key)
				return obj;

			if (obj is ILogical logical)
			{
				foreach (var child in logical.LogicalChildren)
				{
					if (FindIn(child, key, visited) is { } found)
						return found;
				}
			}

			if (obj is ItemsControl itemsControl)
			{
				foreach (var item in itemsControl.Items)
				{
					if (FindIn(item, key, visited) is { } found)
						return found;
				}
			}

			return null;
		}

		if (obj is IEnumerable enumerable)
		{
			foreach (var item in enumerable)
			{
				if (FindIn(item, key, visited) is { } found)
					return found;
			}

			return null;
		}

		return (GetObjectKey(obj) == key) ? obj : null;
	}
}
