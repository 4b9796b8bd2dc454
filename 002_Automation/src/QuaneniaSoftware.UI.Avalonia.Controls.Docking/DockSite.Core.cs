using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a docking interface for a .NET application.
/// </summary>
public partial class DockSite : TemplatedControl, IDockTarget, IDockSiteCore {
	private readonly ToolWindowContainerCollection autoHideBottomContainers = new();
	private readonly ToolWindowContainerCollection autoHideLeftContainers = new();
	private readonly ToolWindowContainerCollection autoHideRightContainers = new();
	private readonly ToolWindowContainerCollection autoHideTopContainers = new();
	private DateTime lastUpdateTime = DateTime.Now;
	private readonly List<DockingWindow> documentContainers = new();
	private readonly List<DockingWindow> toolContainers = new();
	private readonly ObservableCollection<DockHost> floatingDockHosts = new();
	private readonly DockingWindowCollection allWindows = new();
	private readonly DocumentWindowCollection documentWindows = new();
	private readonly ToolWindowCollection toolWindows = new();

	/// <summary>
	/// Initializes a new instance of the <see cref="DockSite"/> class.
	/// </summary>
	public DockSite() {
		QuaneniaSoftware.Properties.Docking.AssemblyInfo.Instance.ValidateLicense(this);

		this.InitializeSwitcher();

		DockSiteRegistryConstructor();

		this.Loaded += HandleLoaded;
	}

	/// <summary>
	/// Determines whether the application is running on a classic desktop.
	/// </summary>
	/// <returns>True if the application is running on a classic desktop; otherwise, false.</returns>
	private static bool IsClassicDesktop() {
		return Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime;
	}

	/// <summary>
	/// Returns the key gesture that activates the next item, taking into account whether the operating system is a browser.
	/// </summary>
	/// <returns>The key gesture that activates the next item.</returns>
	internal static KeyGesture CreateNextGesture() {
		// In a browser, Ctrl+PageDown is taken by the browser's own tab switching, so Shift is
		// added.
		return OperatingSystem.IsBrowser()
			? new KeyGesture(Key.PageDown, KeyModifiers.Control | KeyModifiers.Shift)
			: new KeyGesture(Key.PageDown, KeyModifiers.Control);
	}

	/// <summary>
	/// Returns the key gesture that activates the previous item, taking into account whether the operating system is a browser.
	/// </summary>
	/// <returns>The key gesture that activates the previous item.</returns>
	internal static KeyGesture CreatePreviousGesture() {
		return OperatingSystem.IsBrowser()
			? new KeyGesture(Key.PageUp, KeyModifiers.Control | KeyModifiers.Shift)
			: new KeyGesture(Key.PageUp, KeyModifiers.Control);
	}

	/// <summary>
	/// Initializes the switcher.
	/// </summary>
	private void InitializeSwitcher() {
		this.Switcher = new StandardSwitcher();
	}

	/// <summary>
	/// Gets the updating flag.
	/// </summary>
	/// <returns>The updating flag.</returns>
	internal bool GetIsUpdating() {
		return this.isLoaded;
	}

	/// <summary>
	/// Sets the updating flag.
	/// </summary>
	/// <param name="value">The new value.</param>
	internal void SetIsUpdating(bool value) {
		this.isLoaded = value;
	}

	/// <summary>
	/// Executes custom logic when the active window changes.
	/// </summary>
	/// <param name="e">Event data.</param>
	private void OnActiveWindowChanged(AvaloniaPropertyChangedEventArgs e) {
		// The old window is deactivated and its event raised before the new window is activated.
		// Handlers therefore always see the deactivation first.
		var (oldIsActive, newIsActive) = e.GetOldAndNewValue<DockingWindow>();
		if (oldIsActive != null) {
			oldIsActive.SetCurrentValue(DockingWindow.IsActiveProperty, false);
			this.RaiseWindowDeactivated(oldIsActive);

			// Deactivating the window shown in the auto-hide popup also marks it for auto-hide
			// suppression and closes the popups.
			if (oldIsActive == this.AutoHidePopupToolWindow) {
				this.MarkAutoHideSuppression(oldIsActive as ToolWindow);
				this.CloseAutoHidePopups(false);
			}
		}

		if (newIsActive != null) {
			newIsActive.SetCurrentValue(DockingWindow.IsActiveProperty, true);

			this.ArrangeFloatingWindows();

			// Only windows in the Document state become the primary document. Activating a docked
			// tool window leaves the primary document unchanged.
			if (newIsActive.State == DockingWindowState.Document) this.PrimaryDocument = newIsActive;

			this.RaiseWindowActivated(newIsActive);
		}
	}

	/// <summary>
	/// Updates the CanCloseResolved property for each DocumentWindow in the collection.
	/// </summary>
	private void UpdateDocumentsCanClose() {
		foreach (var win in this.DocumentWindows)
			win.UpdateCanCloseResolved();

		// Command states are refreshed only when at least one document is open.
		if (this.DocumentWindows.Any(w => w.IsOpen))
			RaiseCommandsCanExecuteChanged();
	}

	/// <summary>
	/// Updates the CanDragToLinkedDockSitesResolved property for each document window.
	/// </summary>
	private void UpdateDocumentsCanDragToLinkedDockSites() {
		foreach (var win in this.DocumentWindows)
			win.UpdateCanDragToLinkedDockSitesResolved();
	}

	/// <summary>
	/// Updates the resolved state of the CanFloat property for each DocumentWindow in the collection.
	/// </summary>
	private void UpdateDocumentsCanFloat() {
		foreach (var win in this.DocumentWindows)
			win.UpdateCanFloatResolved();
	}

	/// <summary>
	/// Updates the CanAttachResolved property for each ToolWindow in the ToolWindows collection.
	/// </summary>
	private void UpdateToolWindowsCanAttach() {
		foreach (var win in this.ToolWindows)
			win.UpdateCanAttachResolved();
	}

	/// <summary>
	/// Updates the CanBecomeDocumentResolved property for each ToolWindow in the ToolWindows collection.
	/// </summary>
	private void UpdateToolWindowsCanBecomeDocument() {
		foreach (var toolWindow in this.ToolWindows) toolWindow.UpdateCanBecomeDocumentResolved();
	}

	/// <summary>
	/// Updates the CanCloseResolved property for each ToolWindow in the ToolWindows collection.
	/// </summary>
	private void UpdateToolWindowsCanClose() {
		foreach (var win in this.ToolWindows)
			win.UpdateCanCloseResolved();

		// Tool windows count here only when they are open and shown as documents, because only
		// those affect the document commands.
		if (this.ToolWindows.Any(w => w.IsOpen && w.State == DockingWindowState.Document)) RaiseCommandsCanExecuteChanged();
	}

	/// <summary>
	/// Updates the CanDockResolved property for each ToolWindow in the ToolWindows collection.
	/// </summary>
	private void UpdateToolWindowsCanDock() {
		foreach (var win in this.ToolWindows)
			win.UpdateCanDockResolved();
	}

	/// <summary>
	/// Updates the CanDragToLinkedDockSitesResolved property for each ToolWindow in the ToolWindows collection.
	/// </summary>
	private void UpdateToolWindowsCanDragToLinkedDockSites() {
		foreach (var win in this.ToolWindows)
			win.UpdateCanDragToLinkedDockSitesResolved();
	}

	/// <summary>
	/// Updates the resolved state of the CanFloat property for each tool window.
	/// </summary>
	private void UpdateToolWindowsCanFloat() {
		foreach (var win in this.ToolWindows)
			win.UpdateCanFloatResolved();
	}

	/// <summary>
	/// Updates the CanDragTabResolved property for each ToolWindow in the ToolWindows collection.
	/// </summary>
	private void UpdateToolWindowsCanDragTab() {
		foreach (var win in this.ToolWindows)
			win.UpdateCanDragTabResolved();
	}

	/// <summary>
	/// Refreshes the dock hosts after a docking-related setting has changed.
	/// </summary>
	private void RefreshLayoutOnDockingChange() {
		this.RefreshDockHosts();
	}

	/// <summary>
	/// Refreshes the dock hosts after a tool window-related setting has changed.
	/// </summary>
	private void RefreshLayoutOnToolChange() {
		this.RefreshDockHosts();
	}

	/// <summary>
	/// Notifies all dock hosts that their layout has changed.
	/// </summary>
	private void NotifyDockHostsLayoutChanged() {
		foreach (var host in this.GetAllDockHosts())
			host?.RefreshLayout();
	}

	/// <summary>
	/// Occurs when the DockSite is loaded.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	private void HandleLoaded(object? sender, RoutedEventArgs e) {
		// Posted to the dispatcher so that the primary document is chosen after loading completes,
		// not during the Loaded handler.
		if (this.PrimaryDocument == null)
			Dispatcher.UIThread.Post(this.EnsurePrimaryDocument);

		// Synchronization runs only once, and only after the template has produced visual
		// children. A Loaded event that arrives earlier, or again after the flag is set, skips the
		// window sync and the close pass.
		if (this.isSynchronizing || !this.GetVisualChildren().Any()) return;

		this.isSynchronizing = true;

		// Iterates a copy, so changes to the window collections during sync do not break the
		// enumeration.
		foreach (var win in this.GetAllWindows().ToArray())
			this.SyncWindowState(win);

		// Windows found in the tree with IsOpen false are closed together in one coordinator call.
		var winsToClose = NodeSearch.FindAllNodes<DockingWindow>(this, w => !w.IsOpen)
			.Select(entry => entry.Node())
			.ToArray();

		// The coordinator is created only when there is something to close.
		if (winsToClose.Length == 0) return;
		new DockSiteCoordinator(this).Close(winsToClose, CloseOperation.None, true, true);
	}

	/// <summary>
	/// Updates the MDI host.
	/// </summary>
	private void UpdateMdiHost() {
		switch (this.MdiKind) {
			case MdiKind.Tabbed:
				// A new host is created only when the kind actually changes, so setting the same
				// kind keeps the existing host.
				if (this.hostLayout is not TabbedMdiHost)
					this.hostLayout = this.CreateTabbedMdiHost();

				break;

			case MdiKind.Standard:
				if (this.hostLayout is not StandardMdiHost)
					this.hostLayout = this.CreateStandardMdiHost();

				break;

			default:
				// Any other kind drops the host layout.
				if (this.hostLayout != null)
					this.hostLayout = null;

				break;
		}

		// Close, auto-hide and restore availability can depend on the MDI kind, so it is
		// re-evaluated before the change is announced.
		this.RaiseNavigationCommandsCanExecute();
		this.RaiseMdiKindChanged();
	}

	/// <summary>
	/// Called when the primary document changes.
	/// </summary>
	/// <param name="e">Provides data about the event.</param>
	private void OnIsActiveWindowChanged(AvaloniaPropertyChangedEventArgs e) {
		// No primary document change is raised while a layout is being deserialized.
		if (this.isDeserializing) return;

		this.RaisePrimaryDocumentChanged(e.GetNewValue<DockingWindow>());
	}

	/// <summary>
	/// Handles custom logic when the Switcher property changes.
	/// </summary>
	/// <param name="e">The event arguments containing information about the property change.</param>
	private void OnSwitcherChanged(AvaloniaPropertyChangedEventArgs e) {
		var switcher = e.GetOldValue<SwitcherBase>();
		// The replaced switcher is closed if open, so it does not stay visible after being
		// detached.
		if (switcher?.IsOpen == true)
			switcher.Close();
	}

	/// <summary>
	/// Resets the auto-hide state of all tool windows.
	/// </summary>
	private void ResetToolWindowAutoHideState() {
		foreach (var win in this.ToolWindows)
			win.ResetAutoHideState();
	}

	/// <summary>
	/// Refreshes the auto-hide tab strips of all dock hosts.
	/// </summary>
	private void RefreshAutoHideTabStrips() {
		foreach (var host in this.GetAllDockHosts()) {
			if (host == null) continue;
			foreach (var tabStrip in host.AutoHideTabStrips)
				tabStrip?.Refresh();
		}
	}

	/// <summary>
	/// Refreshes all tool windows.
	/// </summary>
	private void RefreshToolWindows() {
		foreach (var win in this.ToolWindows)
			win.RefreshState();
	}

	/// <summary>
	/// Closes floating dock hosts that are open but empty.
	/// </summary>
	private void CloseEmptyFloatingDockHosts() {
		// Iterates a copy, so the collection can change while hosts are closing.
		foreach (var host in this.FloatingDockHosts.ToArray()) {
			if (host != null && host.IsOpen() && host.IsEmpty)
				host.Close(false);
		}
	}

	/// <summary>
	/// Sets the active state of a window, deactivating the window that was previously tracked as active.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <param name="isActive">Whether the window is active.</param>
	internal void SetWeakActiveState(ActivatableWindow window, bool isActive) {
		// Only one window is tracked as active, through a weak reference. Activating a different
		// window deactivates the previous one if it is still alive. Reactivating the same window
		// leaves it untouched.
		if (isActive) {
			ActivatableWindow? previous = null;
			if (this.weakHost != null && this.weakHost.TryGetTarget(out previous)) {
				if (previous != null && previous != window)
					previous.IsActive = false;
			}

			this.weakHost = new WeakReference<ActivatableWindow>(window);
		}
		else {
			// Deactivating any window clears the tracked reference, even when a different window
			// was the one tracked.
			this.weakHost = null;
		}

		window.IsActive = isActive;
	}

	/// <summary>
	/// Adds or removes a logical child of the DockSite.
	/// </summary>
	/// <param name="child">The logical child.</param>
	/// <param name="add">Whether to add the child; otherwise it is removed.</param>
	internal void UpdateLogicalChild(ILogical child, bool add) {
		if (child == null) return;

		if (add) {
			// A child is added only if it has no logical parent yet. A DockHost is always added,
			// even when it already has a parent. Removal happens only when this DockSite is the
			// parent.
			if (child.LogicalParent == null || child is DockHost)
				this.LogicalChildren.Add(child);
		}
		else if (child.LogicalParent == this) {
			this.LogicalChildren.Remove(child);
		}
	}

	/// <summary>
	/// Raises the CanExecuteChanged event of the window commands.
	/// </summary>
	internal void RaiseCommandsCanExecuteChanged() {
		this.activateNextDocumentCommand?.RaiseCanExecuteChanged();
		this.activateNextTabCommand?.RaiseCanExecuteChanged();
		this.activatePreviousDocumentCommand?.RaiseCanExecuteChanged();
		this.activatePreviousTabCommand?.RaiseCanExecuteChanged();
		this.closePrimaryDocumentCommand?.RaiseCanExecuteChanged();
		this.floatActiveWindowCommand?.RaiseCanExecuteChanged();
		this.activateWindowCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Shows or hides the floating dock hosts.
	/// </summary>
	/// <param name="restore">Whether the floating dock hosts that contain docking windows are shown again.</param>
	private void DetachFloatingDockHosts(bool restore) {
		if (restore) {
			foreach (var host in this.floatingDockHosts) {
				if (host == null || host.IsEmpty) continue;
				// On restore, only hosts whose content still holds docking windows are shown
				// again. Empty hosts stay hidden.
				if (host.Child is DockedElement element && element.ContainsDockingWindows)
					host.ShowWindow(false);
			}
		}
		else if (this.CanFloatingDockHostsHideOnDockSiteUnload && !this.ShouldHostFloatingWindows()) {
			foreach (var host in this.floatingDockHosts)
				host?.HideWindow();
		}
	}

	/// <summary>
	/// Raises the CanExecuteChanged event of the navigation commands.
	/// </summary>
	private void RaiseNavigationCommandsCanExecute() {
		this.closeActiveWindowCommand?.RaiseCanExecuteChanged();
		this.autoHideWindowCommand?.RaiseCanExecuteChanged();
		this.restoreWindowCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// Gets whether drag float previews are used.
	/// </summary>
	/// <returns>Whether drag float previews are used.</returns>
	internal bool GetUseDragFloatPreviews() {
		return this.UseDragFloatPreviews;
	}

	/// <summary>
	/// Gets whether floating windows are hosted within the DockSite.
	/// </summary>
	/// <returns>Whether floating windows are hosted.</returns>
	internal bool ShouldHostFloatingWindows() {
		// Floating windows are hosted when requested, or whenever the app does not run with a
		// classic desktop lifetime, since there are no separate top-level windows then.
		return this.UseHostedFloatingWindows || !IsClassicDesktop();
	}

	/// <summary>
	/// Gets whether popups are hosted within the DockSite.
	/// </summary>
	/// <returns>Whether popups are hosted.</returns>
	internal bool ShouldHostPopups() {
		return this.UseHostedPopups || !IsClassicDesktop();
	}

	/// <summary>
	/// Activates the next document.
	/// </summary>
	public void ActivateNextDocument() {
		var documents = this.Documents;
		if (documents.Count <= 0) return;

		var primaryDocument = this.PrimaryDocument;
		// With 3 documents and the primary at index 2, the index becomes 3 and wraps to 0. With no
		// primary the first document is used. With a primary that is not in the list, IndexOf
		// gives -1, so the index is 0.
		var index = primaryDocument != null ? documents.IndexOf(primaryDocument) + 1 : 0;
		if (index >= documents.Count)
			index = 0;

		documents[index].Activate(true);
	}

	/// <summary>
	/// Gets the command that activates the next document.
	/// </summary>
	public ICommand ActivateNextDocumentCommand
		=> this.activateNextDocumentCommand ??= new DelegateCommand<object>(this.ExecuteActivateNextDocument, this.CanExecuteActivateNextDocument);

	/// <summary>
	/// Gets or sets the key gesture that activates the next document.
	/// </summary>
	public KeyGesture ActivateNextDocumentKeyGesture {
		get => this.GetValue(ActivateNextDocumentKeyGestureProperty);
		set => this.SetValue(ActivateNextDocumentKeyGestureProperty, value);
	}

	/// <summary>
	/// Activates the next tab in the container of the active window.
	/// </summary>
	public void ActivateNextTab() {
		// Falls back to the primary document when no window is active.
		var window = this.ActiveWindow ?? this.PrimaryDocument;
		var container = window?.ParentContainer;
		if (container == null) return;

		var index = container.WindowsCore.IndexOf(window);
		// Does nothing when the window is not listed in its own parent container.
		if (index == -1) return;

		// With 4 tabs, index 3 wraps to 0. With a single tab, the same window is activated again.
		var nextIndex = index + 1 < container.WindowsCore.Count ? index + 1 : 0;
		container.WindowsCore[nextIndex].Activate(true);
	}

	/// <summary>
	/// Gets the command that activates the next tab.
	/// </summary>
	public ICommand ActivateNextTabCommand
		=> this.activateNextTabCommand ??= new DelegateCommand<object>(this.ExecuteActivateNextTab, this.CanExecuteActivateNextTab);

	/// <summary>
	/// Gets or sets the key gesture that activates the next tab.
	/// </summary>
	public KeyGesture ActivateNextTabKeyGesture {
		get => this.GetValue(ActivateNextTabKeyGestureProperty);
		set => this.SetValue(ActivateNextTabKeyGestureProperty, value);
	}

	/// <summary>
	/// Activates the previous document.
	/// </summary>
	public void ActivatePreviousDocument() {
		var documents = this.Documents;
		if (documents.Count <= 0) return;

		var primaryDocument = this.PrimaryDocument;
		// With the primary at index 0, the index becomes -1 and wraps to the last document. With
		// no primary the last document is used. With a primary that is not in the list, the index
		// is -2 and also wraps to the last.
		var index = primaryDocument != null ? documents.IndexOf(primaryDocument) - 1 : documents.Count - 1;
		if (index < 0)
			index = documents.Count - 1;

		documents[index].Activate(true);
	}

	/// <summary>
	/// Gets the command that activates the previous document.
	/// </summary>
	public ICommand ActivatePreviousDocumentCommand
		=> this.activatePreviousDocumentCommand ??= new DelegateCommand<object>(this.ExecuteActivatePreviousDocument, this.CanExecuteActivatePreviousDocument);

	/// <summary>
	/// Gets or sets the key gesture that activates the previous document.
	/// </summary>
	public KeyGesture ActivatePreviousDocumentKeyGesture {
		get => this.GetValue(ActivatePreviousDocumentKeyGestureProperty);
		set => this.SetValue(ActivatePreviousDocumentKeyGestureProperty, value);
	}

	/// <summary>
	/// Activates the previous tab in the container of the active window.
	/// </summary>
	public void ActivatePreviousTab() {
		var window = this.ActiveWindow ?? this.PrimaryDocument;
		var container = window?.ParentContainer;
		if (container == null) return;

		var index = container.WindowsCore.IndexOf(window);
		if (index == -1) return;

		// With 4 tabs, index 0 wraps to 3.
		var previousIndex = index > 0 ? index - 1 : container.WindowsCore.Count - 1;
		container.WindowsCore[previousIndex].Activate(true);
	}

	/// <summary>
	/// Gets the command that activates the previous tab.
	/// </summary>
	public ICommand ActivatePreviousTabCommand
		=> this.activatePreviousTabCommand ??= new DelegateCommand<object>(this.ExecuteActivatePreviousTab, this.CanExecuteActivatePreviousTab);

	/// <summary>
	/// Gets or sets the key gesture that activates the previous tab.
	/// </summary>
	public KeyGesture ActivatePreviousTabKeyGesture {
		get => this.GetValue(ActivatePreviousTabKeyGestureProperty);
		set => this.SetValue(ActivatePreviousTabKeyGestureProperty, value);
	}
}
