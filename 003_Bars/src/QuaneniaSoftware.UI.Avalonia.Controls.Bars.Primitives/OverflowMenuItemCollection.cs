namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using global::Avalonia;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;

	/// <summary>
	/// Represents a collection that contains groups of items that are used for identifying locations for menu items to be injected into an overflow menu.
	/// </summary>
	public class OverflowMenuItemCollection : AvaloniaObject, IEnumerable<object>, IList, INotifyCollectionChanged
	{
		/// <summary>
		/// Set through the public properties; each change clears the cached list so it is rebuilt.
		/// </summary>
		private IEnumerable<object> aboveMenuItems;
		private IEnumerable<object> belowMenuItems;
		/// <summary>
		/// Cached flattened list, or null until the next read rebuilds it from the three
		/// properties.
		/// </summary>
		private List<object> items;
		private object primaryMenuItem;

		/// <summary>
		/// Identifies the <see cref="AboveMenuItems"/> property.
		/// </summary>
		public static readonly DirectProperty<OverflowMenuItemCollection, IEnumerable<object>> AboveMenuItemsProperty =
			AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, IEnumerable<object>>(nameof(AboveMenuItems), o => o.AboveMenuItems, (o, v) => o.AboveMenuItems = v);

		/// <summary>
		/// Identifies the <see cref="BelowMenuItems"/> property.
		/// </summary>
		public static readonly DirectProperty<OverflowMenuItemCollection, IEnumerable<object>> BelowMenuItemsProperty =
			AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, IEnumerable<object>>(nameof(BelowMenuItems), o => o.BelowMenuItems, (o, v) => o.BelowMenuItems = v);

		/// <summary>
		/// Identifies the <see cref="PrimaryMenuItem"/> property.
		/// </summary>
		public static readonly DirectProperty<OverflowMenuItemCollection, object> PrimaryMenuItemProperty =
			AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, object>(nameof(PrimaryMenuItem), o => o.PrimaryMenuItem, (o, v) => o.PrimaryMenuItem = v);

		/// <summary>
		/// Occurs when the collection changes.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Invokes the <see cref="CollectionChanged"/> event.
		/// </summary>
		private void OnCollectionChanged() {
			// Drop the cache before raising Reset so handlers that read the collection during the
			// event see the new contents.
			items = null;
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Gets the items in the collection.
		/// </summary>
		private IList<object> Items {
			get {
				// The list is rebuilt on first read after a reset, in the order above, primary,
				// below. With two above items, a primary and one below item, Count is 4 and the
				// primary is at index 2. A null primary is skipped rather than stored as a null
				// entry, and null above or below sets add nothing.
				if (items == null) {
					items = new List<object>();
					if (aboveMenuItems != null)
						items.AddRange(aboveMenuItems);
					if (primaryMenuItem != null)
						items.Add(primaryMenuItem);
					if (belowMenuItems != null)
						items.AddRange(belowMenuItems);
				}
				// Changes made inside the above or below enumerables after the list is built are
				// not seen until one of the three properties is assigned again.
				return items;
			}
		}

		/// <summary>
		/// Gets or sets the menu items above where injected menu items are anchored.
		/// </summary>
		/// <value>The menu items above where injected menu items are anchored.</value>
		/// <remarks>If there are <see cref="AboveMenuItems"/>, then <see cref="PrimaryMenuItem"/> or <see cref="BelowMenuItems"/> must not be <see langword="null"/>.</remarks>
		public IEnumerable<object> AboveMenuItems {
			get { return aboveMenuItems; }
			// SetAndRaise raises a change only when the value differs, so assigning the same
			// instance again does not rebuild the list.
			set { SetAndRaise(AboveMenuItemsProperty, ref aboveMenuItems, value); }
		}

		/// <summary>
		/// Gets or sets the menu items below where injected menu items are anchored.
		/// </summary>
		/// <value>The menu items below where injected menu items are anchored.</value>
		/// <remarks>If there are <see cref="BelowMenuItems"/>, then <see cref="PrimaryMenuItem"/> or <see cref="AboveMenuItems"/> must not be <see langword="null"/>.</remarks>
		public IEnumerable<object> BelowMenuItems {
			get { return belowMenuItems; }
			set { SetAndRaise(BelowMenuItemsProperty, ref belowMenuItems, value); }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that iterates through the collection.</returns>
		public IEnumerator<object> GetEnumerator() {
			// A property change replaces the cached list instead of modifying it, so an enumerator
			// that is already running continues over the old contents.
			return Items.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that iterates through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		/// <param name="change">Information about the change.</param>
		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
			base.OnPropertyChanged(change);

			// Any of the three source properties changing invalidates the flattened view.
			switch (change.Property.Name) {
				case nameof(AboveMenuItems):
				case nameof(BelowMenuItems):
				case nameof(PrimaryMenuItem):
					OnCollectionChanged();
					break;
			}
		}

		#region 'IList' Implementation

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="value">The object to add to the collection.</param>
		/// <returns>The position into which the new element was inserted, or -1 to indicate that the item was not inserted into the collection.</returns>
		public int Add(object value) {
			// Contents come only from the three properties. Every IList mutator throws.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes all the items from the collection.
		/// </summary>
		public void Clear() {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether the collection contains a specific value.
		/// </summary>
		/// <param name="value">The object to locate in the collection.</param>
		/// <returns><see langword="true"/> if the <see cref="object"/> is found in the collection; otherwise, <see langword="false"/>.</returns>
		public bool Contains(object value) {
			return Items.Contains(value);
		}

		/// <summary>
		/// Copies the elements of the <see cref="ICollection"/> to an <see cref="Array"/>, starting at a particular <see cref="Array"/> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="ICollection"/>. The <see cref="Array"/> must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		public void CopyTo(Array array, int index) {
			((IList)Items).CopyTo(array, index);
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		/// <value>The number of items in the collection.</value>
		public int Count {
			get { return Items.Count; }
		}

		/// <summary>
		/// Retrieves the index of a specified object in the collection.
		/// </summary>
		/// <param name="value">The object to locate in the collection.</param>
		/// <returns>The index of value if found in the list; otherwise, -1.</returns>
		public int IndexOf(object value) {
			return Items.IndexOf(value);
		}

		/// <summary>
		/// Inserts an item to the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which <paramref name="value"/> should be inserted.</param>
		/// <param name="value">The object to insert into the collection.</param>
		public void Insert(int index, object value) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets a value indicating whether the collection has a fixed size.
		/// </summary>
		/// <value>Always <see langword="false"/>.</value>
		public bool IsFixedSize {
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		/// <value>Always <see langword="true"/>.</value>
		public bool IsReadOnly {
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether access to the <see cref="ICollection"/> is synchronized (thread safe).
		/// </summary>
		/// <value>Always <see langword="false"/>.</value>
		public bool IsSynchronized {
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the menu item to use the anchor to inject menu items.
		/// </summary>
		/// <value>The menu item to use the anchor to inject menu items.</value>
		/// <remarks>If none of <see cref="PrimaryMenuItem"/>, <see cref="AboveMenuItems"/>, or <see cref="BelowMenuItems"/> are <see langword="null"/>, <see cref="PrimaryMenuItem"/> will be the anchor; otherwise, the other properties will be used.</remarks>
		public object PrimaryMenuItem {
			get { return primaryMenuItem; }
			set { SetAndRaise(PrimaryMenuItemProperty, ref primaryMenuItem, value); }
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="value">The object to remove from the collection.</param>
		public void Remove(object value) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes the collection item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the collection item to remove.</param>
		public void RemoveAt(int index) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="ICollection"/>.
		/// </summary>
		/// <value>An object that can be used to synchronize access to the <see cref="ICollection"/>.</value>
		public object SyncRoot {
			get { return this; }
		}

		/// <summary>
		/// Gets or sets the object stored at the specified index.
		/// </summary>
		/// <param name="index">The index of the object to retrieve.</param>
		/// <returns>The object stored at the specified index.</returns>
		public object this[int index] {
			// The index follows the above, primary, below order. An out-of-range index throws from
			// the underlying list.
			get { return Items[index]; }
			set { throw new NotSupportedException(); }
		}

		#endregion 'IList' Implementation

	}
}
