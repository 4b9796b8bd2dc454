using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
using Avalonia.Styling;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;
using Path = Avalonia.Controls.Shapes.Path;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
	#region DockSite

	public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore
	{
		/// <summary>
		/// Activates the primary document without focusing it.
		/// </summary>
		public void ActivatePrimaryDocument()
		{
			// Does nothing when no primary document is set.
			var window = this.PrimaryDocument;
			if (window == null)
				return;

			window.Activate(true);
		}

		/// <summary>
		/// Gets a command to activate the primary document.
		/// </summary>
		public ICommand ActivatePrimaryDocumentCommand
		{
			get
			{
				// The command is created on first access and cached. Later reads return the same
				// instance, so bindings and CanExecute notifications stay tied to a single object.
				return this.closePrimaryDocumentCommand ??= new DelegateCommand<object>(this.ExecuteActivatePrimaryDocument, this.CanExecuteActivatePrimaryDocument);
			}
		}

		/// <summary>
		/// Gets the active <see cref="DockingWindow"/>.
		/// </summary>
		public DockingWindow ActiveWindow
		{
			// The setter is internal, so only the docking code of this assembly changes the active
			// window. Outside code can read it or bind to it, but not assign it.
			[DebuggerStepThrough]
			get => this.GetValue<DockingWindow>(ActiveWindowProperty);
			[DebuggerStepThrough]
			internal set => this.SetValue(ActiveWindowProperty, value);
		}

		/// <summary>
		/// Gets or sets whether document windows are destroyed on close. Can override at document level.
		/// </summary>
		public bool AreDocumentWindowsDestroyedOnClose
		{
			// Sets the site-wide default for documents. A document can override it with its own
			// setting.
			get => this.GetValue<bool>(AreDocumentWindowsDestroyedOnCloseProperty);
			set => this.SetValue(AreDocumentWindowsDestroyedOnCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets whether new tabs are inserted before existing tabs.
		/// </summary>
		public bool AreNewTabsInsertedBeforeExistingTabs
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(AreNewTabsInsertedBeforeExistingTabsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(AreNewTabsInsertedBeforeExistingTabsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether document windows are allowed to close.
		/// </summary>
		public bool CanDocumentWindowsClose
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanDocumentWindowsCloseProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanDocumentWindowsCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets whether document windows are allowed to be dragged to linked dock sites.
		/// </summary>
		public bool CanDocumentWindowsDragToLinkedDockSites
		{
			get => this.GetValue<bool>(CanDocumentWindowsDragToLinkedDockSitesProperty);
			set => this.SetValue(CanDocumentWindowsDragToLinkedDockSitesProperty, value);
		}

		/// <summary>
		/// Gets or sets whether document windows are allowed to float.
		/// </summary>
		public bool CanDocumentWindowsFloat
		{
			get => this.GetValue<bool>(CanDocumentWindowsFloatProperty);
			set => this.SetValue(CanDocumentWindowsFloatProperty, value);
		}

		/// <summary>
		/// Gets or sets whether <see cref="DockHost"/> instances of type <see cref="FloatingWindow"/> should hide when the <see cref="DockSite"/> is unloaded.
		/// </summary>
		public bool CanFloatingDockHostsHideOnDockSiteUnload
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanFloatingDockHostsHideOnDockSiteUnloadProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanFloatingDockHostsHideOnDockSiteUnloadProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows are allowed to attach.
		/// </summary>
		public bool CanToolWindowsAttach
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsAttachProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsAttachProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows are allowed to become document windows.
		/// </summary>
		public bool CanToolWindowsBecomeDocuments
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsBecomeDocumentsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsBecomeDocumentsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows are allowed to close.
		/// </summary>
		public bool CanToolWindowsClose
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsCloseProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows can be closed by pressing the middle mouse button on the tab.
		/// </summary>
		public bool CanToolWindowsCloseOnMiddleClick
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsCloseOnMiddleClickProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsCloseOnMiddleClickProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows are allowed to dock.
		/// </summary>
		public bool CanToolWindowsDock
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsDockProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsDockProperty, value);
		}

		/// <summary>
		/// Gets or sets whether <see cref="FloatingWindow">floating window hosts</see> with a <see cref="Workspace"/>
		/// allow tool windows to be dragged over them.
		/// </summary>
		public bool CanToolWindowsDragToFloatingDockHostsWithWorkspaces
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows are allowed to be dragged to linked dock sites.
		/// </summary>
		public bool CanToolWindowsDragToLinkedDockSites
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsDragToLinkedDockSitesProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsDragToLinkedDockSitesProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool windows are allowed to float.
		/// </summary>
		public bool CanToolWindowsFloat
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowsFloatProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowsFloatProperty, value);
		}

		/// <summary>
		/// Gets or sets whether tool window tabs can be dragged.
		/// </summary>
		public bool CanToolWindowTabsDrag
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(CanToolWindowTabsDragProperty);
			[DebuggerStepThrough]
			set => this.SetValue(CanToolWindowTabsDragProperty, value);
		}

		/// <summary>
		/// Cascades all documents.
		/// </summary>
		public void CascadeDocuments()
		{
			// Every dock host is visited, floating ones included. Null entries and hosts without
			// an MDI host are skipped.
			foreach (DockHost dockHost in this.GetAllDockHosts())
			{
				DockHostLayout? mdiContainer = dockHost?.MdiHost;
				// Hosts that cannot cascade are skipped silently, so the call never fails because
				// of a host's current layout.
				if ((mdiContainer != null) && mdiContainer.CanCascade)
					mdiContainer.Cascade();
			}
		}

		/// <summary>
		/// Gets a command to cascade all the documents.
		/// </summary>
		public ICommand CascadeDocumentsCommand
		{
			get
			{
				// Created lazily on first access and cached in the backing field for all later
				// reads.
				return this.closeActiveWindowCommand ??= new DelegateCommand<object>(this.ExecuteCascadeDocuments, this.CanExecuteCascadeDocuments);
			}
		}

		/// <summary>
		/// Gets or sets the child <see cref="Control"/>.
		/// </summary>
		[Content]
		public Control? Child
		{
			// Because of the Content attribute, an element written directly inside a DockSite in
			// XAML is assigned to this property.
			[DebuggerStepThrough]
			get => this.GetValue<Control?>(ChildProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ChildProperty, value);
		}

		/// <summary>
		/// Requests closure of all documents in the dock site.
		/// </summary>
		/// <returns>
		/// <c>true</c> if all documents are closed (or otherwise destroyed); otherwise, <c>false</c>.
		/// </returns>
		public bool CloseAllDocuments()
			=> this.CreateDockSiteAdapter().Close(this.GetFilteredWindows().Where(w => w.CanCloseResolved), CloseOperation.ClosingAll, false, true);

		/// <summary>
		/// Gets a command to close all the documents.
		/// </summary>
		public ICommand CloseAllDocumentsCommand
		{
			get
			{
				// Created lazily on first access and cached in the backing field for all later
				// reads.
				return this.floatActiveWindowCommand ??= new DelegateCommand<object>(this.ExecuteCloseAllDocuments, this.CanExecuteCloseAllDocuments);
			}
		}

		/// <summary>
		/// Gets or sets whether close operations apply per container.
		/// </summary>
		public bool ClosePerContainer
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ClosePerContainerProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ClosePerContainerProperty, value);
		}

		/// <summary>
		/// Requests that the primary document be closed.
		/// </summary>
		public bool ClosePrimaryDocument()
		{
			// Returns false when there is no primary document or it refuses to close. Otherwise
			// the adapter's result is returned unchanged.
			var window = this.PrimaryDocument;
			if (window == null)
				return false;

			// The close is requested as a Closing operation on this one window, unlike
			// CloseAllDocuments, which uses ClosingAll.
			if (window.CanCloseResolved)
				return this.CreateDockSiteAdapter().Close(window, CloseOperation.Closing, false, true);

			return false;
		}

		/// <summary>
		/// Gets a command to close the primary document.
		/// </summary>
		public ICommand ClosePrimaryDocumentCommand
		{
			get
			{
				// Created lazily on first access and cached in the backing field for all later
				// reads.
				return this.activateWindowCommand ??= new DelegateCommand<object>(this.HandleClosePrimaryDocument, this.CanClosePrimaryDocument);
			}
		}

		/// <summary>
		/// Gets or sets the key gesture used to close the primary document.
		/// </summary>
		public KeyGesture? ClosePrimaryDocumentKeyGesture
		{
			[DebuggerStepThrough]
			get => this.GetValue<KeyGesture?>(ClosePrimaryDocumentKeyGestureProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ClosePrimaryDocumentKeyGestureProperty, value);
		}

		/// <summary>
		/// Gets or sets whether floating tool window <see cref="FloatingWindow">floating window hosts</see> should
		/// contain a maximize button.
		/// </summary>
		public bool FloatingToolWindowContainersHaveMaximizeButtons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(FloatingToolWindowContainersHaveMaximizeButtonsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingToolWindowContainersHaveMaximizeButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether floating tool window <see cref="FloatingWindow">floating window hosts</see> should
		/// contain a minimize button.
		/// </summary>
		public bool FloatingToolWindowContainersHaveMinimizeButtons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(FloatingToolWindowContainersHaveMinimizeButtonsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingToolWindowContainersHaveMinimizeButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets the behavior when double-clicking the <see cref="DockHost">dock host</see> title bar.
		/// </summary>
		public FloatingWindowTitleBarDoubleClickMode FloatingToolWindowContainerTitleBarDoubleClickMode
		{
			[DebuggerStepThrough]
			get => this.GetValue<FloatingWindowTitleBarDoubleClickMode>(FloatingToolWindowContainerTitleBarDoubleClickModeProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingToolWindowContainerTitleBarDoubleClickModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon to use in the title bars of <see cref="DockHost">dock hosts</see> that are of
		/// <see cref="FloatingWindow"/> kind. This property is not used if <see cref="FloatingWindowIconTemplate"/> isn't
		/// <c>null</c>.
		/// </summary>
		[DependsOn("FloatingWindowIconTemplate")]
		public object? FloatingWindowIcon
		{
			// DependsOn makes the XAML loader assign FloatingWindowIconTemplate before this
			// property when both appear on the same element.
			[DebuggerStepThrough]
			get => this.GetValue<object?>(FloatingWindowIconProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon template to use in the title bars of <see cref="DockHost">dock hosts</see> that are of
		/// <see cref="FloatingWindow"/> kind.
		/// </summary>
		public IDataTemplate? FloatingWindowIconTemplate
		{
			[DebuggerStepThrough]
			get => this.GetValue<IDataTemplate?>(FloatingWindowIconTemplateProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowIconTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets what is considered the parent window of a <see cref="FloatingWindow"/>.
		/// </summary>
		public FloatingWindowOwnerMode FloatingWindowOwnerMode
		{
			[DebuggerStepThrough]
			get => this.GetValue<FloatingWindowOwnerMode>(FloatingWindowOwnerModeProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowOwnerModeProperty, value);
		}

		/// <summary>
		/// Gets or sets whether floating windows should appear on the task bar.
		/// </summary>
		public FloatingWindowShowInTaskBarMode FloatingWindowShowInTaskBarMode
		{
			[DebuggerStepThrough]
			get => this.GetValue<FloatingWindowShowInTaskBarMode>(FloatingWindowShowInTaskBarModeProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowShowInTaskBarModeProperty, value);
		}

		/// <summary>
		/// Gets or sets the distance used to snap to screen.
		/// </summary>
		public double FloatingWindowSnapToScreenThreshold
		{
			[DebuggerStepThrough]
			get => this.GetValue<double>(FloatingWindowSnapToScreenThresholdProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowSnapToScreenThresholdProperty, value);
		}

		/// <summary>
		/// Gets or sets the title to use for floating windows.
		/// </summary>
		public string? FloatingWindowTitle
		{
			[DebuggerStepThrough]
			get => this.GetValue<string?>(FloatingWindowTitleProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowTitleProperty, value);
		}

		/// <summary>
		/// Gets or sets the title delimiter string to use for floating windows.
		/// </summary>
		public string? FloatingWindowTitleDelimiter
		{
			[DebuggerStepThrough]
			get => this.GetValue<string?>(FloatingWindowTitleDelimiterProperty);
			[DebuggerStepThrough]
			set => this.SetValue(FloatingWindowTitleDelimiterProperty, value);
		}

		/// <summary>
		/// Gets or sets whether animation is performed when the user drags a <see cref="DockingWindow"/> onto an active
		/// dock guide.
		/// </summary>
		public bool IsDockGuideAnimationEnabled
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(IsDockGuideAnimationEnabledProperty);
			[DebuggerStepThrough]
			set => this.SetValue(IsDockGuideAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets whether floating windows can snap to the edges of screens.
		/// </summary>
		public bool IsFloatingWindowSnapToScreenEnabled
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(IsFloatingWindowSnapToScreenEnabledProperty);
			[DebuggerStepThrough]
			set => this.SetValue(IsFloatingWindowSnapToScreenEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets whether panes are dynamically resized to fit in their allotted space while splitter is being
		/// dragged.
		/// </summary>
		public bool IsLiveSplittingEnabled
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(IsLiveSplittingEnabledProperty);
			[DebuggerStepThrough]
			set => this.SetValue(IsLiveSplittingEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets whether animation is performed when tabs change width.
		/// </summary>
		public bool IsTabLayoutAnimationEnabled
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(IsTabLayoutAnimationEnabledProperty);
			[DebuggerStepThrough]
			set => this.SetValue(IsTabLayoutAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets the distance that two panes must exist away from each other vertically or
		/// horizontally in order to remember a gap between them.
		/// </summary>
		public double MagnetismGapDistance
		{
			[DebuggerStepThrough]
			get => this.GetValue<double>(MagnetismGapDistanceProperty);
			[DebuggerStepThrough]
			set => this.SetValue(MagnetismGapDistanceProperty, value);
		}

		/// <summary>
		/// Gets or sets the distance that two panes must exist away from each other vertically or
		/// horizontally in order to snap.
		/// </summary>
		public double MagnetismSnapDistance
		{
			[DebuggerStepThrough]
			get => this.GetValue<double>(MagnetismSnapDistanceProperty);
			[DebuggerStepThrough]
			set => this.SetValue(MagnetismSnapDistanceProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="MdiKind"/>.
		/// </summary>
		public MdiKind MdiKind
		{
			[DebuggerStepThrough]
			get => this.GetValue<MdiKind>(MdiKindProperty);
			[DebuggerStepThrough]
			set => this.SetValue(MdiKindProperty, value);
		}

		/// <summary>
		/// Gets or sets the opacity of non-hosted floating windows while they are dragged.
		/// </summary>
		public double NonHostedFloatingWindowDragOpacity
		{
			[DebuggerStepThrough]
			get => this.GetValue<double>(NonHostedFloatingWindowDragOpacityProperty);
			[DebuggerStepThrough]
			set => this.SetValue(NonHostedFloatingWindowDragOpacityProperty, value);
		}

		/// <inheritdoc />
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			// Any open auto-hide popup is closed before the template is applied and its parts are
			// looked up again. This keeps a popup from staying open over parts of the template
			// being replaced.
			this.CloseAutoHidePopups(true);

			base.OnApplyTemplate(e);

			// Find returns null when the template has no part with this name, so HostPanel and
			// PrimaryDockHost may both be null after a template change.
			this.HostPanel = e.NameScope.Find<Panel>("PART_AdornmentHost");

			this.PrimaryDockHost = e.NameScope.Find<DockHost>("PART_DockHost");
		}

		/// <inheritdoc />
		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);

			// Runs after the base attach so the site is already in the visual tree. It pairs with
			// the call in OnDetachedFromVisualTree, which passes false.
			this.DetachFloatingDockHosts(true);
		}

		/// <inheritdoc />
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new DockSiteAutomationPeer(this);
		}

		/// <inheritdoc />
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnDetachedFromVisualTree(e);

			// Runs after the base detach. It is the counterpart of the attach call, which passes
			// true.
			this.DetachFloatingDockHosts(false);
		}

		/// <summary>
		/// Activates the primary document when the dock site is focused and the document is in the dock host.
		/// </summary>
		private void ActivatePrimaryDocumentIfFocused()
		{
			// This only acts when the dock site itself has focus, not when focus is inside one of
			// its descendants.
			if (!this.IsFocused)
				return;

			DockingWindow? resultWindow = this.PrimaryDocument;
			// Only a primary document hosted in this site's own dock host is activated. One that
			// lives in a different dock host is left alone.
			if ((resultWindow == null) || (resultWindow.DockHost != this.dockHost))
				return;

			resultWindow.Activate(true);
		}

		/// <summary>
		/// Gets the <see cref="DockingWindow"/> that is the primary document.
		/// </summary>
		public DockingWindow? PrimaryDocument
		{
			// The setter is internal, so outside code reads the primary document but cannot choose
			// it. Every method here that acts on it handles null first.
			[DebuggerStepThrough]
			get => this.GetValue<DockingWindow?>(PrimaryDocumentProperty);
			[DebuggerStepThrough]
			internal set => this.SetValue(PrimaryDocumentProperty, value);
		}

		/// <summary>Raises the KeyDown event on a dock host.</summary>
		/// <param name="dockHost">The <see cref="DockHost" /> that received the event.</param>
		/// <param name="e">The event args.</param>
		protected internal virtual void ProcessDockHostKeyDown(DockHost? dockHost, KeyEventArgs e)
		{
			// Null hosts and events already handled elsewhere are ignored. The checks below run in
			// a fixed order and the first match wins: Escape, then the close gesture, then
			// next/previous document, then next/previous tab. A key that matches none of them is
			// passed to the switcher, if one is set.
			if ((dockHost == null) || e.Handled)
				return;

			// Escape never reaches the gesture checks or the switcher, whether or not it ends up
			// handled here.
			if (e.Key == Key.Escape)
			{
				// Closing an open auto-hide popup takes priority over changing the active window.
				// Marking the event handled stops one Escape press from doing both.
				if (dockHost.IsAutoHidePopupOpen)
				{
					dockHost.CloseAutoHidePopup(false, true);

					e.Handled = true;
					return;
				}

				// Activate primary document
				var primaryDocument = this.PrimaryDocument;
				// When the primary document is already active, Escape is left unhandled so it can
				// still reach ancestors.
				if ((primaryDocument != null) && (primaryDocument != this.ActiveWindow))
				{
					this.ActivatePrimaryDocument();
					e.Handled = true;
				}
				return;
			}

			// Close primary document
			var closePrimaryDocumentKeyGesture = this.ClosePrimaryDocumentKeyGesture;
			// A null gesture turns this shortcut off. A gesture equal to one of the activation
			// gestures below always takes precedence over it.
			if ((closePrimaryDocumentKeyGesture != null) && closePrimaryDocumentKeyGesture.Matches(e))
			{
				// The result is ignored, so the key is consumed even when there is no primary
				// document or it cannot close.
				this.ClosePrimaryDocument();
				e.Handled = true;
				return;
			}

			// Activate next document
			if (this.ActivateNextDocumentKeyGesture?.Matches(e) == true)
			{
				this.ActivateNextDocument();
				e.Handled = true;
				return;
			}

			// Activate previous document
			if (this.ActivatePreviousDocumentKeyGesture?.Matches(e) == true)
			{
				this.ActivatePreviousDocument();
				e.Handled = true;
				return;
			}

			// Activate next tab
			if (this.ActivateNextTabKeyGesture?.Matches(e) == true)
			{
				this.ActivateNextTab();
				e.Handled = true;
				return;
			}

			// Activate previous tab
			if (this.ActivatePreviousTabKeyGesture?.Matches(e) == true)
			{
				this.ActivatePreviousTab();
				e.Handled = true;
				return;
			}

			// Show switcher
			this.Switcher?.ShowSwitcher(this, e);
		}

		/// <summary>
		/// Gets a command to set the <see cref="MdiKind"/>.
		/// </summary>
		public ICommand SetMdiKindCommand => this.dockWindowCommand ??= new DelegateCommand<object>(this.SetMdiKind);

		/// <summary>
		/// Gets or sets the size of splitters in panes and workspace splits.
		/// </summary>
		public double SplitterSize
		{
			[DebuggerStepThrough]
			get => this.GetValue<double>(SplitterSizeProperty);
			[DebuggerStepThrough]
			set => this.SetValue(SplitterSizeProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.SwitcherBase"/> for switching between windows.
		/// </summary>
		public SwitcherBase? Switcher
		{
			[DebuggerStepThrough]
			get => this.GetValue<SwitcherBase?>(SwitcherProperty);
			[DebuggerStepThrough]
			set => this.SetValue(SwitcherProperty, value);
		}

		/// <summary>
		/// Tiles all documents horizontally.
		/// </summary>
		public void TileDocumentsHorizontally()
		{
			// Same walk as CascadeDocuments, gated on CanTile instead of CanCascade.
			foreach (DockHost dockHost in this.GetAllDockHosts())
			{
				DockHostLayout? mdiContainer = dockHost?.MdiHost;
				if ((mdiContainer != null) && mdiContainer.CanTile)
					mdiContainer.TileHorizontally();
			}
		}

		/// <summary>
		/// Gets a command to tile all the documents in the same row.
		/// </summary>
		public ICommand TileDocumentsHorizontallyCommand
		{
			get
			{
				// Created lazily on first access and cached in the backing field for all later
				// reads.
				return this.autoHideWindowCommand ??= new DelegateCommand<object>(this.TileHorizontally, this.CanTileHorizontally);
			}
		}

		/// <summary>
		/// Tiles all documents vertically.
		/// </summary>
		public void TileDocumentsVertically()
		{
			// Same walk as TileDocumentsHorizontally, but arranges the windows vertically.
			foreach (DockHost dockHost in this.GetAllDockHosts())
			{
				DockHostLayout? mdiContainer = dockHost?.MdiHost;
				if ((mdiContainer != null) && mdiContainer.CanTile)
					mdiContainer.TileVertically();
			}
		}

		/// <summary>
		/// Gets a command to tile all the documents in the same column.
		/// </summary>
		public ICommand TileDocumentsVerticallyCommand
		{
			get
			{
				// Created lazily on first access and cached in the backing field for all later
				// reads.
				return this.restoreWindowCommand ??= new DelegateCommand<object>(this.TileVertically, this.CanTileVertically);
			}
		}

		/// <summary>
		/// Gets or sets whether 'close' buttons are shown on tool windows by default.
		/// </summary>
		public bool ToolWindowsHaveCloseButtons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ToolWindowsHaveCloseButtonsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsHaveCloseButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether 'option' buttons are shown on tool windows by default.
		/// </summary>
		public bool ToolWindowsHaveOptionsButtons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ToolWindowsHaveOptionsButtonsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsHaveOptionsButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether icons are shown in tool window tabs.
		/// </summary>
		public bool ToolWindowsHaveTabIcons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ToolWindowsHaveTabIconsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsHaveTabIconsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether icons are shown in tool window title bars.
		/// </summary>
		public bool ToolWindowsHaveTitleBarIcons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ToolWindowsHaveTitleBarIconsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsHaveTitleBarIconsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether title bars are shown on tool windows by default.
		/// </summary>
		public bool ToolWindowsHaveTitleBars
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ToolWindowsHaveTitleBarsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsHaveTitleBarsProperty, value);
		}

		/// <summary>
		/// Gets or sets whether 'toggle auto hide' buttons are shown on tool windows by default.
		/// </summary>
		public bool ToolWindowsHaveToggleAutoHideButtons
		{
			[DebuggerStepThrough]
			get => this.GetValue<bool>(ToolWindowsHaveToggleAutoHideButtonsProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsHaveToggleAutoHideButtonsProperty, value);
		}

		/// <summary>
		/// Gets or sets what will happen if there is only a single tool window tab.
		/// </summary>
		public SingleTabLayoutBehavior ToolWindowsSingleTabLayoutBehavior
		{
			[DebuggerStepThrough]
			get => this.GetValue<SingleTabLayoutBehavior>(ToolWindowsSingleTabLayoutBehaviorProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsSingleTabLayoutBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets the overflow behavior of the tab strip used under tool window groups.
		/// </summary>
		public TabOverflowBehavior ToolWindowsTabOverflowBehavior
		{
			[DebuggerStepThrough]
			get => this.GetValue<TabOverflowBehavior>(ToolWindowsTabOverflowBehaviorProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsTabOverflowBehaviorProperty, value);
		}

		/// <summary>
		/// Gets or sets where the tab strip in the title bar appears in relation to the toolbar.
		/// </summary>
		public Dock ToolWindowsTabStripPlacement
		{
			[DebuggerStepThrough]
			get => this.GetValue<Dock>(ToolWindowsTabStripPlacementProperty);
			[DebuggerStepThrough]
			set => this.SetValue(ToolWindowsTabStripPlacementProperty, value);
		}
	}
	#endregion
}
