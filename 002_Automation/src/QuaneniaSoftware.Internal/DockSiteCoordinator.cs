using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;

namespace QuaneniaSoftware.Internal;

/// <summary>Processes various docking operations for a <see cref="DockSite"/>.</summary>
[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
internal class DockSiteCoordinator {

	private readonly DockSite dockSite;
	/// <summary>
	/// These are the dock hosts invalidated during the current operation; CompleteOperation empties
	/// the set.
	/// </summary>
	private readonly HashSet<DockHost> dirtyTitleDockHosts = new HashSet<DockHost>();
	/// <summary>
	/// This holds each touched window's dock host and state from before the current operation, and
	/// decides which change events are raised. It is emptied at the end of CompleteOperation.
	/// </summary>
	private readonly Dictionary<DockingWindow, DockingWindowSnapshot> windowSnapshots = new Dictionary<DockingWindow, DockingWindowSnapshot>();

	/// <summary>Initializes a new instance of the class.</summary>
	/// <param name="dockSite">The dock site to process docking operations for.</param>
	/// <exception cref="ArgumentNullException">The dockSite parameter is null.</exception>
	public DockSiteCoordinator(DockSite dockSite) {
		this.dockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
	}

	/// <summary>Inserts the specified docking window next to the specified dock target.</summary>
	/// <param name="window">The window to insert.</param>
	/// <param name="target">The dock target next to which the window is inserted.</param>
	/// <param name="index">The zero-based insertion index; zero appends unless new tabs go before existing tabs.</param>
	/// <returns><c>true</c> if the window was inserted; otherwise, <c>false</c>.</returns>
	private bool TryInsertIntoTarget(DockingWindow? window, IDockTarget? target, int index) {
		// Return false if a window or target wasn't specified
		if (window == null || target == null)
			return false;

		// A layout target places the window itself
		if (target is DockHostLayout layout)
			return layout.RestoreToDefaultLocation(window);

		// Locate the window that is the target or the first window of a tabbed MDI container target
		DockingWindow? targetWindow = target switch {
			DockingWindow dockingWindow => dockingWindow,
			TabbedMdiContainer tabbedMdiContainer => tabbedMdiContainer.Windows.FirstOrDefault(),
			_ => null
		};

		// Insert next to an open document
		if (targetWindow != null && targetWindow.IsCurrentlyOpen && targetWindow.Container is TabbedMdiContainer mdiContainer) {
			// The window takes the docked size of the container it joins.
			window.ContainerDockedSize = mdiContainer.GetCurrentDockedSize();

			// Determine the index to insert at
			if (index == 0 && !this.dockSite.AreNewTabsInsertedBeforeExistingTabs)
				index = mdiContainer.Windows.Count;
			// Index 0 appends unless the site inserts new tabs first, and the result is clamped to
			// the tab count. With 3 tabs, 0 becomes 3 (or stays 0 when inserting first), 7 becomes
			// 3 and -2 becomes 0.
			index = Math.Max(0, Math.Min(mdiContainer.Windows.Count, index));

			mdiContainer.Windows.Insert(index, window);

			DockHost? mdiDockHost = mdiContainer.DockHost;
			// Breadcrumbs of the window in its current state are removed from that host, so no
			// stale restore point remains beside its new place.
			this.RemoveBreadcrumbs(window.UniqueId, window.State, mdiDockHost);
			this.InvalidateDockHost(mdiDockHost);
			return true;
		}

		// Otherwise only a tool window can be inserted next to an open tool window
		if (window is not ToolWindow toolWindow)
			return false;

		// A ToolWindowContainer target is resolved through its first window, so an empty container
		// is never a target here.
		ToolWindow? targetToolWindow = target switch {
			ToolWindow targetTool => targetTool,
			ToolWindowContainer container => container.Windows.FirstOrDefault() as ToolWindow,
			_ => null
		};
		// Documents were handled above; a tool window joins only the container of an open tool
		// window.
		if (targetToolWindow == null || !targetToolWindow.IsCurrentlyOpen)
			return false;

		// Get the container
		ToolWindowContainer? toolWindowContainer = targetToolWindow.ParentContainer as ToolWindowContainer;
		if (toolWindowContainer == null)
			return false;

		window.ContainerDockedSize = toolWindowContainer.GetCurrentDockedSize();

		// Determine the index to insert at
		if (index == 0 && !this.dockSite.AreNewTabsInsertedBeforeExistingTabs)
			index = toolWindowContainer.Windows.Count;
		index = Math.Max(0, Math.Min(toolWindowContainer.Windows.Count, index));

		toolWindowContainer.Windows.Insert(index, toolWindow);

		DockHost? toolDockHost = toolWindowContainer.DockHost;
		this.RemoveBreadcrumbs(window.UniqueId, window.State, toolDockHost);
		this.InvalidateDockHost(toolDockHost);
		return true;
	}

	/// <summary>Brings the specified window to the front and optionally activates it.</summary>
	/// <param name="window">The window.</param>
	/// <param name="focus">A value indicating whether the window should become the active, focused window.</param>
	private static void ActivateWindow(DockingWindow? window, bool focus) {
		if (window == null)
			return;

		if (window.Container is ContentNode contentNode) {
			// Bring a document to the front of its MDI host
			contentNode.MdiHost?.BringToFront(window);
		}
		else if (window is ToolWindow toolWindow) {
			ToolWindowContainer? container = toolWindow.ParentContainer as ToolWindowContainer;
			if (container != null) {
				// Selection is posted to the dispatcher, so it changes after the current operation
				// returns rather than inside it. The auto-hide popup is opened unless it already
				// shows this tool window.
				DockHost? dockHost = container.DockHost;

				// Select the tool window within its container
				if (container.SelectedWindow != toolWindow)
					Dispatcher.UIThread.Post(() => container.SelectedWindow = toolWindow);

				// Show the auto-hide popup for the tool window
				if (container.State == DockingWindowState.AutoHide && dockHost != null && (!dockHost.IsAutoHidePopupOpen || dockHost.AutoHidePopupToolWindow != toolWindow))
					dockHost.OpenAutoHidePopup(toolWindow);
			}
		}

		// Without focus, the window is only brought to the front or selected.
		if (!focus)
			return;

		// Make the window the active window of its dock site
		if (!window.IsActive) {
			DockSite? site = window.DockSite;
			if (site != null)
				site.ActiveWindow = window;
		}

		// Top-level activation happens only on Windows and is posted, so it runs after the current
		// operation.
		if (OperatingSystem.IsWindows()) {
			Dispatcher.UIThread.Post(() => {
				// Activate the top-level window that hosts the window
				if (TopLevel.GetTopLevel(window) is WindowBase topLevel)
					topLevel.Activate();
			});
		}

		FocusHelper.TryFocusContent(window);
	}

	/// <summary>Closes the specified dockable windows.</summary>
	/// <param name="windows">The windows to close.</param>
	/// <param name="closeReason">The reason the windows are being closed.</param>
	/// <param name="force">A value indicating whether to close even if the closing event was cancelled.</param>
	/// <param name="allowDocumentDestroy">A value indicating whether closed documents may be destroyed.</param>
	/// <returns><c>true</c> if the windows were closed; otherwise, <c>false</c>.</returns>
	private bool CloseCore(IEnumerable<DockingWindow>? windows, CloseOperation closeReason, bool force, bool allowDocumentDestroy) {
		// Assume the windows will be closed successfully
		bool closedSuccessfully = true;

		if (windows != null) {
			// Only windows open in this dock site are closed, and others in the list are ignored.
			// An empty result counts as success.
			DockingWindow[] windowsToClose = windows.Where(this.IsOpenInThisSite).ToArray();
			if (windowsToClose.Length != 0) {
				// Closing goes ahead when RaiseWindowsClosing returns false, or regardless when
				// force is set.
				if (!this.dockSite.RaiseWindowsClosing(windowsToClose) || force) {
					// Destroy document windows if allowed
					allowDocumentDestroy &= this.dockSite.AreDocumentWindowsDestroyedOnClose;

					// Documents are destroyed only when both the caller and the dock site allow
					// it.
					foreach (DockingWindow window in windowsToClose) {
						window.SetCurrentValue(DockingWindow.CloseReasonProperty, closeReason);

						// Activate another window and remove the window from its host
						this.ActivateNextWindow(window, windowsToClose);
						// Another window was activated before this one is detached, with every
						// window in windowsToClose ignored. Activation therefore never lands on a
						// window closed later in this loop.
						this.DetachWindow(window);

						// Check for the primary document
						if (this.dockSite.PrimaryDocument == window) {
							// The new primary document is the most recently active filtered window
							// not being closed, or null when none remains.
							DockingWindow? primaryDocument = this.dockSite.GetFilteredWindows()
								.Where(w => !windowsToClose.Contains(w))
								.OrderByDescending(w => w.LastActiveDateTime)
								.FirstOrDefault();

							this.dockSite.PrimaryDocument = primaryDocument;
							primaryDocument?.SetCurrentValue(DockingWindow.IsSelectedProperty, true);
						}

						// Check active window of dock site
						if (this.dockSite.ActiveWindow == window)
							this.dockSite.ActiveWindow = null;
					}

					// Closed documents are destroyed only after the closed event, so handlers
					// still see them attached to the dock site.
					this.dockSite.RaiseWindowsClosed(windowsToClose);

					// Destroy all closed document windows
					if (allowDocumentDestroy) {
						foreach (DocumentWindow window in windowsToClose.OfType<DocumentWindow>())
							this.DestroyWindow(window);
					}
				}
				else {
					// Windows were not closed...make them re-open
					foreach (DockingWindow window in windowsToClose) {
						// When closing is cancelled without force, windows already marked closed
						// are reopened and false is returned.
						if (!window.IsOpen)
							window.SetIsOpen(true);
					}
					return false;
				}
			}
		}

		// Return whether the windows were closed successfully
		return closedSuccessfully;
	}

	/// <summary>Activates another window when the specified active window is going away.</summary>
	/// <param name="window">The window that is going away.</param>
	/// <param name="windowsToIgnore">An enumerable collection of windows to ignore.</param>
	private void ActivateNextWindow(DockingWindow? window, IEnumerable<DockingWindow>? windowsToIgnore) {
		// Only an active window hands activation on; for any other window nothing happens.
		if (window?.IsActive ?? false) {
			DockHost? dockHost = window.DockHost;
			if (dockHost != null) {
				// The ignored windows are materialized once, since the candidate filter checks
				// them for every window.
				DockingWindow[] ignoredWindows = windowsToIgnore != null ? windowsToIgnore.ToArray() : Array.Empty<DockingWindow>();

				// Find the most-recently activated window in the same dock host
				IOrderedEnumerable<DockingWindow> candidates = NodeSearch.FindAllNodes<DockingWindow>(dockHost, w => w != window && !ignoredWindows.Contains(w) && w.State != DockingWindowState.AutoHide)
					.Select(entry => entry.Node())
					.OrderByDescending(w => w.LastActiveDateTime);
				// candidates is a deferred query, so each enumeration below searches the node tree
				// again. Auto-hidden windows are never candidates.
				DockingWindow? windowToFocus = candidates.FirstOrDefault();

				// Find the most-recently activated window anywhere in the dock site
				if (windowToFocus == null) {
					// The search widens to the whole dock site when the same dock host has no
					// other window.
					candidates = NodeSearch.FindAllNodes<DockingWindow>(this.dockSite, w => w != window && !ignoredWindows.Contains(w) && w.State != DockingWindowState.AutoHide)
						.Select(entry => entry.Node())
						.OrderByDescending(w => w.LastActiveDateTime);
					windowToFocus = candidates.FirstOrDefault();
				}

				if (windowToFocus != null) {
					// When several windows share the same activation time, prefer one in the same container or the primary window
					if (candidates.TakeWhile(w => w.LastActiveDateTime == windowToFocus.LastActiveDateTime).ToArray().Length > 1) {
						// Ties on LastActiveDateTime are broken by the most recent candidate in
						// the leaving window's container, drawn from all candidates, not only the
						// tied ones. Failing that, the layout's primary window is used if it is a
						// candidate. Two windows tied in other containers still lose to an older
						// window in the same container.
						IEnumerable<DockingWindow> sameContainerWindows = candidates.Where(w => w.Container == window.Container);
						if (sameContainerWindows.Any()) {
							windowToFocus = sameContainerWindows.FirstOrDefault();
						}
						else {
							// The primary window comes from this host's MDI layout, or from the
							// primary dock host's when this host has none.
							DockHostLayout? layout = dockHost.MdiHost ?? this.dockSite.PrimaryDockHost?.MdiHost;
							if (layout != null) {
								DockingWindow? primaryWindow = layout.PrimaryWindow;
								if (primaryWindow != null && candidates.Contains(primaryWindow))
									windowToFocus = primaryWindow;
							}
						}
					}

					ActivateWindow(windowToFocus, true);
					return;
				}

				// No other window is available, so focus a dock host
				if (dockHost.IsFloating() && !candidates.Any() && this.dockSite.PrimaryDockHost != null)
					dockHost = this.dockSite.PrimaryDockHost;
				// This is reached only when no candidate exists anywhere; a floating dock host
				// then passes focus to the primary dock host.
				dockHost.Focus();
			}
		}
	}

	/// <summary>Destroys the specified window, removing all of its breadcrumbs.</summary>
	/// <param name="window">The window to destroy.</param>
	private void DestroyWindow(DockingWindow? window) {
		if (window == null)
			return;

		// All breadcrumbs of the window, in any state and dock host, are removed before it leaves
		// the site.
		this.RemoveBreadcrumbs(window.UniqueId, null, null);
		window.DockSite = null;
	}

	/// <summary>Docks the specified window in a new container at the specified side of a dock target.</summary>
	/// <param name="window">The window to dock.</param>
	/// <param name="target">The dock target.</param>
	/// <param name="side">The side of the target at which to dock.</param>
	/// <returns><c>true</c> if the window was docked; otherwise, <c>false</c>.</returns>
	private bool DockIntoTarget(DockingWindow? window, IDockTarget? target, Dock side) {
		if (window == null || target == null)
			return false;

		DockHost? dockHost = target.DockHost;
		if (dockHost == null)
			return false;

		// A tool window dropped beside a tabbed MDI container is wrapped in a tabbed MDI
		// container, like a document.
		if (window is ToolWindow toolWindow && target is not TabbedMdiContainer) {
			// Wrap the tool window in a new tool window container
			ToolWindowContainer toolWindowContainer = this.dockSite.CreateToolContainerFor(dockHost);
			toolWindowContainer.Windows.Add(toolWindow);
			this.InsertIntoSplitLayout(toolWindowContainer, target, side);
		}
		else {
			// Wrap the window in a new tabbed MDI container
			TabbedMdiContainer mdiContainer = this.dockSite.CreateTabbedContainerFor(dockHost);
			mdiContainer.Windows.Add(window);
			this.InsertIntoSplitLayout(mdiContainer, target, side);
		}

		return true;
	}

	/// <summary>Inserts the specified node at the specified side of a dock target in the split layout.</summary>
	/// <param name="node">The node to insert.</param>
	/// <param name="target">The dock target.</param>
	/// <param name="side">The side of the target at which to insert.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void InsertIntoSplitLayout(IDockSiteCore? node, IDockTarget? target, Dock side) {
		// Only nodes that are controls can be placed in a split container; any other node is
		// ignored.
		if (node is not Control control)
			return;

		bool inserted = false;
		DockHost? dockHost = target as DockHost;
		if (dockHost == null) {
			// Get the element that is the target, or that contains the target window
			DockedElement? targetElement = target as DockedElement ?? (target as DockingWindow)?.Container as DockedElement;
			if (targetElement != null) {
				dockHost = targetElement.DockHost;
				if (dockHost != null) {
					// When the target is a tabbed MDI container, the windows of the node move into
					// a new tabbed MDI container, and that container is inserted in place of the
					// node.
					bool isMdiTarget = targetElement is TabbedMdiContainer;
					if (isMdiTarget) {
						// Move all windows of the node into a new tabbed MDI container
						TabbedMdiContainer newMdiContainer = this.dockSite.CreateTabbedContainerFor(dockHost);
						// When the node is a DockedElement, its docked size is kept for the moved
						// windows; otherwise they take the size of the new container.
						Size dockedSize = node is DockedElement element ? element.DockedSize : newMdiContainer.GetCurrentDockedSize();
						foreach (DockingWindow window in NodeSearch.FindAllNodes<DockingWindow>(node, null).Select(entry => entry.Node()).ToArray()) {
							if (window != null) {
								// Windows without a container, or for which RemoveWindow returns
								// false, are left out.
								if (window.Container?.RemoveWindow(window) ?? false) {
									window.ContainerDockedSize = dockedSize;
									newMdiContainer.Windows.Add(window);
								}
							}
						}
						control = newMdiContainer;
					}

					// Check for the target being within a split container
					Tuple<SplitContainer, Control>? location = SplitContainer.GetSplitContainerAndHostControl(targetElement as Control);
					if (location != null) {
						SplitContainer? splitContainer = location.Item1;
						if (splitContainer != null) {
							Control? oldSiblingChild = location.Item2;
							if (oldSiblingChild != null) {
								this.InvalidateDockHost(dockHost);

								// Calculate the insertion index
								int childIndex = splitContainer.Children.IndexOf(oldSiblingChild);

								// Check for an insertion which will require splitting the existing container if it isn't the correct orientation
								if ((splitContainer.Orientation == Orientation.Horizontal && (side == Dock.Top || side == Dock.Bottom)) ||
										(splitContainer.Orientation == Orientation.Vertical && (side == Dock.Left || side == Dock.Right))) {
									// Create a new split container and nest the existing sibling within it
									SplitContainer newSplitContainer = DockSite.CreateSplitContainer(dockHost, side == Dock.Left || side == Dock.Right ? Orientation.Horizontal : Orientation.Vertical);
									// A horizontal split lays children left to right and a
									// vertical one top to bottom. Docking at Top or Bottom of a
									// horizontal split, or at Left or Right of a vertical one,
									// therefore needs a nested container of the other orientation.
									// That container takes the sibling's slot before the sibling
									// is added to it, so the sibling has already left the parent
									// and sits at index 0.
									splitContainer.ReplaceChild(childIndex, newSplitContainer);
									newSplitContainer.Children.Add(oldSiblingChild);
									newSplitContainer.ApplyTemplate();
									splitContainer = newSplitContainer;
									childIndex = 0;
								}

								// Check for an adjustment to the insertion index
								if (side == Dock.Right || side == Dock.Bottom)
									childIndex++;

								// Right and Bottom insert after the sibling. For a sibling at
								// index 2 in a split of matching orientation, docking Right
								// inserts at 3. After nesting, the sibling is at 0 and the node
								// goes to 0 or 1.
								splitContainer.InsertChild(childIndex, control);
								inserted = true;
							}
						}
					}
					// Check for the target being directly within a tabbed MDI host
					else if (isMdiTarget) {
						// This finds the target's parent, to tell whether the target sits directly
						// in a tabbed MDI host rather than in a split container.
						NodeEntry<DockedElement>? entry = NodeSearch.FindAllNodes<DockedElement>(dockHost, e => e == targetElement).FirstOrDefault();
						if (entry != null) {
							if (entry.ParentNode() is TabbedMdiHost tabbedMdiHost) {
								this.InvalidateDockHost(dockHost);

								Control? childControl = tabbedMdiHost.Child;
								if (childControl != null) {
									// Create a new split container and nest the existing child within it
									SplitContainer newSplitContainer = DockSite.CreateSplitContainer(dockHost, side == Dock.Left || side == Dock.Right ? Orientation.Horizontal : Orientation.Vertical);
									// The flag is scoped with try/finally so it is cleared even if
									// setting Child throws.
									try {
										tabbedMdiHost.SetSuppressDockHostReset(true);
										tabbedMdiHost.Child = newSplitContainer;
									}
									finally {
										tabbedMdiHost.SetSuppressDockHostReset(false);
									}
									// The old child is added only after the host has taken the new
									// container, by which point it has left the host.
									newSplitContainer.Children.Add(childControl);

									int childIndex = 0;
									if (side == Dock.Right || side == Dock.Bottom)
										childIndex++;
									newSplitContainer.InsertChild(childIndex, control);

									newSplitContainer.ApplyTemplate();
								}
								else
									tabbedMdiHost.Child = control;
								inserted = true;
							}
						}
					}
				}
			}
			else if (target != null) {
				// Targets that are neither elements nor windows with an element container fall
				// through to root-level insertion into their dock host below.
				dockHost = target.DockHost;
			}
		}

		if (dockHost != null) {
			this.InvalidateDockHost(dockHost);
			// This runs on every path, including when the node was already inserted next to the
			// target.
			PrepareDockHost(dockHost);
			if (inserted)
				return;

			// Create a split container if the existing child is not a split container of the proper orientation
			Control? hostChild = dockHost.Child;
			SplitContainer? rootSplitContainer = hostChild as SplitContainer;
			// The root is replaced when it is missing or has the wrong orientation for the side,
			// by the same rule as the nested case above.
			if (rootSplitContainer == null || (rootSplitContainer.Orientation == Orientation.Horizontal && (side == Dock.Top || side == Dock.Bottom)) ||
					(rootSplitContainer.Orientation == Orientation.Vertical && (side == Dock.Left || side == Dock.Right))) {
				// Create a new split container and nest the host's existing child within it
				SplitContainer newSplitContainer = DockSite.CreateSplitContainer(dockHost, side == Dock.Left || side == Dock.Right ? Orientation.Horizontal : Orientation.Vertical);
				try {
					dockHost.SetSuppressDockHostReset(true);
					dockHost.Child = newSplitContainer;
				}
				finally {
					dockHost.SetSuppressDockHostReset(false);
				}

				if (hostChild != null)
					newSplitContainer.Children.Add(hostChild);
				newSplitContainer.ApplyTemplate();
				rootSplitContainer = newSplitContainer;
			}

			// Add the control to the dock host
			if (rootSplitContainer != null) {
				// At the root, Left and Top insert first, while Right and Bottom append.
				int childIndex = side switch {
					Dock.Left or Dock.Top => 0,
					_ => rootSplitContainer.Children.Count
				};
				rootSplitContainer.InsertChild(childIndex, control);
			}
		}
	}

	/// <summary>Completes a docking operation by cleaning up layouts and raising change notifications.</summary>
	private void CompleteOperation() {
		// Empty containers are removed first, so the refresh and the empty-host checks below see
		// the cleaned layout.
		this.CleanUpAllDockHosts();
		// The resolved flags of changed windows are updated before any event is raised, so
		// handlers read current values.
		this.UpdateSnapshotWindows();
		// State and dock host changes are judged against the snapshots taken at each window's
		// first change. The snapshots are cleared only at the end, after both events have read
		// them.
		this.RaiseStateChanges();
		// Invalidated hosts are refreshed and retitled here, and closed when empty without
		// deferred content; the set is then emptied.
		this.UpdateInvalidatedDockHosts();
		this.dockSite.RequestLoad();
		// ValidateActiveWindow may replace the active window, and UpdatePrimaryDocument reads the
		// result, so they must run in this order.
		this.ValidateActiveWindow();
		this.UpdatePrimaryDocument();
		this.RaiseDockHostChanges();
		// Clearing here makes the next operation take fresh snapshots. Without it, a later
		// operation would compare against state from an earlier one.
		this.windowSnapshots.Clear();
	}

	/// <summary>Replaces the active window and primary document when the active window has left the dock site.</summary>
	private void ValidateActiveWindow() {
		DockingWindow? activeWindow = this.dockSite.ActiveWindow;
		// Only an active window that no longer belongs to this site is replaced.
		if (activeWindow == null || activeWindow.DockSite == this.dockSite)
			return;

		DockingWindow? newActiveWindow = null;

		// Replace the primary document
		if (activeWindow == this.dockSite.PrimaryDocument) {
			// If that window was also the primary document, the most recent filtered window takes
			// both roles.
			newActiveWindow = this.dockSite.GetFilteredWindows().OrderByDescending(w => w.LastActiveDateTime).FirstOrDefault();
			this.dockSite.PrimaryDocument = newActiveWindow;
		}

		// Otherwise, or when no filtered window is left, the most recent window of any kind
		// becomes active.
		if (newActiveWindow == null)
			newActiveWindow = this.dockSite.GetAllWindows().OrderByDescending(w => w.LastActiveDateTime).FirstOrDefault();

		this.dockSite.ActiveWindow = newActiveWindow;
		if (newActiveWindow != null)
			ActivateWindow(newActiveWindow, false);
	}

	/// <summary>Prepares the specified dock host for modifications.</summary>
	/// <param name="dockHost">The dock host.</param>
	private static void PrepareDockHost(DockHost? dockHost) {
		if (dockHost != null)
			dockHost.EnsureFloatingWindowRestored(true);
	}

	/// <summary>Floats the specified windows in a new floating dock host.</summary>
	/// <param name="windows">The windows to float.</param>
	/// <param name="location">An optional location for the floating window.</param>
	/// <param name="size">An optional size for the floating window.</param>
	/// <param name="asToolWindows">A value indicating whether the windows are floated in a tool window container; otherwise in a tabbed MDI.</param>
	/// <returns><c>true</c> if the windows were floated; otherwise, <c>false</c>.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private bool FloatWindows(IEnumerable<DockingWindow>? windows, Point? location, Size? size, bool asToolWindows) {
		if (windows != null) {
			DockingWindow[] windowsToFloat = windows.ToArray();
			DockingWindow? firstWindow = windowsToFloat.FirstOrDefault();
			DockingWindow? primaryWindow = windowsToFloat.FirstOrDefault(w => w.IsSelected) ?? firstWindow;
			if (primaryWindow != null && firstWindow != null) {
				// Try to restore into the floating dock host that the first window was last in
				if (!location.HasValue && !size.HasValue) {
					// A previous floating location is reused only when the caller gave neither a
					// location nor a size. Breadcrumbs are matched by their container's state:
					// Docked for tool windows, Document otherwise.
					Guid windowId = firstWindow.UniqueId;
					DockingWindowState state = asToolWindows ? DockingWindowState.Docked : DockingWindowState.Document;
					foreach (NodeEntry<WindowBreadcrumb> entry in NodeSearch.FindAllNodesInRoots<WindowBreadcrumb>(this.dockSite.FloatingDockHosts, b => b.UniqueId == windowId)) {
						if (entry.ParentNode() is BreadcrumbContainer container && container.State == state) {
							DockHost? floatingDockHost = container.DockHost;
							if (floatingDockHost != null) {
								this.DetachWindow(firstWindow);
								if (this.TryRestoreFromBreadcrumb(firstWindow, floatingDockHost, state, null)) {
									// Once restored, the first window's remaining breadcrumbs in
									// all floating hosts are removed, so it keeps no second
									// restore point.
									this.RemoveBreadcrumbs(firstWindow.UniqueId, null, firstWindow.DockHost);

									// Place the other windows next to the first window
									int index = 0;
									// index counts the first window too, so the others go to 1, 2
									// and so on next to the first window.
									foreach (DockingWindow window in windowsToFloat) {
										if (window != firstWindow) {
											this.PlaceWindow(window, firstWindow, null, null, index);
											this.RemoveBreadcrumbs(window.UniqueId, null, window.DockHost);
										}
										index++;
									}
									return true;
								}
							}
						}
					}
				}

				// Determine the size if not already set
				Size? floatingSize = size;
				if (!floatingSize.HasValue) {
					DockingWindowContainerBase? parentContainer = primaryWindow.ParentContainer;
					// A container without positive bounds is not used as a size source. Otherwise
					// each dimension is the container's size, but at least 100 unless the window's
					// maximum container size is smaller. For bounds 80 by 500 and a maximum of 300
					// by 60: width is max(min(100, 300), 80) = 100 and height is max(min(100, 60),
					// 500) = 500.
					if (parentContainer != null && parentContainer.Bounds.Width > 0 && parentContainer.Bounds.Height > 0)
						floatingSize = new Size(Math.Max(Math.Min(100, primaryWindow.ContainerMaxSizeResolved.Width), parentContainer.Bounds.Width),
							Math.Max(Math.Min(100, primaryWindow.ContainerMaxSizeResolved.Height), parentContainer.Bounds.Height));

					// Use the size based on the docked size of the primary window
					if (!floatingSize.HasValue)
						floatingSize = primaryWindow.GetDefaultFloatingSize();

					if (asToolWindows) {
						const double borderThickness = 1;
						// Tool windows get one unit of border on each side, so 300 by 200 becomes
						// 302 by 202.
						floatingSize = new Size(floatingSize.Value.Width + 2 * borderThickness, floatingSize.Value.Height + 2 * borderThickness);
					}
				}

				// Create the new floating dock host
				DockHost newFloatingDockHost = this.dockSite.AddDockHost();
				newFloatingDockHost.FloatingWindowSize = floatingSize.Value;

				// Check for an explicit placement position
				if (location.HasValue)
					newFloatingDockHost.FloatingWindowLocation = location.Value;
				this.InvalidateDockHost(newFloatingDockHost);

				// The drop request is resolved before the windows move in and applied after they
				// have.
				DockRequest floatingWindow = this.dockSite.ResolveDropTarget(newFloatingDockHost, null, default, false);

				if (asToolWindows) {
					// Add all the windows to the same tool window container in the floating dock host
					ToolWindowContainer toolWindowContainer = this.dockSite.CreateToolContainerFor(newFloatingDockHost);
					newFloatingDockHost.Child = toolWindowContainer;
					foreach (DockingWindow window in windowsToFloat) {
						this.DetachWindow(window);
						toolWindowContainer.Windows.Add(window);
						this.RemoveBreadcrumbs(window.UniqueId, window.State, newFloatingDockHost);
					}
				}
				else {
					// Clone the MDI host into a new workspace in the floating dock host
					DockHostLayout? hostLayout = this.dockSite.hostLayout;
					if (hostLayout == null)
						return false;

					Workspace? floatingWorkspace = this.dockSite.CreateWorkspace();
					if (floatingWorkspace == null)
						return false;

					if (hostLayout.CloneForFloatingDockHost() is not TabbedMdiHost floatingMdiHost)
						return false;

					floatingWorkspace.Content = floatingMdiHost;
					newFloatingDockHost.Child = floatingWorkspace;
					TabbedMdiContainer mdiContainer = this.dockSite.CreateTabbedContainerFor(newFloatingDockHost);
					floatingMdiHost.Child = mdiContainer;

					// Add all the documents to the same tabbed MDI container in the floating dock host
					foreach (DockingWindow window in windowsToFloat) {
						this.DetachWindow(window);
						mdiContainer.Windows.Add(window);
						this.RemoveBreadcrumbs(window.UniqueId, window.State, newFloatingDockHost);
					}
				}

				// Update the size mode so the window actually appears
				bool sizeToContent = !size.HasValue && primaryWindow.SizeToContentModes.HasFlag(SizeToContentModes.Floating);
				// Size to content applies only when no explicit size was given and the window
				// allows it while floating.
				floatingWindow.ApplyState(true, true, sizeToContent);

				// Successfully created floating window
				return true;
			}
		}

		// Invalid arguments
		return false;
	}

	/// <summary>Gets the side at which the specified tool window auto-hides.</summary>
	/// <param name="toolWindow">The tool window.</param>
	/// <returns>A <see cref="Dock"/> value indicating the side.</returns>
	private static Dock GetAutoHideSide(ToolWindow toolWindow) {
		// Right is used when the tool window has no current side.
		return toolWindow.GetCurrentSide() ?? Dock.Right;
	}

	/// <summary>Finds the tool window container at the specified edge of a dock host.</summary>
	/// <param name="dockHost">The dock host.</param>
	/// <param name="side">The side of the dock host.</param>
	/// <returns>The tool window container, if one was found; otherwise, <c>null</c>.</returns>
	private static ToolWindowContainer? FindEdgeToolWindowContainer(DockHost? dockHost, Dock side) {
		ToolWindowContainer? result = null;
		if (dockHost == null)
			return result;

		// Locate the split container of the proper orientation
		SplitContainer? splitContainer = dockHost.Child as SplitContainer;
		if (splitContainer != null && ((DockedElement)splitContainer).ContainsWorkspace) {
			Orientation orientation = side == Dock.Left || side == Dock.Right ? Orientation.Horizontal : Orientation.Vertical;
			if (splitContainer.Orientation != orientation)
				splitContainer = splitContainer.Children.OfType<SplitContainer>().FirstOrDefault(x => x.Orientation == orientation && ((DockedElement)x).ContainsWorkspace);
		}
		if (splitContainer == null)
			return result;

		if (side == Dock.Left || side == Dock.Top) {
			// Walk from the start until a non-empty container or a non-container child
			for (int index = 0; index < splitContainer.Children.Count; index++) {
				if (splitContainer.Children[index] is not ToolWindowContainer container)
					break;
				result = container;
				if (container.Windows.Count != 0)
					break;
			}
		}
		else {
			// Walk from the end until a non-empty container or a non-container child
			for (int index = splitContainer.Children.Count - 1; index >= 0; index--) {
				if (splitContainer.Children[index] is not ToolWindowContainer container)
					break;
				result = container;
				if (container.Windows.Count != 0)
					break;
			}
		}

		return result;
	}

	/// <summary>Gets the unique IDs of the windows and breadcrumbs within the specified dock host.</summary>
	/// <param name="dockHost">The dock host.</param>
	/// <returns>The unique IDs.</returns>
	private static IEnumerable<Guid> GetNodeIds(DockHost? dockHost) {
		if (dockHost == null)
			yield break;

		// Deferred content stands in for the host's child when present, and a single deferred
		// window yields only its own ID.
		IDockSiteCore root = dockHost.HasDeferredContent() ? dockHost.GetDeferredContent() ?? dockHost : dockHost;
		if (root is DockingWindow rootWindow) {
			yield return rootWindow.UniqueId;
			yield break;
		}

		foreach (NodeEntry<DockingWindowContainerBase> entry in NodeSearch.FindAllNodes<DockingWindowContainerBase>(dockHost, null)) {
			if (entry == null)
				continue;

			IDockSiteCore? container = entry.Node();
			IEnumerable<IDockSiteCore>? childNodes = container?.ChildNodes;
			if (childNodes == null)
				continue;

			foreach (IDockSiteCore child in childNodes) {
				if (child is DockingWindow window)
					yield return window.UniqueId;
				else if (child is WindowBreadcrumb breadcrumb)
					yield return breadcrumb.UniqueId;
			}
		}
	}

	/// <summary>Marks the specified dock host as needing an update when the operation completes.</summary>
	/// <param name="dockHost">The dock host.</param>
	private void InvalidateDockHost(DockHost? dockHost) {
		// The set makes SetIsInvalidated(true) run once per host per operation.
		// UpdateInvalidatedDockHosts resets the flag and empties the set.
		if (dockHost == null || this.dirtyTitleDockHosts.Contains(dockHost))
			return;

		this.dirtyTitleDockHosts.Add(dockHost);
		dockHost.SetIsInvalidated(true);
	}

	/// <summary>Records the state of the specified window before it is changed.</summary>
	/// <param name="window">The window.</param>
	private void TakeSnapshot(DockingWindow? window) {
		// Only the first snapshot of a window in an operation is kept. A window touched several
		// times still reports its state from before the operation began.
		if (window != null && !this.windowSnapshots.ContainsKey(window))
			this.windowSnapshots[window] = new DockingWindowSnapshot(window);
	}

	/// <summary>Records the states of the specified windows before they are changed.</summary>
	/// <param name="windows">The windows.</param>
	private void TakeSnapshots(IEnumerable<DockingWindow>? windows) {
		if (windows != null) {
			foreach (DockingWindow window in windows)
				this.TakeSnapshot(window);
		}
	}

	/// <summary>Places the specified window at a target, its last location, or its default location.</summary>
	/// <param name="window">The window.</param>
	/// <param name="target">The optional dock target.</param>
	/// <param name="state">The optional target state; otherwise the current state of the window.</param>
	/// <param name="side">The optional side.</param>
	/// <param name="index">The insertion index when inserted next to the target.</param>
	private void PlaceWindow(DockingWindow? window, IDockTarget? target, DockingWindowState? state, Dock? side, int index) {
		if (window == null)
			return;

		DockingWindowState targetState = state ?? window.State;
		DockHost? targetDockHost = target as DockHost;

		// When only the state changes, the window stays in its dock host. The exception is a
		// document whose host has no MDI host; it goes to the primary dock host.
		if (window.IsCurrentlyOpen) {
			// Stay in the current dock host when only the state changes
			if (targetDockHost == null && window.State != targetState) {
				DockHost? currentDockHost = window.DockHost;
				if (currentDockHost != null) {
					if (targetState == DockingWindowState.Document && currentDockHost.MdiHost == null)
						targetDockHost = this.dockSite.PrimaryDockHost;
					else
						targetDockHost = currentDockHost;
				}
			}
			this.DetachWindow(window);
		}

		// Placement falls back in order: next to the target, then at a breadcrumb for the target
		// state, then at the default location.
		if (target == null || !this.TryInsertIntoTarget(window, target, index)) {
			if (!this.TryRestoreFromBreadcrumb(window, targetDockHost, targetState, side))
				this.PlaceAtDefaultLocation(window, targetDockHost, targetState, side);
		}

		this.InvalidateDockHost(window.DockHost);
	}

	/// <summary>Removes empty containers from all dock hosts.</summary>
	private void CleanUpAllDockHosts() {
		foreach (DockHost dockHost in this.dockSite.GetAllDockHosts()) {
			if (dockHost != null)
				this.CleanUpDockHost(dockHost);
		}
	}

	/// <summary>Removes the empty auto-hide containers of a collection.</summary>
	/// <param name="containers">The containers.</param>
	private static void RemoveEmptyAutoHideContainers(Collection<ToolWindowContainer> containers) {
		for (int index = containers.Count - 1; index >= 0; index--) {
			if (!containers[index].HasWindowsOrBreadcrumbs())
				containers.RemoveAt(index);
		}
	}

	/// <summary>Removes empty containers from the specified dock host.</summary>
	/// <param name="dockHost">The dock host.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void CleanUpDockHost(DockHost? dockHost) {
		if (dockHost == null)
			return;

		// Remove empty auto-hide containers
		RemoveEmptyAutoHideContainers(dockHost.AutoHideLeftContainers);
		RemoveEmptyAutoHideContainers(dockHost.AutoHideTopContainers);
		RemoveEmptyAutoHideContainers(dockHost.AutoHideRightContainers);
		RemoveEmptyAutoHideContainers(dockHost.AutoHideBottomContainers);

		switch (dockHost.Child) {
			case SplitContainer splitContainer: {
					this.CleanUpSplitContainer(splitContainer);

					int childCount = splitContainer.Children.Count;
					if (childCount == 0) {
						// Remove the empty split container
						dockHost.Child = null;
					}
					else if (childCount == 1) {
						// Replace the split container with its only child
						Control child = splitContainer.Children[0];
						if (child is DockedElement element) {
							if (splitContainer.Orientation == Orientation.Horizontal)
								element.DockedSize = new Size(splitContainer.Bounds.Width, element.DockedSize.Height);
							else
								element.DockedSize = new Size(element.DockedSize.Width, splitContainer.Bounds.Height);
						}

						// The try/finally clears the suppression flag even if removing the child
						// throws.
						try {
							splitContainer.SetSuppressDockHostReset(true);
							// The only child is removed from the split container before it becomes
							// the host's Child, since a control can have only one parent.
							splitContainer.Children.RemoveAt(0);
						}
						finally {
							splitContainer.SetSuppressDockHostReset(false);
						}
						dockHost.Child = child;
					}
					break;
				}

			case ToolWindowContainer toolWindowContainer:
				// Remove an empty tool window container
				if (!toolWindowContainer.HasWindowsOrBreadcrumbs())
					dockHost.Child = null;
				break;

			case Workspace workspace:
				this.CleanUpWorkspace(workspace);
				break;
		}
	}

	/// <summary>Recursively removes empty containers inside the specified split container.</summary>
	/// <param name="splitContainer">The split container.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void CleanUpSplitContainer(SplitContainer? splitContainer) {
		if (splitContainer == null)
			return;

		// The loop walks backwards so that removing or inserting at index leaves the children
		// still to be visited at their positions.
		for (int index = splitContainer.Children.Count - 1; index >= 0; index--) {
			Control child = splitContainer.Children[index];

			if (child is SplitContainer childSplitContainer) {
				// The nested container is cleaned first, so its child count below reflects
				// containers that were already emptied and removed.
				this.CleanUpSplitContainer(childSplitContainer);

				int childCount = childSplitContainer.Children.Count;
				if (childCount == 0) {
					// Remove the empty split container
					splitContainer.Children.RemoveAt(index);
				}
				else if (childCount == 1) {
					// Replace the nested split container with its only child
					Control onlyChild = childSplitContainer.Children[0];
					// A horizontal container hands its full width to the surviving child and keeps
					// the child's height; a vertical one hands over its height. For a 400-wide
					// horizontal container and a child of 150 by 300, the child becomes 400 by
					// 300.
					if (onlyChild is DockedElement element) {
						if (childSplitContainer.Orientation == Orientation.Horizontal)
							element.DockedSize = new Size(childSplitContainer.Bounds.Width, element.DockedSize.Height);
						else
							element.DockedSize = new Size(element.DockedSize.Width, childSplitContainer.Bounds.Height);
					}

					try {
						splitContainer.SetSuppressDockHostReset(true);
						// The child container leaves the parent, and its only child leaves it,
						// before that child is reinserted, because an Avalonia control can have
						// only one parent at a time.
						splitContainer.Children.RemoveAt(index);
					}
					finally {
						splitContainer.SetSuppressDockHostReset(false);
					}
					try {
						childSplitContainer.SetSuppressDockHostReset(true);
						childSplitContainer.Children.RemoveAt(0);
					}
					finally {
						childSplitContainer.SetSuppressDockHostReset(false);
					}
					// The loop then moves on to index - 1, so the moved child is not visited
					// again; the recursive call above already cleaned it.
					splitContainer.Children.Insert(index, onlyChild);
				}
				else if (splitContainer.Orientation == childSplitContainer.Orientation) {
					// Move the children of a nested split container with the same orientation up a level
					Control[] children = childSplitContainer.Children.ToArray();
					// The children were copied first because the loop below removes them from
					// childSplitContainer.
					try {
						splitContainer.SetSuppressDockHostReset(true);
						splitContainer.Children.RemoveAt(index);
					}
					finally {
						splitContainer.SetSuppressDockHostReset(false);
					}

					foreach (Control nestedChild in children) {
						try {
							childSplitContainer.SetSuppressDockHostReset(true);
							// Each child is detached from the old container before it is inserted
							// into the parent, since a control can have only one parent.
							childSplitContainer.Children.Remove(nestedChild);
						}
						finally {
							childSplitContainer.SetSuppressDockHostReset(false);
						}
						// index advances past the moved children, and the outer loop's decrement
						// then lands on the last of them, so they are visited again at the new
						// level. With three children moved to index 2, index ends at 5 and the
						// next passes visit 4, 3 and 2.
						splitContainer.Children.Insert(index++, nestedChild);
					}
				}
			}
			else if (child is ToolWindowContainer toolWindowContainer) {
				// Remove an empty tool window container
				if (!toolWindowContainer.HasWindowsOrBreadcrumbs())
					splitContainer.Children.RemoveAt(index);
			}
			else if (child is TabbedMdiContainer tabbedMdiContainer) {
				// Remove an empty tabbed MDI container
				if (!tabbedMdiContainer.HasWindowsOrBreadcrumbs())
					splitContainer.Children.RemoveAt(index);
			}
			else if (child is Workspace workspace) {
				this.CleanUpWorkspace(workspace);
			}
		}
	}

	/// <summary>Removes empty containers from the specified tabbed MDI host.</summary>
	/// <param name="mdiHost">The tabbed MDI host.</param>
	private void CleanUpMdiHost(TabbedMdiHost? mdiHost) {
		if (mdiHost == null)
			return;

		SplitContainer? splitContainer = mdiHost.Child as SplitContainer;
		if (splitContainer == null) {
			// Remove an empty tabbed MDI container
			if (mdiHost.Child is TabbedMdiContainer tabbedMdiContainer && !tabbedMdiContainer.HasWindowsOrBreadcrumbs())
				mdiHost.Child = null;
			return;
		}

		this.CleanUpSplitContainer(splitContainer);

		int childCount = splitContainer.Children.Count;
		if (childCount == 0) {
			mdiHost.Child = null;
		}
		else if (childCount == 1) {
			// Replace the split container with its only child
			Control child = splitContainer.Children[0];
			if (child is DockedElement element) {
				if (splitContainer.Orientation == Orientation.Horizontal)
					element.DockedSize = new Size(splitContainer.Bounds.Width, element.DockedSize.Height);
				else
					element.DockedSize = new Size(element.DockedSize.Width, splitContainer.Bounds.Height);
			}

			splitContainer.SetSuppressDockHostReset(true);
			splitContainer.Children.RemoveAt(0);
			splitContainer.SetSuppressDockHostReset(false);
			mdiHost.Child = child;
		}
	}

	/// <summary>Removes empty containers from the tabbed MDI host of the specified workspace.</summary>
	/// <param name="containerWorkspace">The workspace.</param>
	private void CleanUpWorkspace(Workspace? containerWorkspace) {
		var tabbedMdiHost = containerWorkspace is not null ? containerWorkspace.Content as TabbedMdiHost : null;
		if (tabbedMdiHost is not null) {
			this.CleanUpMdiHost(tabbedMdiHost);
		}
	}

	/// <summary>Prepares the specified closed windows for opening and raises the opening event.</summary>
	/// <param name="windows">An enumerable collection of windows that are opening.</param>
	private void PrepareWindowsForOpening(IEnumerable<DockingWindow>? windows) {
		if (windows != null) {
			foreach (var window in windows) {
				if (window != null)
					this.dockSite.RestoreSerializedWindow(window);
			}
		}

		this.dockSite.RaiseWindowsOpening(windows!);
	}

	/// <summary>Raises the dock host changed event for the windows whose dock host changed.</summary>
	private void RaiseDockHostChanges() {
		DockingWindow[] windows = this.windowSnapshots
			.Where(pair => pair.Key.DockHost != pair.Value.GetDockHost())
			.Select(pair => pair.Key)
			.ToArray();
		if (windows.Length != 0)
			this.dockSite.RaiseWindowsDockHostChanged(windows);
	}

	/// <summary>Raises the state changed event for the windows whose state changed.</summary>
	private void RaiseStateChanges() {
		DockingWindow[] windows = this.windowSnapshots
			.Where(pair => pair.Key.State != pair.Value.GetState())
			.Select(pair => pair.Key)
			.ToArray();
		if (windows.Length != 0)
			this.dockSite.RaiseWindowsStateChanged(windows);
	}

	/// <summary>Removes the breadcrumbs of tool windows, and optionally of documents, from the dock site.</summary>
	/// <param name="includeDocuments">A value indicating whether breadcrumbs of all windows are removed.</param>
	private void ClearBreadcrumbs(bool includeDocuments) {
		foreach (NodeEntry<WindowBreadcrumb> entry in NodeSearch.FindAllNodes<WindowBreadcrumb>(this.dockSite, null)) {
			WindowBreadcrumb? breadcrumb = entry.Node();
			if (breadcrumb == null)
				continue;

			DockingWindow? window = this.dockSite.FindWindowByUniqueId(breadcrumb.UniqueId);
			// Without documents, only tool window breadcrumbs are removed. A breadcrumb whose
			// window isn't loaded is judged by its serialized kind.
			bool remove = includeDocuments || (window != null ? window is ToolWindow : this.dockSite.HasXmlWindow(breadcrumb.UniqueId, DockingWindowItemKind.Tool));
			if (remove && entry.ParentNode() is BreadcrumbContainer container) {
				this.InvalidateDockHost(container.DockHost);
				container.RemoveBreadcrumb(breadcrumb);
			}
		}
	}

	/// <summary>Removes the breadcrumbs with the specified unique ID.</summary>
	/// <param name="uniqueId">The unique ID of the window.</param>
	/// <param name="state">The optional state of the containers whose breadcrumbs are removed.</param>
	/// <param name="dockHost">The optional dock host that limits the search.</param>
	private void RemoveBreadcrumbs(Guid uniqueId, DockingWindowState? state, DockHost? dockHost) {
		IList<NodeEntry<WindowBreadcrumb>> entries;
		if (dockHost != null) {
			// A primary dock host is searched alone, while any other host widens the search to all
			// floating dock hosts. Without a host, the whole site is searched.
			if (dockHost.IsPrimary)
				entries = NodeSearch.FindAllNodes<WindowBreadcrumb>(dockHost, b => b.UniqueId == uniqueId);
			else
				entries = NodeSearch.FindAllNodesInRoots<WindowBreadcrumb>(this.dockSite.FloatingDockHosts, b => b.UniqueId == uniqueId);
		}
		else
			entries = NodeSearch.FindAllNodes<WindowBreadcrumb>(this.dockSite, b => b.UniqueId == uniqueId);

		foreach (NodeEntry<WindowBreadcrumb> entry in entries) {
			if (entry.ParentNode() is BreadcrumbContainer container) {
				// With a state given, breadcrumbs in containers of other states are kept.
				if (state.HasValue && container.State != state.Value)
					continue;

				this.InvalidateDockHost(container.DockHost);
				container.RemoveBreadcrumb(entry.Node());
			}
		}
	}

	/// <summary>Removes the specified window from its container, leaving a breadcrumb.</summary>
	/// <param name="window">The window.</param>
	private void DetachWindow(DockingWindow? window) {
		if (window == null)
			return;

		DockHost? dockHost = window.DockHost;
		this.InvalidateDockHost(dockHost);

		switch (window.State) {
			case DockingWindowState.Document: {
					DockHostLayout? layout = (window.Container as ContentNode)?.MdiHost;
					if (layout != null) {
						// Existing breadcrumbs of the window's current state in this host are
						// removed before it leaves.
						this.RemoveBreadcrumbs(window.UniqueId, window.State, dockHost);
						layout.Remove(window, true);
						if (layout is Layoutable layoutable)
							layoutable.UpdateLayout();
					}
					break;
				}

			case DockingWindowState.Docked:
			case DockingWindowState.AutoHide: {
					if (window is ToolWindow toolWindow) {
						// The site's auto-hide popup is closed only when it shows this window.
						this.RemoveBreadcrumbs(window.UniqueId, window.State, dockHost);

						// Close the auto-hide popup of the window
						if (window.State == DockingWindowState.AutoHide && this.dockSite.AutoHidePopupToolWindow == window)
							this.dockSite.CloseAutoHidePopups(true);

						ToolWindowContainer? toolWindowContainer = toolWindow.ParentContainer as ToolWindowContainer;
						if (toolWindowContainer != null) {
							toolWindowContainer.LeaveDockingBreadcrumb(toolWindow);
							toolWindowContainer.UpdateLayout();
						}
					}
					break;
				}
		}

		// Every detached window ends up not open, whatever its state.
		window.SetCurrentValue(DockingWindow.IsOpenProperty, false);
	}

	/// <summary>Places the specified window at its default location.</summary>
	/// <param name="window">The window.</param>
	/// <param name="targetDockHost">The optional target dock host.</param>
	/// <param name="state">The target state.</param>
	/// <param name="side">The optional side.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void PlaceAtDefaultLocation(DockingWindow window, DockHost? targetDockHost, DockingWindowState state, Dock? side) {
		// This is recorded before the fallbacks below, so ShouldFloat can tell a caller-chosen
		// host from a defaulted one. Documents prefer the active dock host; everything else goes
		// to the primary dock host.
		bool hasTargetDockHost = targetDockHost != null;

		// Locate a dock host, applying the template of the dock site if needed
		if (targetDockHost == null)
			targetDockHost = (state == DockingWindowState.Document ? this.dockSite.ActiveDockHost : null) ?? this.dockSite.PrimaryDockHost;
		if (targetDockHost == null) {
			// Applying the template can create the primary dock host, so the lookup is tried once
			// more.
			this.dockSite.ApplyTemplate();
			targetDockHost = (state == DockingWindowState.Document ? this.dockSite.ActiveDockHost : null) ?? this.dockSite.PrimaryDockHost;
		}
		if (targetDockHost == null)
			throw new InvalidOperationException("Cannot open windows since no target DockHost was found.  This scenario could occur if the DockSite hasn't yet been loaded, since a primary DockHost is injected in its template.  Make sure all docking operations occur after the DockSite has loaded.");

		var eventArgs = new DockingWindowDefaultLocationEventArgs(window, state);

		// Target the most-recently activated open window of the same group
		string? windowGroupName = window.WindowGroupName;
		if (!string.IsNullOrEmpty(windowGroupName)) {
			// With a group name, the default target is the most recently active other open window
			// in the same group and state.
			eventArgs.Target = NodeSearch.FindAllNodes<DockingWindow>(this.dockSite, w => w != window && w.IsCurrentlyOpen && w.State == state && w.WindowGroupName == windowGroupName)
				.OrderByDescending(entry => entry.Node().LastActiveDateTime)
				.Select(entry => entry.Node())
				.FirstOrDefault();
		}

		// Floating is suggested only when no dock host was given and the window is marked
		// floating. Handlers may change this.
		eventArgs.ShouldFloat = !hasTargetDockHost && window.IsFloating;
		window.OnDefaultLocationRequested(eventArgs);

		// Clone the event args and raise the site's event
		eventArgs = new DockingWindowDefaultLocationEventArgs(eventArgs.Window ?? window, eventArgs.State) {
			ShouldFloat = eventArgs.ShouldFloat,
			Side = eventArgs.Side,
			Target = eventArgs.Target
		};
		// The site's handlers get a fresh copy carrying the window handler's window, state,
		// target, side and floating choice.
		this.dockSite.RaiseWindowDefaultLocationRequested(eventArgs);

		if (eventArgs.ShouldFloat) {
			// Only tool windows bound for Docked or AutoHide float as tool windows. Others float
			// as documents, and only under a tabbed MDI host. If floating fails, placement
			// continues below.
			if (window is ToolWindow && (eventArgs.State == DockingWindowState.Docked || eventArgs.State == DockingWindowState.AutoHide)) {
				if (this.FloatWindows(new SetterList<DockingWindow>(window), eventArgs.FloatingLocation, null, true))
					return;
			}

			if (this.dockSite.hostLayout is TabbedMdiHost) {
				if (this.FloatWindows(new SetterList<DockingWindow>(window), eventArgs.FloatingLocation, null, false))
					return;
			}
		}

		// Place at the requested target
		IDockTarget? target = eventArgs.Target;
		// The requested target is used only if docking there, on the given side, yields the state
		// being placed.
		if (target != null && target.GetState(eventArgs.Side) == state) {
			Dock? targetSide = eventArgs.Side;
			if (targetSide.HasValue) {
				if (this.DockIntoTarget(window, target, targetSide.Value))
					return;
			}
			else if (this.TryInsertIntoTarget(window, target, 0))
				return;
		}

		if (state == DockingWindowState.Document) {
			// Documents fall back to the primary dock host's MDI layout when the target host has
			// none.
			DockHostLayout? layout = targetDockHost.MdiHost ?? this.dockSite.PrimaryDockHost?.MdiHost;
			if (layout != null) {
				PrepareDockHost(layout.DockHost);
				if (layout.RestoreToDefaultLocation(window)) {
					this.InvalidateDockHost(layout.DockHost);
					return;
				}
			}
			else
				throw new InvalidOperationException("Cannot place windows in MDI since no MDI host (TabbedMdiHost, StandardMdiHost, etc.) was located as the direct child of the DockSite's Workspace.");
		}
		else if (window is ToolWindow toolWindow) {
			// An explicit side wins over the event's side, which wins over the window's default
			// side.
			Dock dockSide = side ?? eventArgs.Side ?? toolWindow.DefaultDockSide;
			PrepareDockHost(targetDockHost);

			if (state == DockingWindowState.AutoHide) {
				// Add to a new auto-hide container
				ToolWindowContainerCollection? autoHideContainers = targetDockHost.GetToolWindows(dockSide);
				// Each auto-hide placement gets its own new container on that side.
				if (autoHideContainers != null) {
					ToolWindowContainer autoHideContainer = this.dockSite.CreateToolContainerFor(targetDockHost);
					autoHideContainer.State = DockingWindowState.AutoHide;
					autoHideContainer.Windows.Add(toolWindow);
					autoHideContainers.Add(autoHideContainer);
					this.InvalidateDockHost(targetDockHost);
					return;
				}
			}
			else {
				// Attach to a tool window container at the edge of the dock host if possible
				if (toolWindow.CanAttachResolved) {
					ToolWindowContainer? edgeContainer = FindEdgeToolWindowContainer(targetDockHost, dockSide);
					// An edge container without windows cannot take the window, since
					// TryInsertIntoTarget resolves a container through its first window. Docking
					// then creates a new container at that side.
					if (edgeContainer != null && this.TryInsertIntoTarget(window, edgeContainer, 0))
						return;
				}

				this.DockIntoTarget(toolWindow, targetDockHost, dockSide);
			}
		}
	}

	/// <summary>Restores the specified window to the location of one of its breadcrumbs.</summary>
	/// <param name="window">The window.</param>
	/// <param name="dockHost">The optional dock host that limits the search.</param>
	/// <param name="state">The target state.</param>
	/// <param name="side">The optional side.</param>
	/// <returns><c>true</c> if the window was restored; otherwise, <c>false</c>.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private bool TryRestoreFromBreadcrumb(DockingWindow? window, DockHost? dockHost, DockingWindowState state, Dock? side) {
		bool restored = false;
		if (window != null) {
			Guid uniqueId = window.UniqueId;
			IList<NodeEntry<WindowBreadcrumb>> entries = NodeSearch.FindAllNodes<WindowBreadcrumb>(this.dockSite, b => b.UniqueId == uniqueId);

			// Limit the breadcrumbs to the dock host
			if (dockHost != null && entries.Any()) {
				// The loop runs backwards so removals don't shift entries still to be checked.
				// Breadcrumbs whose parent isn't a DockedElement are kept.
				for (int index = entries.Count - 1; index >= 0; index--) {
					if (entries[index].ParentNode() is DockedElement element && element.DockHost != dockHost)
						entries.RemoveAt(index);
				}
			}

			foreach (NodeEntry<WindowBreadcrumb> entry in entries) {
				if (entry.ParentNode() is ToolWindowContainer toolWindowContainer) {
					if (toolWindowContainer.State == state) {
						DockHost? containerDockHost = toolWindowContainer.DockHost;
						this.InvalidateDockHost(containerDockHost);

						// Only the first matching breadcrumb is replaced; for auto-hide with a
						// side given, the container must hide on that side. Other breadcrumbs of
						// the same state are removed, except docked ones in non-floating dock
						// hosts.
						if (!restored && window is ToolWindow toolWindow && (!side.HasValue || state != DockingWindowState.AutoHide || toolWindowContainer.GetAutoHideSide() == side)) {
							restored = toolWindowContainer.ReplaceBreadcrumb(entry.Node(), toolWindow);
							PrepareDockHost(containerDockHost);
							continue;
						}

						// Remove other breadcrumbs
						if (state != DockingWindowState.Docked || containerDockHost == null || containerDockHost.IsFloating())
							toolWindowContainer.RemoveBreadcrumb(entry.Node());
					}
				}
				else if (state == DockingWindowState.Document && entry.ParentNode() is TabbedMdiContainer mdiContainer) {
					DockHost? mdiDockHost = mdiContainer.DockHost;
					// The first document breadcrumb with a dock host is replaced, and all others
					// are removed.
					if (!restored && mdiDockHost != null) {
						this.InvalidateDockHost(mdiDockHost);
						restored = mdiContainer.ReplaceBreadcrumb(entry.Node(), window);
						PrepareDockHost(mdiDockHost);
					}
					else
						mdiContainer.RemoveBreadcrumb(entry.Node());
				}
			}
		}

		return restored;
	}

	/// <summary>Updates the dock hosts that were invalidated during the operation.</summary>
	private void UpdateInvalidatedDockHosts() {
		foreach (DockHost dockHost in this.dirtyTitleDockHosts) {
			dockHost.SetIsInvalidated(false);
			if (!dockHost.GetIsLayoutSuspended())
				dockHost.RefreshLayout();

			DockHostLayout? layout = dockHost.MdiHost;
			if (layout != null)
				layout.NotifyDockHostInvalidated();

			// A host with deferred content is not closed as empty.
			if (!dockHost.HasDeferredContent())
				dockHost.CloseIfEmpty();

			dockHost.UpdateTitle();
			// Hidden hosts that were changed are shown again.
			if (dockHost.IsHidden)
				dockHost.ShowWindow(true);
		}

		this.dirtyTitleDockHosts.Clear();
	}

	/// <summary>Updates the resolved values of the windows changed during the operation.</summary>
	private void UpdateSnapshotWindows() {
		foreach (KeyValuePair<DockingWindow, DockingWindowSnapshot> pair in this.windowSnapshots) {
			DockingWindow window = pair.Key;
			// Only windows snapshotted in this operation are updated. A window closed during the
			// operation also loses its active flag.
			window.UpdateCanAttachResolved();
			window.UpdateCanDockResolved();
			window.UpdateCanDragTabResolved();
			window.EnsureDepSynced();

			// A closed window cannot be active
			if (!window.IsCurrentlyOpen && window.IsActive)
				window.SetCurrentValue(DockingWindow.IsActiveProperty, false);
		}
	}

	/// <summary>Makes an active open document the primary document.</summary>
	private void UpdatePrimaryDocument() {
		DockingWindow? activeWindow = this.dockSite.ActiveWindow;
		if (activeWindow == null || this.dockSite.PrimaryDocument == activeWindow)
			return;

		// Only an open document becomes primary; an active tool window leaves the primary document
		// unchanged.
		if (!activeWindow.IsCurrentlyOpen || activeWindow.State != DockingWindowState.Document)
			return;

		this.dockSite.PrimaryDocument = activeWindow;
	}

	/// <summary>Shows the specified window.</summary>
	/// <param name="window">The window.</param>
	/// <param name="activate">A value indicating whether to activate the window.</param>
	public void ShowWindow(DockingWindow? window, bool activate) {
		if (window == null)
			return;

		this.TakeSnapshot(window);

		bool wasOpen = window.IsCurrentlyOpen;
		if (wasOpen) {
			// An open window in a hidden host only needs the host prepared.
			if (window.DockHost?.IsHidden ?? false)
				PrepareDockHost(window.DockHost);
		}
		else {
			this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));
			this.PlaceWindow(window, null, null, null, 0);
			this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));
		}

		if (activate)
			this.dockSite.ActiveWindow = window;
		ActivateWindow(window, activate);

		// Only opening changes the layout, so completion runs only then.
		if (!wasOpen)
			this.CompleteOperation();
	}

	/// <summary>Auto-hides the specified tool windows.</summary>
	/// <param name="windows">The tool windows.</param>
	/// <param name="side">The optional side.</param>
	public void AutoHideToolWindows(IEnumerable<ToolWindow>? windows, Dock? side) {
		if (windows == null)
			return;

		ToolWindow[] toolWindows = windows.ToArray();
		ToolWindow? firstWindow = toolWindows.FirstOrDefault();
		if (firstWindow == null)
			return;

		var eventArgs = new DockingWindowsAutoHidingEventArgs(toolWindows) {
			Side = side ?? GetAutoHideSide(firstWindow)
		};
		this.dockSite.RaiseWindowsAutoHiding(eventArgs);
		// The side is read back after the event, since handlers can change it. Cancelling stops
		// everything before any snapshot is taken.
		Dock autoHideSide = eventArgs.Side;
		if (eventArgs.Cancel)
			return;

		this.TakeSnapshots(toolWindows);

		ToolWindow[] closedWindows = toolWindows.Where(w => !w.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			this.PrepareWindowsForOpening(closedWindows);

		ToolWindow? anchorWindow = null;
		int index = 0;
		foreach (ToolWindow toolWindow in toolWindows) {
			// Skip windows already auto-hidden at the side
			ToolWindowContainer? container = toolWindow.ParentContainer as ToolWindowContainer;
			// Windows already auto-hidden on that side are skipped and never become the anchor.
			if (container != null && container.GetAutoHideSide() == autoHideSide)
				continue;

			if (toolWindow.IsActive)
				this.ActivateNextWindow(toolWindow, toolWindows);

			if (anchorWindow == null) {
				this.PlaceWindow(toolWindow, null, DockingWindowState.AutoHide, autoHideSide, 0);
				// The first moved window anchors the rest, which follow it in order; an anchor at
				// index 2 puts the next windows at 3, 4 and so on.
				index = toolWindow.GetIndexInContainer() + 1;
				anchorWindow = toolWindow;
			}
			else
				this.PlaceWindow(toolWindow, anchorWindow, DockingWindowState.AutoHide, autoHideSide, index++);
		}

		if (closedWindows.Length != 0)
			this.dockSite.RaiseWindowsOpened(closedWindows);

		this.CompleteOperation();
	}

	/// <summary>Auto-hides the specified tool window.</summary>
	/// <param name="window">The tool window.</param>
	/// <param name="side">The optional side.</param>
	public void AutoHideToolWindow(ToolWindow? window, Dock? side) {
		if (window == null)
			return;

		var eventArgs = new DockingWindowsAutoHidingEventArgs(new SetterList<DockingWindow>(window)) {
			Side = side ?? GetAutoHideSide(window)
		};
		this.dockSite.RaiseWindowsAutoHiding(eventArgs);
		Dock autoHideSide = eventArgs.Side;
		if (eventArgs.Cancel)
			return;

		// Skip a window already auto-hidden at the side
		ToolWindowContainer? container = window.ParentContainer as ToolWindowContainer;
		if (container != null && container.GetAutoHideSide() == autoHideSide)
			return;

		this.TakeSnapshot(window);

		bool wasOpen = window.IsCurrentlyOpen;
		if (!wasOpen)
			this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));

		// An active window first hands activation to another window.
		if (window.IsActive)
			this.BringToFront(window);

		this.PlaceWindow(window, null, DockingWindowState.AutoHide, autoHideSide, 0);

		if (!wasOpen)
			this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));

		this.CompleteOperation();
	}

	/// <summary>Moves all documents of each tabbed MDI host into a single tabbed MDI container.</summary>
	public void ConsolidateTabbedDocuments() {
		foreach (DockHost dockHost in this.dockSite.GetAllDockHosts()) {
			if (dockHost?.MdiHost is not TabbedMdiHost mdiHost)
				continue;

			// Documents are ordered most recent first, which becomes the tab order of the merged
			// container.
			DockingWindow[] documents = mdiHost.GetDocuments().OrderByDescending(w => w.LastActiveDateTime).ToArray();
			if (documents.Length <= 1)
				continue;

			DockingWindow? primaryWindow = mdiHost.PrimaryWindow;
			// Whether to focus is captured before the documents are detached.
			bool focus = primaryWindow != null && (this.dockSite.ActiveWindow == primaryWindow || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(primaryWindow));

			foreach (DockingWindow document in documents) {
				this.ActivateNextWindow(document, documents);
				this.DetachWindow(document);
			}

			// An existing root tabbed MDI container is reused.
			TabbedMdiContainer? mdiContainer = mdiHost.Child as TabbedMdiContainer;
			if (mdiContainer == null) {
				mdiContainer = this.dockSite.CreateTabbedContainerFor(dockHost);
				mdiHost.Child = mdiContainer;
			}

			foreach (DockingWindow document in documents)
				mdiContainer.Windows.Add(document);

			if (primaryWindow != null)
				ActivateWindow(primaryWindow, focus);

			this.CompleteOperation();
		}
	}

	/// <summary>Moves the windows of a layout into another layout, or closes them when there is no target layout.</summary>
	/// <param name="dockHost">The optional dock host of the target layout.</param>
	/// <param name="sourceLayout">The source layout.</param>
	/// <param name="targetLayout">The optional target layout.</param>
	public void TransferWindowContainer(DockHost? dockHost, DockHostLayout? sourceLayout, DockHostLayout? targetLayout) {
		// The target layout is attached to a dock host before the windows arrive.
		if (targetLayout != null)
			targetLayout.DockHost = dockHost ?? sourceLayout?.DockHost;

		if (sourceLayout == null)
			return;

		DockingWindow[] windows = NodeSearch.FindAllNodes<DockingWindow>(sourceLayout, null)
			.Select(entry => entry.Node())
			.OrderByDescending(w => w.LastActiveDateTime)
			.ToArray();

		this.TakeSnapshots(windows);

		DockingWindow? primaryWindow = sourceLayout.PrimaryWindow;
		bool focus = primaryWindow != null && (this.dockSite.ActiveWindow == primaryWindow || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(primaryWindow));
		// Focus moves to the source host first, so it isn't left inside a window being moved or
		// closed.
		if (focus) {
			DockHost? sourceDockHost = sourceLayout.DockHost;
			if (sourceDockHost != null)
				sourceDockHost.Focus();
		}

		if (targetLayout == null) {
			// Without a target layout, the windows are closed with force and may be destroyed.
			this.Close(windows, CloseOperation.Programmatic, true, true);
		}
		else {
			foreach (DockingWindow window in windows)
				sourceLayout.Remove(window, false);
			targetLayout.AddRange(windows);

			if (primaryWindow != null)
				ActivateWindow(primaryWindow, focus);
		}

		// The source layout is detached from its dock host in both cases.
		sourceLayout.DockHost = null;
		this.CompleteOperation();
	}

	/// <summary>Closes all tool windows, and optionally all documents.</summary>
	/// <param name="includeDocuments">A value indicating whether documents are closed too.</param>
	/// <param name="allowDocumentDestroy">A value indicating whether closed documents may be destroyed.</param>
	public void CloseWindowsOfKind(bool includeDocuments, bool allowDocumentDestroy) {
		var windows = new List<DockingWindow>(this.dockSite.ToolWindows);
		if (includeDocuments)
			windows.AddRange(this.dockSite.DocumentWindows);

		this.TakeSnapshots(windows);
		this.Close(windows, CloseOperation.Programmatic, true, allowDocumentDestroy);
		// Breadcrumbs are cleared after closing, so those the close left behind are removed too.
		this.ClearBreadcrumbs(includeDocuments);
		this.CompleteOperation();
	}

	/// <summary>Closes the specified windows.</summary>
	/// <param name="windows">The windows to close.</param>
	/// <param name="closeReason">The reason the windows are being closed.</param>
	/// <param name="force">A value indicating whether to close even if the closing event was cancelled.</param>
	/// <param name="allowDocumentDestroy">A value indicating whether closed documents may be destroyed.</param>
	/// <returns><c>true</c> if the windows were closed; otherwise, <c>false</c>.</returns>
	public bool Close(IEnumerable<DockingWindow>? windows, CloseOperation closeReason, bool force, bool allowDocumentDestroy) {
		bool closedSuccessfully = true;

		// A null list returns true without running completion.
		if (windows != null) {
			this.TakeSnapshots(windows);
			closedSuccessfully = this.CloseCore(windows, closeReason, force, allowDocumentDestroy);

			// Focus is moved out of a floating dock host that the close left empty.
			if (closedSuccessfully) {
				// Move the focus out of an empty floating dock host
				if (FocusHelper.GetFocusedElement(this.dockSite) is DockHost focusedDockHost && focusedDockHost.IsFloating() && focusedDockHost.IsEmpty) {
					DockHost? primaryDockHost = this.dockSite.PrimaryDockHost;
					if (primaryDockHost != null)
						FocusHelper.TryFocusContent(primaryDockHost);
				}
			}

			this.CompleteOperation();
		}

		return closedSuccessfully;
	}

	/// <summary>Closes the specified window.</summary>
	/// <param name="window">The window to close.</param>
	/// <param name="closeReason">The reason the window is being closed.</param>
	/// <param name="force">A value indicating whether to close even if the closing event was cancelled.</param>
	/// <param name="allowDocumentDestroy">A value indicating whether a closed document may be destroyed.</param>
	/// <returns><c>true</c> if the window was closed; otherwise, <c>false</c>.</returns>
	public bool Close(DockingWindow? window, CloseOperation closeReason, bool force, bool allowDocumentDestroy) {
		// A null window returns false.
		bool closedSuccessfully = false;

		if (window != null) {
			this.TakeSnapshot(window);
			closedSuccessfully = this.CloseCore(new SetterList<DockingWindow>(window), closeReason, force, allowDocumentDestroy);
			this.CompleteOperation();
		}

		return closedSuccessfully;
	}

	/// <summary>Activates another window in place of the specified active window.</summary>
	/// <param name="window">The window.</param>
	public void BringToFront(DockingWindow? window) {
		// This only hands activation from an active window to another one; nothing happens for a
		// window that isn't active.
		if (window != null)
			this.ActivateNextWindow(window, null);
	}

	/// <summary>Closes and destroys the specified window.</summary>
	/// <param name="window">The window.</param>
	public void RemoveWindow(DockingWindow? window) {
		if (window == null)
			return;

		this.TakeSnapshot(window);
		// The close is forced without destroying; DestroyWindow then runs for any kind of window.
		this.CloseCore(new SetterList<DockingWindow>(window), CloseOperation.Removed, true, false);
		this.DestroyWindow(window);
		this.CompleteOperation();
	}

	/// <summary>Docks the contents of the specified dock host at a dock target.</summary>
	/// <param name="dockHost">The dock host whose contents are docked.</param>
	/// <param name="target">The dock target.</param>
	/// <param name="side">The optional side; when not specified the windows are attached to the target.</param>
	/// <returns><c>true</c> if the contents were docked; otherwise, <c>false</c>.</returns>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public bool TryDockHostContents(DockHost? dockHost, IDockTarget? target, Dock? side) {
		if (dockHost != null && target != null) {
			IDockSiteCore? content = dockHost.GetDeferredContent();
			if (content == null)
				content = dockHost.Child as DockedElement;

			if (content != null) {
				// Without a side, the windows are placed at the target through
				// PlaceWindowsWithState, which completes the operation itself.
				if (!side.HasValue) {
					// Attach all windows to the target
					IList<NodeEntry<DockingWindow>> entries = NodeSearch.FindAllNodes<DockingWindow>(dockHost, null);
					if (entries != null && entries.Any()) {
						IEnumerable<DockingWindow> windows = entries.Select(entry => entry.Node());
						this.TakeSnapshots(windows);

						if (dockHost.HasDeferredContent()) {
							// Deferred content is dropped, so the host no longer creates it later.
							dockHost.SetDeferredContent(null);
							dockHost.DeferredContentFactory = null;
						}

						this.InvalidateDockHost(dockHost);
						this.PlaceWindowsWithState(windows, target.GetState(side), target);
						return true;
					}
				}
				else {
					DockHost? targetDockHost = target.DockHost;
					// Docking a host onto a target in the same host is refused.
					if (targetDockHost != null && targetDockHost != dockHost) {
						IEnumerable<DockingWindow> windows = NodeSearch.FindAllNodes<DockingWindow>(dockHost, null).Select(entry => entry.Node());
						this.TakeSnapshots(windows);

						DockingWindow[] closedWindows = windows.Where(w => !w.IsCurrentlyOpen).ToArray();
						if (closedWindows.Length != 0)
							this.PrepareWindowsForOpening(closedWindows);

						// Keep the focus when the active window moves
						DockingWindow? activeWindow = this.dockSite.ActiveWindow;
						bool containsActiveWindow = activeWindow != null && windows.Any(w => w == activeWindow);
						// Focus moves to the target host when the active window is among those
						// moved, and that window is reactivated afterwards.
						if (containsActiveWindow)
							FocusHelper.FocusElement(targetDockHost);

						DockingWindowState state = target.GetState(side);
						// IDs are taken before the content moves and cover windows and breadcrumbs
						// alike.
						Guid[] nodeIds = GetNodeIds(dockHost).ToArray();

						if (content is ToolWindowContainer toolWindowContainer && !dockHost.HasDeferredContent()) {
							// Move the windows and breadcrumbs into a new tool window container
							ToolWindowContainer newToolWindowContainer = this.dockSite.CreateToolContainerFor(targetDockHost);
							foreach (IDockSiteCore child in ((IDockSiteCore)toolWindowContainer).ChildNodes.ToArray()) {
								if (child is DockingWindow childWindow) {
									this.TakeSnapshot(childWindow);
									this.DetachWindow(childWindow);
									newToolWindowContainer.Windows.Add(childWindow);
									childWindow.EnsureDepSynced();
								}
								else if (child is WindowBreadcrumb breadcrumb) {
									toolWindowContainer.RemoveBreadcrumb(breadcrumb);
									// Breadcrumbs are removed from the old container and copied
									// into the new one.
									newToolWindowContainer.AddBreadcrumb(new WindowBreadcrumb(breadcrumb));
								}
							}
							content = newToolWindowContainer;
						}
						else {
							dockHost.SetSuppressDockHostReset(true);
							dockHost.Child = null;
							dockHost.SetSuppressDockHostReset(false);

							if (dockHost.HasDeferredContent()) {
								dockHost.SetDeferredContent(null);
								if (dockHost.DeferredContentFactory != null) {
									// The factory gets onlyRemove true, so it returns the content
									// without making it a host's child.
									content = dockHost.DeferredContentFactory.Invoke(this, targetDockHost, true);
									dockHost.DeferredContentFactory = null;
								}
							}
						}

						// Breadcrumbs of every moved ID in the target's state are removed from the
						// target's host, so no stale restore points remain there.
						foreach (Guid nodeId in nodeIds)
							this.RemoveBreadcrumbs(nodeId, state, targetDockHost);

						this.InvalidateDockHost(dockHost);

						// A single window is wrapped in a new container, while a container is
						// inserted as it is.
						if (content is DockingWindow contentWindow)
							this.DockIntoTarget(contentWindow, target, side.Value);
						else
							this.InsertIntoSplitLayout(content, target, side.Value);

						if (closedWindows.Length != 0)
							this.dockSite.RaiseWindowsOpened(closedWindows);

						if (containsActiveWindow)
							ActivateWindow(activeWindow, true);

						this.CompleteOperation();
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>Places the specified windows with the specified state at a dock target.</summary>
	/// <param name="windows">The windows.</param>
	/// <param name="state">The target state.</param>
	/// <param name="target">The optional dock target.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public void PlaceWindowsWithState(IEnumerable<DockingWindow>? windows, DockingWindowState state, IDockTarget? target) {
		if (windows == null)
			return;

		DockingWindow[] windowsToPlace = windows.ToArray();
		if (windowsToPlace.Length == 0)
			return;

		this.TakeSnapshots(windowsToPlace);

		// Reversal happens before anything else, so the anchor is then the last window given.
		if (target is IDockGuideHost guideHost && guideHost.RequiresReverseOrderInsertion)
			Array.Reverse(windowsToPlace);

		DockingWindow[] closedWindows = windowsToPlace.Where(w => !w.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			this.PrepareWindowsForOpening(closedWindows);

		// Determine the window to activate afterwards
		DockingWindow? activeWindow = this.dockSite.ActiveWindow;
		// The active window stays the one to activate if it is among those placed. Otherwise the
		// selected window is used, or else the most recently active one.
		DockingWindow? windowToActivate = activeWindow != null && windowsToPlace.Contains(activeWindow) ? activeWindow : null;
		if (windowToActivate == null)
			windowToActivate = windowsToPlace.FirstOrDefault(w => w.IsSelected) ?? windowsToPlace.OrderByDescending(w => w.LastActiveDateTime).FirstOrDefault();

		bool wasActive = false;
		if (windowToActivate != null) {
			wasActive = windowToActivate.IsActive;
			// Activation is handed elsewhere first and restored at the end only if the window was
			// active.
			if (wasActive)
				this.ActivateNextWindow(windowToActivate, windowsToPlace);
		}

		DockingWindow? anchorWindow = null;
		int index = 0;
		foreach (DockingWindow window in windowsToPlace) {
			if (window.IsCurrentlyOpen && window.State == state) {
				// Skip windows already in place
				DockHost? currentDockHost = window.DockHost;
				// A window already in this state is left alone when it is in the primary or no
				// dock host and either no target was given or it already sits in the target.
				// Otherwise a missing target becomes the primary dock host, for this and all
				// following windows.
				if ((currentDockHost == null || currentDockHost.IsPrimary) && (target == null || ReferenceEquals(window.Container, target)))
					continue;

				if (target == null)
					target = this.dockSite.PrimaryDockHost;
			}

			if (anchorWindow == null) {
				// Only the anchor uses the tool window's preferred side; the rest are inserted
				// after it.
				Dock? windowSide = (window as ToolWindow)?.GetPreferredSide();
				this.PlaceWindow(window, target, state, windowSide, 0);
				index = window.GetIndexInContainer() + 1;
				anchorWindow = window;
			}
			else
				this.PlaceWindow(window, anchorWindow, state, null, index++);
		}

		if (closedWindows.Length != 0)
			this.dockSite.RaiseWindowsOpened(closedWindows);

		if (windowToActivate != null)
			ActivateWindow(windowToActivate, wasActive);

		this.CompleteOperation();
	}

	/// <summary>Docks the specified window at the specified side of a dock target.</summary>
	/// <param name="window">The window.</param>
	/// <param name="target">The dock target.</param>
	/// <param name="side">The side.</param>
	/// <returns><c>true</c> if the window was docked; otherwise, <c>false</c>.</returns>
	public bool TryDockWindow(DockingWindow? window, IDockTarget? target, Dock side) {
		if (window == null)
			return false;

		DockHost? targetDockHost = target?.DockHost;
		if (target == null || targetDockHost == null)
			return false;

		this.TakeSnapshot(window);

		bool wasOpen = window.IsCurrentlyOpen;
		if (!wasOpen)
			this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));

		DockingWindow? activeWindow = this.dockSite.ActiveWindow;
		bool wasActive = activeWindow == window;
		// Focus moves to the target host during the move when the window was active, and the
		// window is reactivated afterwards.
		if (wasActive)
			FocusHelper.FocusElement(targetDockHost);

		// Breadcrumbs for the state the target gives are removed before docking.
		this.RemoveBreadcrumbs(window.UniqueId, target.GetState(side), targetDockHost);

		if (window.IsCurrentlyOpen) {
			this.InvalidateDockHost(window.DockHost);
			this.DetachWindow(window);
		}

		this.DockIntoTarget(window, target, side);

		if (!wasOpen)
			this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));

		if (wasActive)
			ActivateWindow(activeWindow, true);

		this.CompleteOperation();
		return true;
	}

	/// <summary>Places the specified tool window with the specified state.</summary>
	/// <param name="window">The tool window.</param>
	/// <param name="state">The target state.</param>
	/// <param name="target">The optional dock target.</param>
	public void PlaceToolWindow(ToolWindow? window, DockingWindowState state, IDockTarget? target) {
		if (window == null)
			return;

		bool wasOpen = window.IsCurrentlyOpen;
		// An open window already in the state, with no target, moves only out of a floating host
		// that holds a single container or window. It then goes to the primary dock host.
		if (wasOpen && window.State == state && target == null) {
			// A window already in the state only moves out of a single-content floating dock host
			DockHost? dockHost = window.DockHost;
			if (dockHost == null || dockHost.IsPrimary)
				return;

			DockLayoutKind layoutKind = dockHost.LayoutKind;
			if (layoutKind != DockLayoutKind.SingleContainer && layoutKind != DockLayoutKind.SingleWindow)
				return;

			target = this.dockSite.PrimaryDockHost;
		}

		this.TakeSnapshot(window);

		if (!wasOpen)
			this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));

		bool wasSelected = window.IsSelected;
		bool wasActive = window.IsActive;
		if (wasActive)
			this.BringToFront(window);

		this.PlaceWindow(window, target, state, window.GetPreferredSide(), 0);

		if (!wasOpen)
			this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));

		// The window is reactivated only if it was selected, and focused only if it was active.
		if (wasSelected)
			ActivateWindow(window, wasActive);

		this.CompleteOperation();
	}

	/// <summary>Cleans up all dock hosts and resets the layouts of all containers.</summary>
	public void ResetContainerLayouts() {
		// Only cleanup runs here, without the rest of CompleteOperation, so no change events are
		// raised.
		this.CleanUpAllDockHosts();

		IList<NodeEntry<DockingWindowContainerBase>> entries = NodeSearch.FindAllNodes<DockingWindowContainerBase>(this.dockSite, null);
		if (entries == null)
			return;

		foreach (NodeEntry<DockingWindowContainerBase> entry in entries)
			entry.Node().ResetLayout();
	}

	/// <summary>Floats the specified document window.</summary>
	/// <param name="window">The document window.</param>
	/// <param name="location">An optional location for the floating window.</param>
	/// <param name="size">An optional size for the floating window.</param>
	public void FloatDocumentWindow(DocumentWindow? window, Point? location, Size? size) {
		DockHostLayout? hostLayout = this.dockSite.hostLayout;
		// Floating happens only under a tabbed MDI host; otherwise nothing happens.
		if (window != null && hostLayout is TabbedMdiHost) {
			this.TakeSnapshot(window);

			bool wasOpen = window.IsCurrentlyOpen;
			if (!wasOpen)
				this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));

			this.FloatWindows(new SetterList<DockingWindow>(window), location, size, false);

			if (!wasOpen)
				this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));

			ActivateWindow(window, true);
			this.CompleteOperation();
		}
	}

	/// <summary>Floats the specified group of windows.</summary>
	/// <param name="windows">The windows.</param>
	/// <param name="location">An optional location for the floating window.</param>
	/// <param name="size">An optional size for the floating window.</param>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public void FloatWindowGroup(IEnumerable<DockingWindow>? windows, Point? location, Size? size) {
		if (windows == null)
			return;

		// windows is enumerated several times below, so a lazy sequence is evaluated each time.
		DockingWindow? primaryWindow = windows.FirstOrDefault(w => w.IsSelected) ?? windows.FirstOrDefault();
		if (primaryWindow == null)
			return;

		// Show a single closed window in the floating dock host it was last in
		if (!location.HasValue && !size.HasValue && !primaryWindow.IsCurrentlyOpen && primaryWindow.State == DockingWindowState.Docked && windows.Count() == 1) {
			// A single closed docked window with a docked breadcrumb in a floating host is
			// reopened there instead of in a new floating host.
			Guid uniqueId = primaryWindow.UniqueId;
			foreach (NodeEntry<WindowBreadcrumb> entry in NodeSearch.FindAllNodes<WindowBreadcrumb>(this.dockSite, b => b.UniqueId == uniqueId)) {
				if (entry.ParentNode() is BreadcrumbContainer container && container.State == DockingWindowState.Docked) {
					if (container.DockHost?.IsFloating() ?? false) {
						this.MakeWindowVisible(primaryWindow);
						return;
					}
				}
			}
		}

		// Only tool windows or tabbed documents can be floated
		bool allToolWindows = windows.All(w => w is ToolWindow);
		// A mixed or document group floats only when its primary window is in a tabbed MDI
		// container, and then floats as documents.
		if (!allToolWindows && primaryWindow.ParentContainer is not TabbedMdiContainer)
			return;

		this.TakeSnapshots(windows);

		DockingWindow[] closedWindows = windows.Where(w => !w.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			this.PrepareWindowsForOpening(closedWindows);

		this.FloatWindows(windows, location, size, allToolWindows);

		if (closedWindows.Length != 0)
			this.dockSite.RaiseWindowsOpened(closedWindows);

		ActivateWindow(primaryWindow, true);
		this.CompleteOperation();
	}

	/// <summary>Begins dragging the specified tool window container.</summary>
	/// <param name="toolWindowContainer">The tool window container.</param>
	/// <param name="offset">The pointer offset.</param>
	/// <param name="e">The pointer event arguments.</param>
	/// <param name="screenPosition">The optional screen position.</param>
	public void BeginToolContainerDrag(ToolWindowContainer? toolWindowContainer, Vector offset, PointerPressedEventArgs e, PixelPoint? screenPosition) {
		if (toolWindowContainer == null || toolWindowContainer.Windows.Count == 0)
			return;

		// Content is deferred when drag float previews are on or any window cannot float.
		// Otherwise it moves into the floating host at once.
		bool isFloating = this.dockSite.GetUseDragFloatPreviews() || toolWindowContainer.Windows.Any(w => !w.CanFloatResolved);
		DockingWindow? selectedWindow = toolWindowContainer.SelectedWindow;
		DockHost? sourceDockHost = toolWindowContainer.DockHost;

		// Create the floating dock host for the drag
		DockHost floatingHost = this.dockSite.AddDockHost();
		floatingHost.DragSourceDockHost = sourceDockHost;
		floatingHost.DragSourceState = toolWindowContainer.State;
		this.InvalidateDockHost(floatingHost);
		this.dockSite.ResolveDropTarget(floatingHost, toolWindowContainer, offset, isFloating);

		// Activation is handed on before the drag only when the content moves at once.
		if (selectedWindow != null && !isFloating)
			this.ActivateNextWindow(selectedWindow, toolWindowContainer.Windows);

		// The factory runs either now or later through DeferredContentFactory. With onlyRemove, it
		// returns a new container holding the windows without making it the host's child.
		Func<DockSiteCoordinator, DockHost, bool, IDockSiteCore> createContainerTarget = (coordinator, targetDockHost, onlyRemove) => {
			ToolWindowContainer newToolWindowContainer = this.dockSite.CreateToolContainerFor(targetDockHost);
			if (!onlyRemove)
				targetDockHost.Child = newToolWindowContainer;

			// Move the windows and breadcrumbs into the new container
			foreach (IDockSiteCore child in ((IDockSiteCore)toolWindowContainer).ChildNodes.ToArray()) {
				if (child is DockingWindow window) {
					// When the factory runs later, this snapshot belongs to whichever operation
					// invokes it.
					this.TakeSnapshot(window);
					coordinator.DetachWindow(window);
					// With deferred content, detached windows take the floating window size as
					// their docked size.
					if (onlyRemove && isFloating)
						window.ContainerDockedSize = floatingHost.FloatingWindowSize;
					newToolWindowContainer.Windows.Add(window);
					if (!onlyRemove)
						this.RemoveBreadcrumbs(window.UniqueId, window.State, targetDockHost);
					window.EnsureDepSynced();
				}
				else if (child is WindowBreadcrumb breadcrumb) {
					toolWindowContainer.RemoveBreadcrumb(breadcrumb);
					newToolWindowContainer.AddBreadcrumb(new WindowBreadcrumb(breadcrumb));
				}
			}

			if (selectedWindow != null)
				ActivateWindow(selectedWindow, !isFloating);

			return newToolWindowContainer;
		};

		if (isFloating) {
			floatingHost.SetDeferredContent(toolWindowContainer);
			floatingHost.DeferredContentFactory = createContainerTarget;
		}
		else
			createContainerTarget.Invoke(this, floatingHost, false);

		// Completion runs before the drag starts, so the drag begins from the settled layout.
		this.CompleteOperation();
		floatingHost.BeginDrag(Vector.Zero, e, screenPosition);
	}

	/// <summary>Begins dragging the specified window.</summary>
	/// <param name="dockingWindow">The window.</param>
	/// <param name="offset">The pointer offset.</param>
	/// <param name="e">The pointer event arguments.</param>
	/// <param name="screenPosition">The optional screen position.</param>
	public void BeginWindowDrag(DockingWindow? dockingWindow, Vector offset, PointerPressedEventArgs e, PixelPoint? screenPosition) {
		if (dockingWindow == null)
			return;

		bool wasOpen = dockingWindow.IsCurrentlyOpen;
		// Closed windows, drag previews and windows that cannot float all defer the move until the
		// drop.
		bool shouldFloat = !wasOpen || this.dockSite.GetUseDragFloatPreviews() || !dockingWindow.CanFloatResolved;

		// Locate the container of the window
		DockHost? sourceDockHost = null;
		Control? sourceContainer = null;
		ActivatableWindow? container = dockingWindow.Container;
		if (container is ToolWindowContainer toolWindowContainer) {
			sourceContainer = toolWindowContainer;
			sourceDockHost = toolWindowContainer.DockHost;
		}
		else if (container is TabbedMdiContainer tabbedMdiContainer) {
			sourceContainer = tabbedMdiContainer;
			sourceDockHost = tabbedMdiContainer.DockHost;
		}

		// Without a container, the offset is the pointer position relative to the dock site.
		if (sourceContainer == null)
			offset = (Vector)e.GetPosition(this.dockSite);

		if (!shouldFloat)
			this.BringToFront(dockingWindow);

		// Create the floating dock host for the drag
		DockHost floatingHost = this.dockSite.AddDockHost();
		floatingHost.DragSourceDockHost = sourceDockHost;
		floatingHost.DragSourceState = dockingWindow.State;
		this.InvalidateDockHost(floatingHost);
		this.dockSite.ResolveDropTarget(floatingHost, sourceContainer, offset, shouldFloat);

		Func<DockSiteCoordinator, DockHost, bool, IDockSiteCore> createTarget;
		if (dockingWindow is ToolWindow toolWindow) {
			createTarget = (coordinator, targetDockHost, onlyRemove) => {
				this.TakeSnapshot(dockingWindow);
				coordinator.DetachWindow(dockingWindow);

				if (onlyRemove) {
					if (shouldFloat)
						dockingWindow.ContainerDockedSize = floatingHost.FloatingWindowSize;
					return dockingWindow;
				}

				// A closed window gets the opening events only when it is really placed, not when
				// it is only removed.
				if (!wasOpen)
					this.PrepareWindowsForOpening(new SetterList<DockingWindow>(dockingWindow));

				// Place the tool window in a new tool window container
				ToolWindowContainer newToolWindowContainer = this.dockSite.CreateToolContainerFor(targetDockHost);
				targetDockHost.Child = newToolWindowContainer;
				newToolWindowContainer.Windows.Add(toolWindow);
				this.RemoveBreadcrumbs(toolWindow.UniqueId, toolWindow.State, targetDockHost);
				dockingWindow.EnsureDepSynced();

				if (!wasOpen)
					this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(dockingWindow));
				return dockingWindow;
			};
		}
		else {
			createTarget = (coordinator, targetDockHost, onlyRemove) => {
				this.TakeSnapshot(dockingWindow);
				coordinator.DetachWindow(dockingWindow);

				DockHostLayout? hostLayout = this.dockSite.hostLayout;
				// With onlyRemove or without a host layout, a document is only detached.
				if (!onlyRemove && hostLayout != null) {
					Workspace? floatingWorkspace = this.dockSite.CreateWorkspace();
					if (floatingWorkspace == null)
						return dockingWindow;

					if (hostLayout.CloneForFloatingDockHost() is not TabbedMdiHost floatingMdiHost)
						return dockingWindow;

					if (!wasOpen)
						this.PrepareWindowsForOpening(new SetterList<DockingWindow>(dockingWindow));

					// Place the document in a new tabbed MDI container
					floatingWorkspace.Content = floatingMdiHost;
					targetDockHost.Child = floatingWorkspace;
					TabbedMdiContainer mdiContainer = this.dockSite.CreateTabbedContainerFor(targetDockHost);
					floatingMdiHost.Child = mdiContainer;
					mdiContainer.Windows.Add(dockingWindow);
					this.RemoveBreadcrumbs(dockingWindow.UniqueId, dockingWindow.State, targetDockHost);
					dockingWindow.EnsureDepSynced();

					if (!wasOpen)
						this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(dockingWindow));
					return dockingWindow;
				}

				if (shouldFloat)
					dockingWindow.ContainerDockedSize = floatingHost.FloatingWindowSize;
				return dockingWindow;
			};
		}

		if (shouldFloat) {
			floatingHost.SetDeferredContent(dockingWindow);
			floatingHost.DeferredContentFactory = createTarget;
		}
		else {
			createTarget.Invoke(this, floatingHost, false);
			FocusHelper.TryFocusContent(dockingWindow);
		}

		this.CompleteOperation();
		floatingHost.BeginDrag(Vector.Zero, e, screenPosition);
	}

	/// <summary>Floats the contents of the specified dock host in a new floating dock host.</summary>
	/// <param name="dockHost">The dock host.</param>
	/// <returns><c>true</c> if the contents were floated; otherwise, <c>false</c>.</returns>
	public bool TryFloatDockHost(DockHost? dockHost) {
		if (dockHost == null)
			return false;

		IEnumerable<DockingWindow> windows = NodeSearch.FindAllNodes<DockingWindow>(dockHost, null).Select(entry => entry.Node());
		// Every window must belong to this site and be able to float; an empty host is refused.
		if (!windows.Any() || !windows.All(this.CanFloatInSite))
			return false;

		this.InvalidateDockHost(dockHost);

		// Create the new floating dock host at the location and size of the dock host
		DockHost floatingDockHost = this.dockSite.AddDockHost();
		// The new floating host takes the location and size of the source host.
		floatingDockHost.FloatingWindowLocation = dockHost.FloatingWindowLocation;
		floatingDockHost.FloatingWindowSize = dockHost.FloatingWindowSize;
		this.InvalidateDockHost(floatingDockHost);

		DockRequest floatingWindow = this.dockSite.ResolveDropTarget(floatingDockHost, null, default, false);

		dockHost.SetDeferredContent(null);
		Func<DockSiteCoordinator, DockHost, bool, IDockSiteCore>? createTarget = dockHost.DeferredContentFactory;
		if (createTarget != null) {
			// The factory places the deferred content in the new host; without a factory nothing
			// is moved.
			createTarget.Invoke(this, floatingDockHost, false);
			dockHost.DeferredContentFactory = null;
		}

		floatingWindow.ApplyState(false, true, false);

		FocusHelper.TryFocusContent(floatingDockHost);
		this.CompleteOperation();
		return true;
	}

	/// <summary>Moves the specified window to another index within its container.</summary>
	/// <param name="window">The window.</param>
	/// <param name="index">The new zero-based index.</param>
	/// <returns><c>true</c> if the window was moved; otherwise, <c>false</c>.</returns>
	public bool MoveWindowToIndex(DockingWindow? window, int index) {
		DockingWindowContainerBase? container = window != null ? window.ParentContainer : null;
		if (window == null || container == null)
			return false;

		int currentIndex = container.WindowsCore.IndexOf(window);
		// Moving to the current index returns false.
		if (currentIndex == -1 || currentIndex == index)
			return false;

		this.TakeSnapshot(window);

		bool wasSelected = window.IsSelected;
		bool wasActive = window.IsActive;
		// Focus moves to the dock host while an active window is moved, and the window is
		// reactivated afterwards.
		if (wasActive)
			window.DockHost?.Focus();

		// index counts positions after the window is removed. In [A, B, C], moving A to 2 gives
		// [B, C, A]; indexes past the end append, and negative ones insert first.
		container.WindowsCore.RemoveAt(currentIndex);
		if (index >= container.WindowsCore.Count)
			container.WindowsCore.Add(window);
		else
			container.WindowsCore.Insert(Math.Max(index, 0), window);

		if (wasSelected)
			ActivateWindow(window, wasActive);

		this.CompleteOperation();
		return true;
	}

	/// <summary>Opens the specified window as a document at a dock target.</summary>
	/// <param name="window">The window.</param>
	/// <param name="target">The optional dock target.</param>
	/// <returns><c>true</c> if the window was opened as a document; otherwise, <c>false</c>.</returns>
	public bool TryOpenAsDocument(DockingWindow? window, IDockTarget? target) {
		if (window == null)
			return false;

		DockHost? targetDockHost = target as DockHost ?? target?.DockHost;
		bool wasOpen = window.IsCurrentlyOpen;
		// An open document is left alone when no target is given, or when the target is its own
		// dock host and it is already there.
		if (wasOpen && window.State == DockingWindowState.Document) {
			// Nothing to do when the document is already in the target dock host
			if (target == null || (ReferenceEquals(target, targetDockHost) && window.DockHost == targetDockHost))
				return false;
		}

		this.TakeSnapshot(window);

		if (!wasOpen)
			this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));

		bool wasSelected = window.IsSelected;
		bool wasActive = window.IsActive;
		if (wasActive)
			this.BringToFront(window);

		this.PlaceWindow(window, target, DockingWindowState.Document, null, 0);

		if (!wasOpen)
			this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));

		if (wasSelected)
			ActivateWindow(window, wasActive);

		this.CompleteOperation();
		return true;
	}

	/// <summary>Opens the specified window at its last location if it is closed.</summary>
	/// <param name="window">The window.</param>
	public void MakeWindowVisible(DockingWindow? window) {
		if (window == null)
			return;

		if (!window.IsCurrentlyOpen) {
			this.TakeSnapshot(window);
			this.PrepareWindowsForOpening(new SetterList<DockingWindow>(window));
			this.PlaceWindow(window, null, null, null, 0);
			this.dockSite.RaiseWindowsOpened(new SetterList<DockingWindow>(window));
		}

		// Completion runs even for a window that was already open.
		this.CompleteOperation();
	}

	/// <summary>Restores the specified windows.</summary>
	/// <param name="windows">The windows.</param>
	/// <param name="preferredDockHost">The optional preferred dock host.</param>
	/// <param name="state">The optional target state.</param>
	public void Restore(IEnumerable<DockingWindow>? windows, DockHost? preferredDockHost, DockingWindowState? state) {
		if (windows == null)
			return;

		DockingWindow[] windowsToRestore = windows.ToArray();
		if (windowsToRestore.Length == 0)
			return;

		this.TakeSnapshots(windowsToRestore);

		DockingWindow[] closedWindows = windowsToRestore.Where(w => !w.IsCurrentlyOpen).ToArray();
		if (closedWindows.Length != 0)
			this.PrepareWindowsForOpening(closedWindows);

		// Determine the window to activate afterwards
		DockingWindow? activeWindow = this.dockSite.ActiveWindow;
		DockingWindow? windowToActivate = activeWindow != null && windowsToRestore.Contains(activeWindow) ? activeWindow : null;
		// Unlike PlaceWindowsWithState, this has no fallback to the most recently active window.
		if (windowToActivate == null)
			windowToActivate = windowsToRestore.FirstOrDefault(w => w.IsSelected);

		bool wasActive = false;
		if (windowToActivate != null) {
			wasActive = windowToActivate.IsActive;
			if (wasActive)
				this.ActivateNextWindow(windowToActivate, windowsToRestore);
		}

		DockingWindow? anchorWindow = null;
		int index = 0;
		foreach (DockingWindow window in windowsToRestore) {
			if (anchorWindow == null) {
				// Only the first window uses the preferred dock host and state; the rest follow it
				// in their own current state.
				this.PlaceWindow(window, preferredDockHost, state, null, 0);
				index = window.GetIndexInContainer() + 1;
				anchorWindow = window;
			}
			else
				this.PlaceWindow(window, anchorWindow, null, null, index++);
		}

		if (closedWindows.Length != 0)
			this.dockSite.RaiseWindowsOpened(closedWindows);

		if (windowToActivate != null)
			ActivateWindow(windowToActivate, wasActive);

		this.CompleteOperation();
	}

	/// <summary>Tiles the documents of each tabbed MDI host in a grid.</summary>
	/// <param name="orientation">The orientation of the outer split container.</param>
	/// <param name="maxGroups">The maximum number of groups.</param>
	public void TileDocumentsInGrid(Orientation orientation, int maxGroups) {
		foreach (DockHost dockHost in this.dockSite.GetAllDockHosts()) {
			if (dockHost?.MdiHost is not TabbedMdiHost mdiHost)
				continue;

			IList<DockingWindow> documents = mdiHost.GetDocuments();
			if (documents.Count <= 1)
				continue;

			DockingWindow? primaryWindow = mdiHost.PrimaryWindow;
			bool focus = primaryWindow != null && (this.dockSite.ActiveWindow == primaryWindow || QuaneniaSoftware.UI.Avalonia.Controls.VisualExtensions.IsFocusWithin(primaryWindow));

			// Every document is detached before any container is built. All documents are ignored
			// when picking a window to activate, so activation never moves onto a document that is
			// about to be moved.
			foreach (DockingWindow document in documents) {
				this.ActivateNextWindow(document, documents);
				this.DetachWindow(document);
			}

			// Determine the number and size of the groups
			int groupCount = (int)Math.Max(1d, Math.Min((double)maxGroups, Math.Floor(Math.Sqrt(documents.Count))));
			// groupCount is the floor of the square root of the document count, capped at
			// maxGroups and never below one, so a zero or negative maxGroups still gives one
			// group. groupSize is the most documents a group holds, rounded up. For 7 documents
			// and maxGroups 4: floor(sqrt 7) is 2 groups, and ceil(7 / 2) is 4.
			int groupSize = (int)Math.Ceiling((double)documents.Count / groupCount);
			// This is the number of groups that take one document fewer than groupSize, so the
			// totals add up. For 7 documents in 2 groups of 4 it is 1, so the groups hold 3 and 4.
			int shortGroupCount = groupCount * groupSize - documents.Count;
			Orientation innerOrientation = orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;

			SplitContainer outerSplitContainer = DockSite.CreateSplitContainer(dockHost, orientation);
			SplitContainer? innerSplitContainer = null;
			// The new outer split container replaces the MDI host's existing child; the documents
			// were already detached from it above.
			mdiHost.Child = outerSplitContainer;

			int itemCount = 0;
			// Starting at -1 makes the first document open a group, since 0 >= -1.
			int itemLimit = -1;
			foreach (DockingWindow document in documents) {
				// Start a new group
				if (itemCount >= itemLimit) {
					innerSplitContainer = DockSite.CreateSplitContainer(dockHost, innerOrientation);
					outerSplitContainer.Children.Add(innerSplitContainer);
					itemCount = 0;
					// Short groups are used up first, so the earlier groups are the smaller ones.
					itemLimit = groupSize - (shortGroupCount > 0 ? 1 : 0);
					if (shortGroupCount > 0)
						shortGroupCount--;
				}

				if (innerSplitContainer != null) {
					TabbedMdiContainer mdiContainer = this.dockSite.CreateTabbedContainerFor(dockHost);
					mdiContainer.Windows.Add(document);
					innerSplitContainer.Children.Add(mdiContainer);
				}
				itemCount++;
			}

			outerSplitContainer.ApplyTemplate();

			if (primaryWindow != null)
				ActivateWindow(primaryWindow, focus);

			// Completion runs once per dock host, so each host is cleaned up and its events are
			// raised before the next host is tiled.
			this.CompleteOperation();
		}
	}

	/// <summary>Determines whether the specified window is open in this dock site.</summary>
	/// <param name="window">The window.</param>
	/// <returns><c>true</c> if the window is open in this dock site; otherwise, <c>false</c>.</returns>
	private bool IsOpenInThisSite(DockingWindow? window) {
		if (window == null || !window.IsCurrentlyOpen)
			return false;

		DockHost? dockHost = window.DockHost;
		if (dockHost == null)
			return false;

		DockSite? site = dockHost.DockSite;
		// A dock host not attached to any site counts as this site's.
		return site == null || site == this.dockSite;
	}

	/// <summary>Determines whether the specified window belongs to this dock site and can float.</summary>
	/// <param name="window">The window.</param>
	/// <returns><c>true</c> if the window can float; otherwise, <c>false</c>.</returns>
	private bool CanFloatInSite(DockingWindow window) {
		return window.DockSite == this.dockSite && window.CanFloatResolved;
	}

	/// <summary>Records the dock host and state of a window before an operation.</summary>
	private class DockingWindowSnapshot {
		private readonly DockHost? dockHost;
		private readonly DockingWindowState state;

		public DockingWindowSnapshot(DockingWindow window) {
			ArgumentNullException.ThrowIfNull(window);
			// The dock host and state are captured at construction and never updated.
			dockHost = window.DockHost;
			state = window.State;
		}

		public DockHost? GetDockHost() {
			return dockHost;
		}

		public DockingWindowState GetState() {
			return state;
		}
	}
}
