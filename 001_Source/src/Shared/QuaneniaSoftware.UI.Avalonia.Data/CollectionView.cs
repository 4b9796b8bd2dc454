using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a filtered, sorted, grouped and size-limited view over a source collection, rebuilt by <see cref="Refresh"/>.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public class CollectionView<T> : ReadOnlyObservableCollection<object?>, ICollectionView
{
	private readonly IEnumerable<T> source;
	private readonly DeferrableObservableCollection<CollectionViewGroup> groups = new();
	private Predicate<object>? filter;
	private int maxItemCount = int.MaxValue;

	/// <summary>
	/// Initializes a new instance of the <see cref="CollectionView{T}"/> class.
	/// </summary>
	/// <param name="source">The source collection, enumerated again on each <see cref="Refresh"/>.</param>
	public CollectionView(IEnumerable<T> source)
		: base(new DeferrableObservableCollection<object?>())
	{
		this.source = source;
		this.Groups = new ReadOnlyObservableCollection<CollectionViewGroup>(this.groups);
		this.SortDescriptions.CollectionChanged += this.OnDescriptionsChanged;
		this.GroupDescriptions.CollectionChanged += this.OnDescriptionsChanged;
		this.Refresh();
	}

	/// <inheritdoc/>
	public Predicate<object>? Filter
	{
		get => this.filter;
		set
		{
			this.filter = value;
			this.Refresh();
		}
	}

	/// <summary>
	/// Gets the descriptions of the grouping; the first one decides the groups.
	/// </summary>
	public ObservableCollection<GroupDescription<T>> GroupDescriptions { get; } = new();

	/// <inheritdoc/>
	public IReadOnlyList<CollectionViewGroup> Groups { get; }

	/// <inheritdoc/>
	public bool HasFilter => this.filter != null;

	/// <inheritdoc/>
	public bool HasGroups => this.GroupDescriptions.Count > 0;

	/// <summary>
	/// Gets or sets the largest number of items in the view, taken after filtering and sorting.
	/// </summary>
	public int MaxItemCount
	{
		get => this.maxItemCount;
		set
		{
			if (this.maxItemCount != value)
			{
				this.maxItemCount = value;
				this.Refresh();
			}
		}
	}

	/// <summary>
	/// Gets the descriptions of the sort keys, applied in order.
	/// </summary>
	public ObservableCollection<SortDescription<T>> SortDescriptions { get; } = new();

	/// <inheritdoc/>
	public IEnumerable<string?> GetGroupNames(bool ignoreFilter)
		=> ignoreFilter
			? this.source.Select(x => this.ResolveGroupName(x!)).Distinct()
			: this.groups.Select(x => x.Name);

	/// <inheritdoc/>
	public void Refresh()
	{
		IEnumerable<T> items = this.source;
		if (this.filter is { } predicate)
			items = items.Where(x => predicate(x!));

		IOrderedEnumerable<T>? ordered = null;
		foreach (var sort in this.SortDescriptions)
		{
			var ascending = sort.Direction == ListSortDirection.Ascending;
			if (ordered == null)
				ordered = ascending ? items.OrderBy(sort.KeySelector, Comparer<object?>.Default) : items.OrderByDescending(sort.KeySelector, Comparer<object?>.Default);
			else
				ordered = ascending ? ordered.ThenBy(sort.KeySelector, Comparer<object?>.Default) : ordered.ThenByDescending(sort.KeySelector, Comparer<object?>.Default);
		}

		var result = (ordered ?? items).Take(this.maxItemCount).ToList();
		ResetTo((DeferrableObservableCollection<object?>)this.Items, result.Select(x => (object?)x));
		ResetTo(this.groups, this.HasGroups
			? result.GroupBy(x => this.GroupDescriptions[0].GroupNameSelector(x)).Select(x => new CollectionViewGroup(x.Key, x.Cast<object?>().ToList()))
			: Enumerable.Empty<CollectionViewGroup>());
	}

	/// <inheritdoc/>
	public string? ResolveGroupName(object item)
		=> this.HasGroups && item is T typedItem ? this.GroupDescriptions[0].GroupNameSelector(typedItem) : null;

	/// <summary>
	/// Rebuilds the view when a sort or group description is added or removed.
	/// </summary>
	private void OnDescriptionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
		=> this.Refresh();

	/// <summary>
	/// Replaces the content of a collection, with a single reset notification.
	/// </summary>
	private static void ResetTo<TItem>(DeferrableObservableCollection<TItem> collection, IEnumerable<TItem> items)
	{
		collection.BeginUpdate();
		collection.Clear();
		collection.AddRange(items);
		collection.EndUpdate();
	}
}
