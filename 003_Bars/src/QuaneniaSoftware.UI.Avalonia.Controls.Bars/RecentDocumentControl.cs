using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a recently used document list control.
	/// </summary>
	/// <remarks>Use the <see cref="RecentDocumentItem"/> children to add items to this control.</remarks>
	/// <threadsafety static="true" instance="false"/>
	public class RecentDocumentControl : ItemsControl
	{
		#region Private Fields

		/// <summary>
		/// Stays null until there are documents. Once created it is reused, and ItemsSource then
		/// holds either this view or its Groups, depending on AllowGrouping.
		/// </summary>
		private Data.CollectionView<RecentDocumentItem>? _collectionView;

		#endregion

		#region Static Constructor

		// Register dependency properties and class handlers
		static RecentDocumentControl()
		{
			AllowGroupingProperty = AvaloniaProperty.Register<RecentDocumentControl, bool>(nameof(AllowGrouping), true);
			// Re-running EnsureCollectionView switches ItemsSource between the grouped and flat
			// forms of the same view.
			AllowGroupingProperty.Changed.AddClassHandler<RecentDocumentControl>(new Action<RecentDocumentControl, AvaloniaPropertyChangedEventArgs>((x, _) => x.EnsureCollectionView()));

			// The default header text is read from resources once, when the type initializes.
			// Later culture changes do not alter it.
			DateTimeColumnTextProperty = AvaloniaProperty.Register<RecentDocumentControl, string>(nameof(DateTimeColumnText), SR.GetString(SRName.UIRecentDocumentControlDateTimeColumnText));

			GroupContainerThemeProperty = AvaloniaProperty.Register<RecentDocumentControl, ControlTheme?>("GroupContainerTheme");

			GroupHeaderTemplateProperty = AvaloniaProperty.Register<RecentDocumentControl, IDataTemplate?>(nameof(GroupHeaderTemplate));

			KeyTipTextProperty = AvaloniaProperty.Register<RecentDocumentControl, string?>(
				nameof(KeyTipText),
				defaultValue: "R",
				validate: KeyTipService.ValidateKeyTipTextPropertyValue);
			KeyTipTextProperty.Changed.AddClassHandler<RecentDocumentControl>(new Action<RecentDocumentControl, AvaloniaPropertyChangedEventArgs>((x, _) => x.OnKeyTipTextChanged()));

			MaxDocumentCountProperty = AvaloniaProperty.Register<RecentDocumentControl, int>(nameof(MaxDocumentCount), 16);
			MaxDocumentCountProperty.Changed.AddClassHandler<RecentDocumentControl>(new Action<RecentDocumentControl, AvaloniaPropertyChangedEventArgs>((x, _) => x.OnMaxDocumentCountChanged()));

			NameColumnTextProperty = AvaloniaProperty.Register<RecentDocumentControl, string>(nameof(NameColumnText), SR.GetString(SRName.UIRecentDocumentControlNameColumnText));

			OpenCommandProperty = AvaloniaProperty.Register<RecentDocumentControl, ICommand?>(nameof(OpenCommand));
			OpenCommandProperty.Changed.AddClassHandler<RecentDocumentControl>(new Action<RecentDocumentControl, AvaloniaPropertyChangedEventArgs>((x, _) => x.OnOpenCommandChanged()));

			RecentDocumentThemeProperty = AvaloniaProperty.Register<RecentDocumentControl, ControlTheme?>(nameof(RecentDocumentTheme));

			UseLargeSizeProperty = AvaloniaProperty.Register<RecentDocumentControl, bool>(nameof(UseLargeSize), true);
		}

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RecentDocumentControl"/> class.
		/// </summary>
		public RecentDocumentControl()
		{
			// This usually returns early, because the Items children are not yet added.
			// OnApplyTemplate makes the real attempt.
			EnsureCollectionView();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets whether to allow grouping.
		/// </summary>
		/// <value><see langword="true"/> if grouping is allowed; otherwise, <see langword="false"/>.</value>
		public bool AllowGrouping
		{
			get => GetValue(AllowGroupingProperty);
			set => SetValue(AllowGroupingProperty, value);
		}

		/// <summary>
		/// Gets or sets the last opened column's header text.
		/// </summary>
		/// <value>
		/// The last opened column's header text.
		/// </value>
		public string DateTimeColumnText
		{
			get => GetValue(DateTimeColumnTextProperty);
			set => SetValue(DateTimeColumnTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the theme to use for item group containers.
		/// </summary>
		/// <value>
		/// The theme to use for item group containers.
		/// </value>
		/// <remarks>
		/// Providing <see langword="null"/> to this property signifies to use themes associated with the global <see cref="QuaneniaSoftware.UI.Avalonia.Themes.Fluent.FluentTheme"/>.
		/// </remarks>
		public ControlTheme? GroupContainerTheme
		{
			get => GetValue(GroupContainerThemeProperty);
			set => SetValue(GroupContainerThemeProperty, value);
		}

		/// <summary>
		/// Gets or sets the template to use for the header of the item groups.
		/// </summary>
		/// <value>
		/// The template to use for the header of the item groups.
		/// </value>
		public IDataTemplate? GroupHeaderTemplate
		{
			get => GetValue(GroupHeaderTemplateProperty);
			set => SetValue(GroupHeaderTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the short KeyTip text value.
		/// </summary>
		/// <value>
		/// The short KeyTip text value.
		/// The default value is "R."
		/// </value>
		public string? KeyTipText
		{
			get => GetValue(KeyTipTextProperty);
			set => SetValue(KeyTipTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the maximum number of recent documents to display at one time.
		/// </summary>
		/// <value>
		/// The maximum number of recent documents to display at one time.
		/// The default value is 16.
		/// </value>
		public int MaxDocumentCount
		{
			get => GetValue(MaxDocumentCountProperty);
			set => SetValue(MaxDocumentCountProperty, value);
		}

		/// <summary>
		/// Gets or sets the document name column's header text.
		/// </summary>
		/// <value>
		/// The document name column's header text.
		/// </value>
		public string NameColumnText
		{
			get => GetValue(NameColumnTextProperty);
			set => SetValue(NameColumnTextProperty, value);
		}

		/// <summary>
		/// Gets or sets the command to execute when a recent document is clicked.
		/// </summary>
		/// <value>
		/// The command to execute when a recent document is clicked.
		/// </value>
		public ICommand? OpenCommand
		{
			get => GetValue(OpenCommandProperty);
			set => SetValue(OpenCommandProperty, value);
		}

		/// <summary>
		/// Gets or sets the theme to use for recent document controls.
		/// </summary>
		/// <value>
		/// The theme to use for recent document controls.
		/// </value>
		/// <remarks>
		/// Providing <see langword="null"/> to this property signifies to use themes associated with the global <see cref="QuaneniaSoftware.UI.Avalonia.Themes.Fluent.FluentTheme"/>.
		/// </remarks>
		public ControlTheme? RecentDocumentTheme
		{
			get => GetValue(RecentDocumentThemeProperty);
			set => SetValue(RecentDocumentThemeProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the large size for the control is used.
		/// </summary>
		/// <value>
		/// <see langword="true"/> to use the large size; otherwise, <see langword="false"/>.
		/// </value>
		public bool UseLargeSize
		{
			get => GetValue(UseLargeSizeProperty);
			set => SetValue(UseLargeSizeProperty, value);
		}

		#endregion

		#region Public AvaloniaProperty Properties

		public static readonly StyledProperty<bool> AllowGroupingProperty;

		public static readonly StyledProperty<string> DateTimeColumnTextProperty;

		public static readonly StyledProperty<string?> KeyTipTextProperty;

		public static readonly StyledProperty<int> MaxDocumentCountProperty;

		public static readonly StyledProperty<string> NameColumnTextProperty;

		public static readonly StyledProperty<ICommand?> OpenCommandProperty;

		public static readonly StyledProperty<ControlTheme?> GroupContainerThemeProperty;

		public static readonly StyledProperty<IDataTemplate?> GroupHeaderTemplateProperty;

		public static readonly StyledProperty<ControlTheme?> RecentDocumentThemeProperty;

		public static readonly StyledProperty<bool> UseLargeSizeProperty;

		#endregion

		#region Private Methods

		/// <summary>
		/// Pinned documents sort first, then the most recently opened. MaxItemCount limits how many
		/// are shown.
		/// </summary>
		private Data.CollectionView<RecentDocumentItem> CreateCollection(IEnumerable source)
		{
			// Verify the source
			if (source is not IEnumerable<RecentDocumentItem> sourceAsList)
			{
				try
				{
					sourceAsList = source.Cast<RecentDocumentItem>();
				}
				catch (InvalidCastException ex)
				{
					throw new InvalidCastException("The Items or ItemsSource properties of RecentDocumentControl must be populated with RecentDocumentItem types only.", ex);
				}
			}

			// Initialize the collection
			return new Data.CollectionView<RecentDocumentItem>(sourceAsList) {
				MaxItemCount = this.MaxDocumentCount,
				SortDescriptions = {
					new Data.SortDescription<RecentDocumentItem>(x => x.IsPinned ? 0 : 1, ListSortDirection.Ascending),
					new Data.SortDescription<RecentDocumentItem>(x => x.LastOpenedDateTime, ListSortDirection.Descending)
				},
				GroupDescriptions = { new Data.GroupDescription<RecentDocumentItem>(GetGroupName) }
			};
		}

		/// <summary>
		/// Pinned takes priority over any date. DateTime.MinValue counts as "no date" and falls
		/// through to the Other group.
		/// </summary>
		private string GetGroupName(RecentDocumentItem? item)
		{
			if (item != null)
			{
				if (item.IsPinned)
					return SR.GetString(SRName.UIRecentDocumentGroupPinnedText);
				if (item.LastOpenedDateTime > DateTime.MinValue)
				{
					// Group names depend on the local clock, and they are only recomputed when the
					// view is refreshed.
					var today = DateTime.Now.Date;
					// Only the calendar dates are compared, not the times. Opened at 23:59
					// yesterday and viewed at 00:01 today gives 1 day, so the Yesterday group.
					var timeSpan = today.Subtract(item.LastOpenedDateTime.Date);
					switch (timeSpan.Days)
					{
						case 0:
							return SR.GetString(SRName.UIRecentDocumentGroupTodayText);
						case 1:
							return SR.GetString(SRName.UIRecentDocumentGroupYesterdayText);
						// Days is negative for dates after today, so those land here and are
						// checked against Now. A time later today still gives 0 days and goes to
						// Today, not Future.
						default:
							return item.LastOpenedDateTime > DateTime.Now ? SR.GetString(SRName.UIRecentDocumentGroupFutureText) : SR.GetString(SRName.UIRecentDocumentGroupOlderText);
					}
				}
			}
			return SR.GetString(SRName.UIRecentDocumentGroupOtherText);
		}

		/// <summary>
		/// The KeyTip text is pushed down to each direct RecentDocumentItem child.
		/// </summary>
		private void OnKeyTipTextChanged() => BarsHelper.TransferPropertyValueToItemsControlChildren<RecentDocumentItem>(this, KeyTipService.KeyTipTextProperty, x => this.KeyTipText);

		private void OnMaxDocumentCountChanged()
		{
			if (_collectionView != null)
			{
				// Changing the cap changes which items the view exposes, so the automation peer's
				// cached children become stale.
				_collectionView.MaxItemCount = this.MaxDocumentCount;
				this.ResetAutomationPeerChildrenCache();
			}
		}

		private void OnOpenCommandChanged()
		{
			BarsHelper.TransferPropertyValueToItemsControlChildren<RecentDocumentItem>(this, Button.CommandProperty, x => this.OpenCommand);
			// When grouping is on, the documents sit inside GroupItem containers that the
			// top-level transfer does not reach, so their Command is set one level down.
			BarsHelper.ExecuteOnItemsControlChildren<Primitives.GroupItem>(this, x => BarsHelper.ExecuteOnItemsControlChildren<RecentDocumentItem>(x, y => y.Command = this.OpenCommand));
		}

		private void ResetAutomationPeerChildrenCache() => (ControlAutomationPeer.FromElement(this) as RecentDocumentControlAutomationPeer)?.ResetChildrenCache();

		/// <summary>
		/// Scrolls back to the start, where pinned and newest documents are sorted.
		/// </summary>
		private void ScrollViewerScrollToHome() => this.FindDescendantOfType<ScrollViewer>()?.ScrollToHome();

		// Moves the documents out of Items, which must be empty when ItemsSource is assigned
		private List<object?> TakeItems()
		{
			var items = Items.ToList();
			Items.Clear();
			return items;
		}

		private void EnsureCollectionView()
		{
			// Wait for the documents (the Items children are added after construction)
			if ((_collectionView == null) && (ItemsSource == null) && (Items.Count == 0))
				return;

			// Never override a custom ItemsSource
			if ((_collectionView == null) || (ReferenceEquals(_collectionView, ItemsSource)) || (ReferenceEquals(_collectionView.Groups, ItemsSource)))
			{
				// Refresh the existing collection if one exists
				if (_collectionView != null)
				{
					// Refresh re-sorts and regroups the existing view instead of creating a new
					// one, so the source it wraps stays the same.
					_collectionView.Refresh();
				}
				else
				{
					// Create a new collection
					_collectionView = CreateCollection(ItemsSource ?? TakeItems());
				}

				// Assign the source depending upon the grouping setting
				ItemsSource = (AllowGrouping ? _collectionView.Groups : _collectionView);

				// The set of top-level children may have changed between groups and documents, so
				// the peer's cache is dropped.
				this.ResetAutomationPeerChildrenCache();
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Called when a container is being removed from the element.
		/// </summary>
		/// <param name="container">The container being removed.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			if (container is Primitives.GroupItem groupItem)
			{
				// Detaches the group's item list from a container that may be recycled for a
				// different item.
				groupItem.ItemsSource = null;
			}

			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Creates or identifies the element used to display the specified item.
		/// </summary>
		/// <param name="item">The item to display.</param>
		/// <param name="index">The index of the item to display.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns>The element used to display the specified item.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => (item is Data.CollectionViewGroup ? new Primitives.GroupItem() : new RecentDocumentItem());

		/// <summary>
		/// Returns a value indicating whether the specified item is its own container.
		/// </summary>
		/// <returns><c>true</c> if the item is (or is eligible to be) its own container; otherwise, <c>false</c>.</returns>
		/// <param name="item">The item to check.</param>
		/// <param name="index">The index of the item to check.</param>
		/// <param name="recycleKey"></param>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) => NeedsContainer<RecentDocumentItem>(item, out recycleKey);

		/// <summary>
		/// Invoked when the <see cref="Control.ApplyTemplate"/> method is called.
		/// </summary>
		/// <param name="e">Event data for the event.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			// Documents declared as Items children exist by now, so the view can be built from
			// them here.
			this.EnsureCollectionView();
		}

		/// <summary>
		/// Called when an element is added to a rooted visual tree.
		/// </summary>
		/// <param name="e">Event data for the event.</param>
		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);

			this.ScrollViewerScrollToHome();
		}

		/// <summary>
		/// Creates the appropriate <see cref="AutomationPeer"/> for this control as part of the Avalonia automation infrastructure.
		/// </summary>
		/// <returns>The <see cref="AutomationPeer"/> for this control.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new RecentDocumentControlAutomationPeer(this);

		/// <summary>
		/// Prepares the container overrides.
		/// </summary>
		/// <param name="container">The container being prepared.</param>
		/// <param name="item">The item being hosted.</param>
		/// <param name="index">The index of the item being hosted.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			base.PrepareContainerForItemOverride(container, item, index);
			// This only has an effect when the container is itself a RecentDocumentItem (ungrouped
			// mode).
			BarsHelper.TransferPropertyValueToControlChild<RecentDocumentItem>(container, Button.CommandProperty, this.OpenCommand);

			if (container is Primitives.GroupItem groupItem && item is Data.CollectionViewGroup collectionViewGroup)
			{
				groupItem.Header = collectionViewGroup.Name;
				// This is an explicit cast, so it throws if the group's Items does not implement
				// IReadOnlyList<object?>.
				groupItem.ItemsSource = (IReadOnlyList<object?>)(collectionViewGroup.Items);
				// Document containers inside the group may already exist, so each one gets the
				// current OpenCommand.
				BarsHelper.ExecuteOnItemsControlChildren<RecentDocumentItem>(groupItem, x => x.Command = this.OpenCommand);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Refreshes the collection of recently used document items.
		/// </summary>
		public void Refresh()
		{
			// The items move between groups and lose the keyboard focus on the way: give it back to the element that had it
			var focused = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Control;
			// Focus is restored only when the focused element was inside this control. Focus
			// elsewhere in the window is left alone.
			var hadFocus = (focused != null) && this.IsVisualAncestorOf(focused);
			if (_collectionView != null)
				_collectionView.Refresh();
			// Posted at Background priority so it runs after the refresh has regenerated the
			// containers.
			if (hadFocus)
				Dispatcher.UIThread.Post(() => focused!.Focus(), DispatcherPriority.Background);
		}

		#endregion
	}
}
