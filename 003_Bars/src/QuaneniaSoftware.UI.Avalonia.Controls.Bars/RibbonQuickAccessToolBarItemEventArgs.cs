using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>Represents the event data for the <see cref="Ribbon.QuickAccessToolBarItemAdded"/> event.</summary>
	public class RibbonQuickAccessToolBarItemAddedEventArgs : RoutedEventArgs {
		
		#region Data Members
		
		/// <summary>
		/// Both fields are fixed at construction and neither is checked, so a null key or item
		/// reaches handlers unchanged.
		/// </summary>
		private readonly string key;
		private readonly object item;
		
		#endregion
		
		#region Constructor
		
		/// <summary>Initializes a new instance of the <see cref="RibbonQuickAccessToolBarItemAddedEventArgs"/> class.</summary>
		/// <param name="key">The key for the item.</param>
		/// <param name="item">The item that was added.</param>
		public RibbonQuickAccessToolBarItemAddedEventArgs(string key, object item) {
			// The routed event is fixed here, so these args can only be raised as the item-added
			// event and the caller never sets it.
			this.RoutedEvent = Ribbon.QuickAccessToolBarItemAddedEvent;
			this.key  = key;
			this.item = item;
		}

		#endregion

		#region Key Property

		/// <summary>Gets the value for the <see cref="Key"/> property.</summary>
		/// <value>The value for the <see cref="Key"/> property.</value>
		public string Key {
			get { return this.key; }
		}

		#endregion

		#region Item Property

		/// <summary>Gets the value for the <see cref="Item"/> property.</summary>
		/// <value>The value for the <see cref="Item"/> property.</value>
		public object Item {
			get { return this.item; }
		}

		#endregion
	}

	/// <summary>Represents the event data for the <see cref="Ribbon.QuickAccessToolBarItemAdding"/> event.</summary>
	public class RibbonQuickAccessToolBarItemAddingEventArgs : CancelRoutedEventArgs {
		
		#region Data Members
		
		private readonly string key;
		private object item;
		
		#endregion
		
		#region Constructor
		
		/// <summary>Initializes a new instance of the <see cref="RibbonQuickAccessToolBarItemAddingEventArgs"/> class.</summary>
		/// <param name="key">The key for the item.</param>
		/// <param name="item">The item that is added.</param>
		public RibbonQuickAccessToolBarItemAddingEventArgs(string key, object item) {
			// These args are always bound to the item-adding event.
			this.RoutedEvent = Ribbon.QuickAccessToolBarItemAddingEvent;
			this.key  = key;
			// The writable Item property is assigned here. Unlike the added-event args, a handler
			// can replace the item, while the key stays fixed.
			this.Item = item;
		}

		#endregion

		#region Key Property

		/// <summary>Gets the value for the <see cref="Key"/> property.</summary>
		/// <value>The value for the <see cref="Key"/> property.</value>
		public string Key {
			get { return this.key; }
		}

		#endregion

		#region Item Property

		/// <summary>Gets or sets the value for the <see cref="Item"/> property.</summary>
		/// <value>The value for the <see cref="Item"/> property.</value>
		public object Item {
			get { return this.item; }
			set { this.item = value; }
		}

		#endregion
	}
}
