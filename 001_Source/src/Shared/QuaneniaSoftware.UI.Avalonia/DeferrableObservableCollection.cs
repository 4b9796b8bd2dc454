using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// An observable collection whose change notifications can be deferred during a batch of changes.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public class DeferrableObservableCollection<T> : ObservableCollection<T>
{
	private int updateCount;
	private bool isChanged;

	/// <summary>
	/// Initializes a new instance of the <see cref="DeferrableObservableCollection{T}"/> class.
	/// </summary>
	public DeferrableObservableCollection()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DeferrableObservableCollection{T}"/> class.
	/// </summary>
	/// <param name="items">The initial items, or <c>null</c>.</param>
	/// <param name="beginUpdate"><c>true</c> to start in a deferred update, ended by <see cref="EndUpdate"/>.</param>
	public DeferrableObservableCollection(IEnumerable<T>? items, bool beginUpdate)
		: base(items ?? [])
	{
		if (beginUpdate)
			this.BeginUpdate();
	}

	private bool IsUpdating => this.updateCount > 0;

	/// <summary>
	/// Adds items to the end of the collection.
	/// </summary>
	/// <param name="items">The items.</param>
	public void AddRange(IEnumerable<T> items)
	{
		foreach (var item in items)
			this.Add(item);
	}

	/// <summary>
	/// Starts deferring change notifications, until the matching <see cref="EndUpdate"/>.
	/// </summary>
	public void BeginUpdate()
		=> this.updateCount++;

	/// <summary>
	/// Ends deferring change notifications; when the last update ends, raises one reset notification if the collection changed.
	/// </summary>
	public void EndUpdate()
	{
		if (this.updateCount == 0 || --this.updateCount > 0 || !this.isChanged)
			return;

		this.isChanged = false;
		base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
		base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
		base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	/// <inheritdoc/>
	protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
	{
		if (this.IsUpdating)
			this.isChanged = true;
		else
			base.OnCollectionChanged(e);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(PropertyChangedEventArgs e)
	{
		if (!this.IsUpdating)
			base.OnPropertyChanged(e);
	}
}
