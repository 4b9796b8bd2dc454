using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using QuaneniaSoftware.Properties.Docking;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Styling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {
	/// <summary>
	/// Represents the main visual container for the docking window framework.
	/// </summary>
	public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore {
		/// <summary>
		/// Returns true only when the item was actually removed from a writable, variable-size
		/// IList source. It returns false for a null item, while deserializing, for a window that
		/// is neither a tool nor a document, for a non-IList source, and for an item not in the
		/// list.
		/// </summary>
		internal bool CanRemoveItemFromSource(DockingWindow window, object item) {
			if (item != null) {
				// While a layout is being deserialized, the items source is never edited.
				if (isDeserializing)
					return false;

				IEnumerable collection = null;
				if (window is ToolWindow)
					collection = this.ToolItemsSource;
				else if (window is DocumentWindow)
					collection = this.DocumentItemsSource;

				var ilist = collection as IList;
				if (ilist != null) {
					if (!ilist.IsReadOnly) {
						if (!ilist.IsFixedSize) {
							// IndexOf and RemoveAt remove only the first occurrence, so a
							// duplicate item stays in the source.
							int index = ilist.IndexOf(item);
							if (index == -1)
								return false;

							ilist.RemoveAt(index);
						}
						else
							return false;

						return true;
					}
					else
						return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets or sets whether the <c>ItemsSource</c> is updated when a docking window is unregistered.  This dependency property enables 
		/// scenarios where the source may not be editable.
		/// </summary>
		public bool CanUpdateItemsSourceOnUnregister {
			get { return GetValue<bool>(CanUpdateItemsSourceOnUnregisterProperty); }
			set { SetValue(CanUpdateItemsSourceOnUnregisterProperty, value); }
		}

		/// <summary>
		/// Clears the container for the specified item.
		/// </summary>
		/// <param name="container">The container to clear.</param>
		/// <param name="item">The item.</param>
		/// <param name="kind">The kind of item being cleared.</param>
		protected virtual void ClearContainerForItemOverride(DockingWindow container, object item, DockingWindowItemKind kind) {
			ClearContainerTheme(container);
			// When the item is its own container, Prepare never assigned Content or
			// ContentTemplate. Those values belong to the window itself and are left as they are.
			if (container != item) {
				container.ContentTemplate = null;
				container.Content = null;
			}
		}

		/// <summary>
		/// Returns the document container that is associated with the specified item.
		/// </summary>
		/// <param name="item">The data context item to retrieve the container for.</param>
		/// <returns>A <see cref="DocumentWindow"/> associated with the data context item.</returns>
		public DocumentWindow ContainerFromDocumentItem(object item) {
			// A DocumentWindow item is returned as it is, whether or not it is registered in
			// DocumentWindows.
			DocumentWindow container = item as DocumentWindow;
			if (container != null)
				return container;

			if (item == null)
				return null;

			// Matches on the Content reference, and the first match wins.
			return this.DocumentWindows.FirstOrDefault(obj => obj.Content == item);
		}

		/// <summary>
		/// Returns the docking window container that is associated with the specified item.
		/// </summary>
		/// <param name="item">The data context item to retrieve the container for.</param>
		/// <returns>A <see cref="DockingWindow"/> associated with the data context item.</returns>
		public DockingWindow ContainerFromItem(object item) {
			// Document windows are searched before tool windows, so an item wrapped by both
			// resolves to its document container.
			return this.ContainerFromDocumentItem(item) ?? (DockingWindow)this.ContainerFromToolItem(item);
		}

		/// <summary>
		/// Returns the tool container that is associated with the specified item.
		/// </summary>
		/// <param name="item">The data context item to retrieve the container for.</param>
		/// <returns>A <see cref="ToolWindow"/> associated with the data context item.</returns>
		public ToolWindow ContainerFromToolItem(object item) {
			ToolWindow container = item as ToolWindow;
			if (container != null)
				return container;

			if (item == null)
				return null;

			return this.ToolWindows.FirstOrDefault(win => win.Content == item);
		}

		/// <summary>
		/// Returns a new container instance to use for the specified item.
		/// </summary>
		/// <param name="kind">The kind of item to generate a container for.</param>
		/// <returns>A new <see cref="DockingWindow"/> instance.</returns>
		/// <remarks>
		/// The <see cref="DockSite"/> control generates its own containers for scenarios when 
		/// an item is added to the <see cref="ToolItemsSource"/> or <see cref="DocumentItemsSource"/> 
		/// collections.  If the item is not a <see cref="DockingWindow"/> type, and the <see cref="NeedsContainerOverride"/> 
		/// method returns <c>true</c>, this method will be called to create a container to wrap the item.
		/// </remarks>
		protected virtual DockingWindow CreateContainerForItemOverride(DockingWindowItemKind kind) {
			// Every kind other than Document produces a ToolWindow.
			if (kind == DockingWindowItemKind.Document)
				return new DocumentWindow(true);

			return new ToolWindow(true);
		}

		/// <summary>
		/// Gets or sets the item control theme to be applied to the document item container.
		/// </summary>
		public ControlTheme DocumentItemContainerTheme {
			get { return GetValue<ControlTheme>(DocumentItemContainerThemeProperty); }
			set { SetValue<ControlTheme>(DocumentItemContainerThemeProperty, value); }
		}

		/// <summary>
		/// Gets or sets an items source collection used to generate the content for document items and containers.
		/// </summary>
		public IEnumerable DocumentItemsSource {
			get { return GetValue<IEnumerable>(DocumentItemsSourceProperty); }
			set { SetValue<IEnumerable>(DocumentItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the data template applied to document containers.
		/// </summary>
		public IDataTemplate DocumentItemTemplate {
			get { return GetValue<IDataTemplate>(DocumentItemTemplateProperty); }
			set { SetValue<IDataTemplate>(DocumentItemTemplateProperty, value); }
		}

		/// <summary>
		/// Indicates whether the specified is its own container for the specified kind.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="kind">The item kind.</param>
		/// <returns>
		/// <c>true</c> if the item is its own container; otherwise, <c>false</c>.
		/// </returns>
		protected virtual bool NeedsContainerOverride(object item, DockingWindowItemKind kind) {
			// Returns true when the item is not already the window type for this kind. For
			// example, a ToolWindow item of kind Document still gets a DocumentWindow wrapper.
			if (kind == DockingWindowItemKind.Document)
				return (item is DocumentWindow) == false;

			return (item is ToolWindow) == false;
		}

		/// <summary>
		/// Invoked when the value of the <see cref="DocumentItemsSource"/> dependency property changes.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected virtual void OnDocumentItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) { }

		/// <summary>
		/// Invoked when the value of the <see cref="ToolItemsSource"/> dependency property changes.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected virtual void OnToolItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) { }

		/// <summary>
		/// Prepares the specified container to contain the specified item.
		/// </summary>
		/// <param name="container">The container to prepare.</param>
		/// <param name="item">The item.</param>
		/// <param name="kind">The kind of item being cleared.</param>
		protected virtual void PrepareContainerForItemOverride(DockingWindow container, object item, DockingWindowItemKind kind) {
			// Any kind other than Document takes the tool template and theme. The theme is applied
			// even when the item is its own container.
			switch (kind) {
				case DockingWindowItemKind.Document:
					if (container != item)
						container.ContentTemplate = DocumentItemTemplate;
					ApplyContainerTheme(item, container, DocumentItemContainerTheme);
					break;

				default:
					if (container != item)
						container.ContentTemplate = ToolItemTemplate;
					ApplyContainerTheme(item, container, ToolItemContainerTheme);
					break;
			}

			// Content is assigned after the template and theme, and only for wrapped items. This
			// mirrors ClearContainerForItemOverride.
			if (container != item)
				container.Content = item;
		}

		/// <summary>
		/// Gets or sets the item control theme to be applied to the tool item container.
		/// </summary>
		public ControlTheme ToolItemContainerTheme {
			get { return GetValue<ControlTheme>(ToolItemContainerThemeProperty); }
			set { SetValue<ControlTheme>(ToolItemContainerThemeProperty, value); }
		}

		/// <summary>
		/// Gets or sets an items source collection used to generate the content for tool items and containers.
		/// </summary>
		public IEnumerable ToolItemsSource {
			get { return GetValue<IEnumerable>(ToolItemsSourceProperty); }
			set { SetValue<IEnumerable>(ToolItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the data template applied to tool containers.
		/// </summary>
		public IDataTemplate ToolItemTemplate {
			get { return GetValue<IDataTemplate>(ToolItemTemplateProperty); }
			set { SetValue<IDataTemplate>(ToolItemTemplateProperty, value); }
		}


		//-----------------------------------------------------------------
		// Management Visual Helpers
		//-----------------------------------------------------------------

		/// <summary>
		/// Creates a menu that lists the windows docked on the specified side of a dock host.
		/// </summary>
		internal MenuFlyout CreateWindowListMenu(DockHost dockHost, Dock side) {
			// Numbering restarts for each tool container, so names repeat across containers. For
			// example, containers holding 2 and 3 windows yield Activate1, Activate2, Activate1,
			// Activate2, Activate3.
			var menuItems = new List<Control>();

			var collection = dockHost.GetToolWindows(side);
			if (collection != null) {
				foreach (var tool in collection) {
					if (tool?.Windows != null) {
						int itemIndex = 0;

						foreach (var window in tool.Windows) {
							// A null window is skipped before the index is incremented, so it
							// leaves no gap in the numbering.
							if (window == null)
								continue;

							menuItems.Add(MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions() {
								Name = string.Format("Activate{0}DockingMenuItem", ++itemIndex),
								Text = window.Title,
								Icon = window.Icon,
								IconTemplate = window.IconTemplate,
								Command = window.ActivateCommand,
								Owner = window,
							}));
						}
					}
				}
			}

			return CreateMenuFlyout(menuItems);
		}

		MenuFlyout CreateMenuFlyout(IEnumerable<Control> menuItems) {
			return MenuFactory.Current.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions() { 
				Owner = this,
				MenuItems = menuItems,
			});
		}

		static MenuItem CreateMenuItem(MenuFactoryCreateMenuItemOptions options) => MenuFactory.Current.CreateMenuItem(options);

		static Separator CreateMenuSeparator() => MenuFactory.Current.CreateMenuSeparator();

		/// <summary>
		/// Creates the menu for a docking window.
		/// </summary>
		internal MenuFlyout CreateBasicWindowMenu(DockingWindow window) {
			// Capacity is six: three close items, plus a separator, Float and Dock for tool
			// windows.
			var menuItems = new List<Control>(6) {
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseWindowText), Command = window.CloseCommand, Owner = window, }),
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseOthersDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseOthersText), Command = window.CloseOthersCommand, Owner = window, }),
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseAllDocumentsDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseAllDocumentsText), Command = CloseAllDocumentsCommand, Owner = window, }),
			};

			var toolWin = window as ToolWindow;
			if (toolWin != null) {
				menuItems.Add(CreateMenuSeparator());

				menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeFloatingWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeFloatingWindowText), Command = toolWin.FloatCommand, Owner = window, }));

				menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeDockedWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeDockedWindowText), Command = toolWin.DockCommand, Owner = window, }));
			}

			return CreateMenuFlyout(menuItems);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		internal MenuFlyout CreateWindowContextMenu(DockingWindow window) {
			var toolWin = window as ToolWindow;
			bool isToolWin = (toolWin != null);

			var tabbedMdiContainer = window.Container as TabbedMdiContainer;
			var dockHost = window.DockHost;

			var menuItems = new List<Control>() {
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseWindowText), Command = window.CloseCommand, Owner = window, }),
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseOthersDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseOthersText), Command = window.CloseOthersCommand, Owner = window, }),
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseAllInContainerDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseAllInContainerText), Command = window.CloseAllInContainerCommand, Owner = window, }),
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseAllDocumentsDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseAllDocumentsText), Command = CloseAllDocumentsCommand, Owner = window, }),
			};

			// The site-level float flags can force the Float item to be shown even when the
			// command cannot execute right now.
			bool canFloat = window.FloatCommand.CanExecute(null);

			// If the command cannot execute, and it is a tool window, but it is indeed allowed to float, then set to float tool mode
			if (!canFloat && isToolWin && CanToolWindowsFloat)
				canFloat = true;

			// If the command cannot execute, and it is a document window, but it is indeed allowed to float, then set to float document mode
			if (!canFloat && !isToolWin && CanDocumentWindowsFloat)
				canFloat = true;

			if (canFloat) {
				menuItems.Add(CreateMenuSeparator());

				menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeFloatingWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeFloatingWindowText), Command = window.FloatCommand, Owner = window, }));

				// Float All only appears for a tabbed MDI container that holds at least one
				// window.
				if ((tabbedMdiContainer != null) && tabbedMdiContainer.Windows.Any())
					menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "FloatAllInContainerDockingMenuItem", Text = SR.GetString(SRName.UICommandFloatAllInContainerText), Command = window.FloatAllInContainerCommand, Owner = window, }));
			}

			if (toolWin != null) {
				// The float section already added a separator, so one is only needed when that
				// section was skipped.
				if (!canFloat)
					menuItems.Add(CreateMenuSeparator());

				menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeDockedWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeDockedWindowText), Command = toolWin.DockCommand, Owner = window, }));

				if (dockHost?.CanBeDocumentWindowHost() == true) {
					// Without the float section, Make Document gets its own separator after the
					// Dock item.
					if (!canFloat)
						menuItems.Add(CreateMenuSeparator());

					menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeDocumentWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeDocumentWindowText), Command = window.MoveToMdiCommand, CommandParameter = this.PrimaryDockHost, Owner = window, }));
				}
			}

			menuItems.Add(CreateMenuSeparator());
			// The parameter is the opposite of the current state, so the item toggles pinning. It
			// is checked while pinned.
			menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "PinTabDockingMenuItem", Text = SR.GetString(SRName.UICommandPinTabText), Command = window.SetTabbedMdiLayoutKindCommand, CommandParameter = (window.TabbedMdiLayoutKind == TabLayoutKind.Pinned ? TabLayoutKind.Normal : TabLayoutKind.Pinned), IsChecked = (window.TabbedMdiLayoutKind == TabLayoutKind.Pinned), Owner = window, }));

			// Only preview tabs offer Keep Open, which switches them to Normal.
			if (window.TabbedMdiLayoutKind == TabLayoutKind.Preview)
				menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "KeepTabOpenDockingMenuItem", Text = SR.GetString(SRName.UICommandKeepTabOpenText), Command = window.SetTabbedMdiLayoutKindCommand, CommandParameter = TabLayoutKind.Normal, Owner = window, }));

			var canMoveToHorz = window.CanMoveToNewHorizontalContainer;
			var canMoveToVert = window.CanMoveToNewVerticalContainer;
			var canMoveToPrev = window.CanMoveToPreviousContainer;
			var canMoveToNext = window.CanMoveToNextContainer;
			// Needs a host that can hold documents and a primary dock host to move to.
			var canMoveToPrimaryMdiHost = dockHost != null && dockHost.CanBeDocumentWindowHost() && this.PrimaryDockHost != null;

			// The list already holds the four close items, so whether this separator appears
			// depends only on the move flags.
			if ((canMoveToHorz || canMoveToVert || canMoveToPrev || canMoveToNext || canMoveToPrimaryMdiHost) && menuItems.Any())
				menuItems.Add(CreateMenuSeparator());

			if (canMoveToHorz) menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MoveToNewHorizontalContainerDockingMenuItem", Text = SR.GetString(SRName.UICommandMoveToNewHorizontalContainerText), Command = window.MoveToNewHorizontalContainerCommand, Owner = window, }));
			if (canMoveToVert) menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MoveToNewVerticalContainerDockingMenuItem", Text = SR.GetString(SRName.UICommandMoveToNewVerticalContainerText), Command = window.MoveToNewVerticalContainerCommand, Owner = window, }));
			if (canMoveToPrev) menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MoveToPreviousContainerDockingMenuItem", Text = SR.GetString(SRName.UICommandMoveToPreviousContainerText), Command = window.MoveToPreviousContainerCommand, Owner = window, }));
			if (canMoveToNext) menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MoveToNextContainerDockingMenuItem", Text = SR.GetString(SRName.UICommandMoveToNextContainerText), Command = window.MoveToNextContainerCommand, Owner = window, }));
			if (canMoveToPrimaryMdiHost) menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MoveToPrimaryMdiHostDockingMenuItem", Text = SR.GetString(SRName.UICommandMoveToPrimaryMdiHostText), Command = window.MoveToPrimaryMdiHostCommand, Owner = window, }));

			return CreateMenuFlyout(menuItems);
		}

		/// <summary>
		/// Creates the menu for a tool window.
		/// </summary>
		internal MenuFlyout CreateToolWindowMenu(ToolWindow toolWindow) {
			// A window with no dock site is treated as MdiKind.None, which hides the Make Document
			// item.
			var hostedMdiKind = toolWindow.DockSite?.MdiKind ?? MdiKind.None;

			// Capacity is five: Float, Dock, an optional Make Document, Auto Hide and Close.
			var menuItems = new List<Control>(5) {
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeFloatingWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeFloatingWindowText), Command = toolWindow.FloatCommand, Owner = toolWindow, }),
				CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeDockedWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeDockedWindowText), Command = toolWindow.DockCommand, Owner = toolWindow, }),
			};

			if (hostedMdiKind != MdiKind.None) {
				menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "MakeDocumentWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandMakeDocumentWindowText), Command = toolWindow.MoveToMdiCommand, Owner = toolWindow, }));
			}

			menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "ToggleWindowAutoHideStateDockingMenuItem", Text = SR.GetString(SRName.UICommandToggleWindowAutoHideStateText), Command = toolWindow.AutoHideCommand, Owner = toolWindow, }));

			menuItems.Add(CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "CloseWindowDockingMenuItem", Text = SR.GetString(SRName.UICommandCloseWindowText), Command = toolWindow.CloseCommand, Owner = toolWindow, }));

			return CreateMenuFlyout(menuItems);
		}

		//-----------------------------------------------------------------
		// IDockTarget Members
		//-----------------------------------------------------------------

		/// <summary>
		/// Gets the dock host for the target.
		/// </summary>
		DockHost IDockTarget.DockHost {
			get { return this.PrimaryDockHost; }
		}

		/// <summary>
		/// Gets the dock site for the target.
		/// </summary>
		DockSite IDockTarget.DockSite {
			get { return this; }
		}

		/// <summary>
		/// The site always reports Docked, whatever side is asked for.
		/// </summary>
		DockingWindowState IDockTarget.GetState(Dock? side) => DockingWindowState.Docked;

		//-----------------------------------------------------------------
		// IDockSiteCore Members
		//-----------------------------------------------------------------

		/// <summary>
		/// Gets the descendant nodes.
		/// </summary>
		IEnumerable<IDockSiteCore> IDockSiteCore.ChildNodes => GetAllDockHosts();

		/// <summary>
		/// Returns a string value showing helpful information for the item during testing.  Note that this method should
		/// only be used for testing purposes.
		/// </summary>
		/// <returns>A string value showing helpful information for the item during testing.</returns>
		public string ToHierarchyString() {
			return NodeSearch.DescribeDockSite(this);
		}

		//-----------------------------------------------------------------
		// Dynamic Registration
		//-----------------------------------------------------------------

		/// <summary>
		/// Initializes the read-only registration collections and hooks the window collection change handlers.
		/// </summary>
		public void DockSiteRegistryConstructor() {
			// These read-only views wrap the live collections, so later changes to allWindows and
			// floatingDockHosts show through them.
			documentsView = new ReadOnlyObservableCollection<DockingWindow>(allWindows);
			dockHosts = new ReadOnlyObservableCollection<DockHost>(floatingDockHosts);

			// Each call subscribes the handlers again, so call this once per instance, or the
			// handlers run more than once.
			this.DocumentWindows.CollectionChanged += OnDocumentWindowsChanged;
			this.ToolWindows.CollectionChanged += OnToolWindowsChanged;
		}

		//-----------------------------------------------------------------
		// Deserialization Helpers
		//-----------------------------------------------------------------

		/// <summary>
		/// Registers a deserialized XML docking window.
		/// </summary>
		/// <param name="value">The XML docking window to add.</param>
		internal void RegisterSerializedWindow(XmlDockingWindow value) {
			// The list is created on first use. The same window may be added more than once.
			if (xmlWindows != null)
				xmlWindows.Add(value);
			else
				xmlWindows = new List<XmlDockingWindow>() { value };
		}

		/// <summary>
		/// Returns the unioned collection of all registered dock hosts.
		/// </summary>
		/// <returns>A unioned collection of all registered dock hosts.</returns>
		internal IEnumerable<DockHost> GetAllDockHosts() {
			// Floating hosts come first, then the primary host. Union drops the primary host if it
			// is also in the floating list.
			if (dockHost == null)
				return floatingDockHosts;

			return floatingDockHosts.Union(new SetterList<DockHost>(dockHost));
		}

		/// <summary>
		/// Returns the unioned collection of all registered docking windows.
		/// </summary>
		/// <returns>A unioned collection of all registered docking windows.</returns>
		internal IEnumerable<DockingWindow> GetAllWindows() {
			// When one collection is empty, the other live collection is returned directly, not a
			// snapshot.
			if (this.DocumentWindows.Count == 0)
				return this.ToolWindows;

			if (this.ToolWindows.Count == 0)
				return this.DocumentWindows;

			// The Union is deferred and distinct, so a window found in both collections is yielded
			// once.
			return this.DocumentWindows.OfType<DockingWindow>().Union(this.ToolWindows);
		}

		/// <summary>
		/// Yields the dock hosts.
		/// </summary>
		/// <returns>An <see cref="IEnumerable{T}"/> containing <see cref="DockHost"/> instances.</returns>
		internal IEnumerable<DockHost> EnumerateDockHosts() {
			// Null floating hosts are skipped, but PrimaryDockHost and each linked site's
			// PrimaryDockHost are yielded even when null. Callers must handle null.
			foreach (var dockHost in this.FloatingDockHosts) {
				if (dockHost != null)
					yield return dockHost;
			}

			yield return this.PrimaryDockHost;

			foreach (var linkedDockSite in this.LinkedDockSites)
				yield return linkedDockSite.PrimaryDockHost;
		}

		/// <summary>
		/// Yields the filtered windows for all associated dock hosts.
		/// </summary>
		/// <returns>An <see cref="IEnumerable{T}"/> containing <see cref="DockingWindow"/> instances.</returns>
		internal IEnumerable<DockingWindow> GetFilteredWindows() {
			// Windows not attached to any dock host are left out.
			return this.GetAllWindows().Where(win => win.DockHost != null);
		}

		/// <summary>
		/// Restores the instantiated logical window from a deserialized XML window.
		/// </summary>
		/// <param name="win">The docking window.</param>
		internal void RestoreSerializedWindow(DockingWindow win) {
			if (win == null)
				return;

			// A null window, or a window with no matching XML record, leaves the state unchanged.
			var removeValue = this.FindXmlWindow(win);
			if (removeValue == null)
				return;

			removeValue.Deserialize(win);

			// The record is dropped once applied. The null check covers a list that was never
			// created.
			xmlWindows?.Remove(removeValue);
		}

		/// <summary>
		/// Applies a copy of the current host layout to each registered dock host.
		/// </summary>
		void UpdateFloatingDockHosts() {
			// The layout is read once. Each floating host gets its own clone, or null when there
			// is no layout.
			var layout = hostLayout;
			foreach (var host in floatingDockHosts) {
				if (host != null)
					host.MdiHost = layout?.CloneForFloatingDockHost();
			}
		}

		/// <summary>
		/// Refreshes the MDI state when the host layout has changed.
		/// </summary>
		internal void RefreshMdiState() {
			// The last applied layout is held weakly so this cache never keeps it alive. If it has
			// been collected, there is no previous layout and the refresh goes ahead.
			DockHostLayout previous = null;
			if (registryReference != null && !registryReference.TryGetTarget(out previous))
				registryReference = null;

			var layout = hostLayout;
			// Compared by reference. When the same layout instance is seen again, or both are
			// null, nothing is destroyed or raised.
			if (ReferenceEquals(previous, layout))
				return;

			this.MdiKind = (layout != null) ? layout.Kind : MdiKind.None;
			registryReference = (layout != null) ? new WeakReference<DockHostLayout>(layout) : null;

			// Windows are destroyed and floating hosts updated only after MdiKind and the
			// reference are stored. The event is raised last, so handlers see the new state.
			DestroyWindows();
			UpdateFloatingDockHosts();
			RaiseLayoutChanged();
		}

		/// <summary>
		/// Purges dead references from the internal cache of linked sites.
		/// </summary>
		void PruneDeadSiteReferences() {
			if (linkedSiteRefs != null) {
				// Iterating backwards keeps RemoveAt from shifting entries that have not yet been
				// visited.
				for (int index = linkedSiteRefs.Count - 1; index >= 0; index--) {
					// An entry is dropped when its target has been collected or is null.
					if (!linkedSiteRefs[index].TryGetTarget(out var docSite) || docSite == null) 
						linkedSiteRefs.RemoveAt(index);
				}
			}
		}
	}
}
