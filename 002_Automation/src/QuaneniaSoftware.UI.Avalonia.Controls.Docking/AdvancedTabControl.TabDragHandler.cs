/*
 * Tracks a pointer press on one tab and turns it into a drag that reorders the tab strip.
 * StartTabDrag builds a handler, registers it as the owner control's single _dragHandler, and
 * captures the pointer so moves, release and capture loss all arrive here. While the pointer
 * moves, the tab's offset is clamped to the panel's drag range, and the DragSortOrder values of
 * tabs of the same layout kind are shuffled so the panel can re-arrange them around the dragged
 * tab. If the pointer leaves the strip, TabDragStarting is raised once, and a listener can take
 * the drag over. On release the underlying item is moved to match the new visual order, selected
 * and focused, and TabDragReordered is raised after the handler has detached.
 */
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.VisualTree;

using AnimatedPanelBase = QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

partial class AdvancedTabControl {

	/// <summary>Handles the dragging of a tab within its tab strip.</summary>
	internal class TabDragHandler {
		/// <summary>
		/// Pointer captured in AttachPointer; ReleasePointer sets it to null, so later calls to
		/// ReleasePointer only clear the press data.
		/// </summary>
		private IPointer? _pointer;
		/// <summary>
		/// Kept only so TabDragStarting can be given the original press; cleared in ReleasePointer.
		/// </summary>
		private PointerPressedEventArgs? _pressedEventArgs;
		/// <summary>
		/// Screen pixel point of the press, set only when the event source lies under a top level.
		/// </summary>
		private PixelPoint? _pressScreenPoint;
		/// <summary>
		/// Cleared by EndDrag, after which stale move events are ignored by HandlePointerMoved.
		/// </summary>
		private AdvancedTabItem? _draggedTabItem;
		/// <summary>
		/// Leading edge of the dragged tab along the strip axis, in tab panel coordinates,
		/// recomputed and clamped on every move.
		/// </summary>
		private double _dragOffset;
		/// <summary>
		/// Press position relative to _positionRoot; the drag threshold is measured from here.
		/// </summary>
		private Point _startPosition;
		/// <summary>
		/// Press position inside the tab, subtracted from the pointer so the tab keeps the same
		/// grab point under the pointer.
		/// </summary>
		private Point _pressOffset;
		/// <summary>
		/// Stays false until the pointer passes the threshold; DraggedTab returns null until then,
		/// so a plain click never reorders anything.
		/// </summary>
		private bool _isDragging;
		/// <summary>
		/// Makes TabDragStarting fire at most once for each handler.
		/// </summary>
		private bool _hasRaisedDragStarting;
		private Visual? _positionRoot;
		/// <summary>
		/// Element that holds the capture and the three event subscriptions, which ReleasePointer
		/// removes.
		/// </summary>
		private InputElement? _captureTarget;
		private readonly AdvancedTabControl _tabControl;
		private readonly AdvancedTabPanel _tabPanel;

		/// <summary>Initializes a new instance of the <see cref="TabDragHandler"/> type.</summary>
		private TabDragHandler(AdvancedTabControl tabControl, AdvancedTabPanel tabPanel, AdvancedTabItem draggedTabItem) {
			// Only StartTabDrag calls this private constructor, and it has already checked the
			// owner control and panel.
			_tabControl = tabControl ?? throw new ArgumentNullException(nameof(tabControl));
			_tabPanel = tabPanel ?? throw new ArgumentNullException(nameof(tabPanel));
			_draggedTabItem = draggedTabItem ?? throw new ArgumentNullException(nameof(draggedTabItem));
		}

		/// <summary>Gets whether the tab strip can be dragged.</summary>
		private bool CanTabStripBeDragged =>
			_tabControl.CanTabsDrag && (_tabControl.ItemsSource == null || _tabControl.ItemsSource is IList);

		/// <summary>Gets the tab being dragged, if a drag is in progress.</summary>
		public AdvancedTabItem? DraggedTab => _isDragging ? _draggedTabItem : null;

		/// <summary>Gets the current drag offset of the dragged tab along the tab strip.</summary>
		public double GetDragOffset() => _dragOffset;

		/// <summary>Gets whether the tab item is being dragged.</summary>
		public bool IsDragging() => _isDragging;

		/// <summary>Starts tracking a possible drag of the specified tab.</summary>
		public static TabDragHandler? StartTabDrag(AdvancedTabItem draggedTabItem, PointerPressedEventArgs pressedEventArgs) {
			var tabControl = draggedTabItem.GetOwnerTabControl();
			if (tabControl == null) return null;

			// Any earlier handler is aborted first so its capture and subscriptions are released
			// before this one registers.
			tabControl._dragHandler?.AbortDrag();

			var tabPanel = tabControl.TabPanel;
			if (tabPanel == null) return null;

			var results = new TabDragHandler(tabControl, tabPanel, draggedTabItem);
			// Uses the panel's visual root when it is a Visual, and the panel otherwise.
			results._positionRoot = tabPanel.GetVisualRoot() as Visual ?? tabPanel;
			results._startPosition = pressedEventArgs.GetPosition(results._positionRoot);
			results._pressOffset = pressedEventArgs.GetPosition(draggedTabItem);
			results.AttachPointer(pressedEventArgs);

			tabControl._dragHandler = results;
			return results;
		}

		/// <summary>Captures the pointer and listens to its events.</summary>
		private void AttachPointer(PointerPressedEventArgs pressedEventArgs) {
			_pressedEventArgs = pressedEventArgs;

			// Capturing on the top level keeps move and release events coming after the pointer
			// leaves the tab or the strip; the control itself is the fallback.
			InputElement? captureTarget = TopLevel.GetTopLevel(_tabControl);
			captureTarget ??= _tabControl;

			if (pressedEventArgs.Source is Visual source) {
				var topLevel = TopLevel.GetTopLevel(source);
				if (topLevel != null) _pressScreenPoint = topLevel.PointToScreen(pressedEventArgs.GetPosition(topLevel));
			}

			_pointer = pressedEventArgs.Pointer;
			// Capture is taken before subscribing, and the target is stored so ReleasePointer
			// unsubscribes from the same element.
			_pointer.Capture(captureTarget);
			_captureTarget = captureTarget;
			captureTarget.PointerCaptureLost += OnPointerCaptureLost;
			captureTarget.PointerMoved += OnPointerMoved;
			captureTarget.PointerReleased += OnPointerReleased;
		}

		/// <summary>Moves the item of the dragged tab to the position the tab was dropped at.</summary>
		/// <param name="tabItems">The tab items in their current order.</param>
		/// <param name="tabItem">The dragged tab item.</param>
		private void MoveItemToNewPosition(IList<AdvancedTabItem> tabItems, AdvancedTabItem tabItem) {
			// The drop spot is taken from the tab visually before the dragged one: the item goes
			// right after that tab's item, or to index 0 when the dragged tab is first.
			var tabIndex = tabItems.IndexOf(tabItem);
			if (tabIndex == -1) return;

			var items = _tabControl.ItemsSource;
			// An ItemsSource that is not an IList is left unchanged; CanTabStripBeDragged also
			// blocks dragging in that case.
			if (items != null) {
				if (items is IList iList) {
					var previousItem = tabIndex > 0 ? _tabControl.ItemFromContainer(tabItems[tabIndex - 1]) : null;
					var parentDraggedItem = _tabControl.ItemFromContainer(tabItem);
					if (parentDraggedItem == null) return;

					var parentDraggedIndex = iList.IndexOf(parentDraggedItem);
					var index = previousItem != null ? iList.IndexOf(previousItem) + 1 : 0;
					if (parentDraggedIndex != -1 && index != -1 && parentDraggedIndex != index) {
						tabItem.IsLoadAnimationEnabled = false;
						// Removing the item first shifts later items down by one. Example: A,B,C,D
						// with A dropped after C gives index 2+1=3, which becomes 2; removing A
						// leaves B,C,D, and inserting at 2 gives B,C,A,D.
						if (index > parentDraggedIndex) index--;
						iList.RemoveAt(parentDraggedIndex);
						iList.Insert(index, parentDraggedItem);

						// The container now at the new index takes over the dragged tab's sort
						// order.
						if (_tabControl.ContainerFromIndex(index) is AdvancedTabItem newTabItem) newTabItem.DragSortOrder = tabItem.DragSortOrder;
						_tabControl.SelectedItem = parentDraggedItem;
						_tabControl.FocusSelectedTab();
					}
				}
			}
			else if (_tabControl.Items.Count > 0) {
				var previousItem = tabIndex > 0 ? _tabControl.ItemFromContainer(tabItems[tabIndex - 1]) : null;
				var parentDraggedItem = _tabControl.ItemFromContainer(tabItem);
				if (parentDraggedItem == null) return;

				var parentDraggedIndex = _tabControl.Items.IndexOf(parentDraggedItem);
				var index = previousItem != null ? _tabControl.Items.IndexOf(previousItem) + 1 : 0;
				if (parentDraggedIndex != -1 && index != -1 && parentDraggedIndex != index) {
					// While layout is suspended, the control's container prepare and clear
					// overrides skip this tab, so a tab that is its own item keeps its bindings
					// and values through the remove and insert.
					tabItem.SetLayoutSuspended(true);
					tabItem.IsLoadAnimationEnabled = false;
					if (index > parentDraggedIndex) index--;
					_tabControl.Items.RemoveAt(parentDraggedIndex);
					_tabControl.Items.Insert(index, parentDraggedItem);

					if (_tabControl.ContainerFromIndex(index) is AdvancedTabItem newTabItem) newTabItem.DragSortOrder = tabItem.DragSortOrder;
					_tabControl.SelectedItem = parentDraggedItem;
					_tabControl.FocusSelectedTab();
					tabItem.SetLayoutSuspended(false);
				}
			}
		}

		/// <summary>Releases the pointer and detaches this handler from the tab control.</summary>
		private void AbortDrag() {
			// Releases the pointer, fades the new tab button back to full opacity, and unregisters
			// this handler from the control.
			ReleasePointer(true);
			_tabControl.BeginTabControlNewTabButtonOpacityAnimation(1d);
			_tabControl._dragHandler = null;
		}

		/// <summary>
		/// Losing capture cancels the drag, and capture is not released again because it is already
		/// gone.
		/// </summary>
		private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e) => EndDrag(true, false);

		private void OnPointerMoved(object? sender, PointerEventArgs e) => HandlePointerMoved(e);

		/// <summary>
		/// A release commits the reorder and releases the capture.
		/// </summary>
		private void OnPointerReleased(object? sender, PointerReleasedEventArgs e) => EndDrag(false, true);

		/// <summary>Handles the pointer moving while it is captured.</summary>
		/// <param name="e">The pointer event data.</param>
		private void HandlePointerMoved(PointerEventArgs e) {
			var draggedTabItem = _draggedTabItem;
			if (draggedTabItem == null) return;

			var position = e.GetPosition(_positionRoot ?? _tabPanel);
			// Delta from the press in root coordinates, used only for the threshold and for
			// TabDragStarting.
			var delta = position - _startPosition;

			// Begin the drag once the pointer moved far enough
			if (!_isDragging && CanTabStripBeDragged && ((Math.Abs(delta.X) > 10d) || (Math.Abs(delta.Y) > 10d))) {
				// Passing 10 units on either axis starts the drag: 11 horizontal starts it, 10
				// does not. The new tab button fades out for the duration.
				_isDragging = true;
				_tabControl.BeginTabControlNewTabButtonOpacityAnimation(0d);
			}

			if (!_isDragging) return;

			// From here on the position is in panel coordinates, which is the space used by the
			// offset, the drag range and the arrange bounds.
			if (_positionRoot != _tabPanel) position = e.GetPosition(_tabPanel);

			// Let listeners take over once the pointer leaves the tab strip
			if (!_hasRaisedDragStarting) {
				bool isOutside;
				// A lone tab always counts as outside, so its drag goes straight to listeners.
				if (_tabControl.Items.Count == 1) isOutside = true;
				else {
					// The panel bounds grown by 10 on every side: for a 300 by 30 panel, points
					// from (-10,-10) to (310,40) count as inside.
					var validBounds = new Rect(-10d, -10d, _tabPanel.Bounds.Width + 20d, _tabPanel.Bounds.Height + 20d);
					isOutside = !validBounds.Contains(position);
				}

				if (isOutside) {
					_hasRaisedDragStarting = true;
					var args = _tabControl.OnTabDragStarting(_pressedEventArgs!, draggedTabItem, delta, _pressScreenPoint);
					// A drag ends here only when the event is canceled and a press callback is
					// supplied; GetIsDragEnabled decides whether capture is released, and then the
					// callback runs. Otherwise the in-strip drag goes on.
					if ((args != null) && args.Cancel) {
						var callback = args.GetPressCallback();
						if (callback != null) {
							EndDrag(true, args.GetIsDragEnabled());
							callback.Invoke();
							return;
						}
					}
				}
			}

			// Clamp the drag offset to the available range
			var orientation = _tabControl.GetTabStripOrientation();
			_dragOffset = orientation == Orientation.Horizontal ? position.X - _pressOffset.X : position.Y - _pressOffset.Y;
			var range = _tabPanel.GetDragRange(draggedTabItem.LayoutKind);
			var extent = orientation != Orientation.Horizontal ? draggedTabItem.Bounds.Height : draggedTabItem.Bounds.Width;
			// Keeps the tab inside the range: with range (0, 500) and width 100, an offset of 450
			// becomes 400 and one of -20 becomes 0.
			_dragOffset = Math.Max(range.Item1, Math.Min(range.Item2 - extent, _dragOffset));

			// Find the tab the dragged tab moved over and update the sort orders
			var tabItems = _tabPanel.GetTabItemElements(draggedTabItem.LayoutKind).ToArray();
			for (var i = 0; i < tabItems.Length; i++) {
				var tabItem = tabItems[i];
				if (tabItem == draggedTabItem) continue;

				var bounds = AnimatedPanelBase.GetArrangeBounds(tabItem);
				bool isOver;
				bool isBeforeMidpoint;
				if (orientation == Orientation.Horizontal) {
					// A tab at or after this one in sort order tests its leading edge against 40%
					// of this tab's extent; a tab before it tests its trailing edge against 60%.
					if (draggedTabItem.DragSortOrder >= tabItem.DragSortOrder) {
						position = position.WithX(_dragOffset);
						isOver = bounds.Contains(position);
						isBeforeMidpoint = position.X < bounds.X + bounds.Width * 0.4;
					}
					else {
						position = position.WithX(_dragOffset + draggedTabItem.Bounds.Width);
						isOver = bounds.Contains(position);
						isBeforeMidpoint = position.X < bounds.X + bounds.Width * 0.6;
					}
				}
				else {
					if (draggedTabItem.DragSortOrder >= tabItem.DragSortOrder) {
						position = position.WithY(_dragOffset);
						isOver = bounds.Contains(position);
						isBeforeMidpoint = position.Y < bounds.Y + bounds.Height * 0.4;
					}
					else {
						position = position.WithY(_dragOffset + draggedTabItem.Bounds.Height);
						isOver = bounds.Contains(position);
						isBeforeMidpoint = position.Y < bounds.Y + bounds.Height * 0.6;
					}
				}

				if (!isOver) continue;

				var oldSortOrder = draggedTabItem.DragSortOrder;
				var isMovingForward = oldSortOrder < tabItem.DragSortOrder;
				// Moving forward lands one before the target while short of the mark; moving
				// backward lands one after it once past the mark. Example: order 0 over tab 2
				// spanning X 100 to 200 with trailing edge at 170, and 170 is past 160, so the new
				// order is 2.
				var newSortOrder = tabItem.DragSortOrder + (isMovingForward ? (isBeforeMidpoint ? -1 : 0) : (!isBeforeMidpoint ? 1 : 0));
				if (oldSortOrder == newSortOrder) continue;

				// Array positions between the old and new order shift by one toward the gap: for
				// old 0 and new 2, position 0 becomes 2 and positions 1 and 2 each drop by one.
				for (var j = 0; j < tabItems.Length; j++) {
					if (j == oldSortOrder) tabItems[j].DragSortOrder = newSortOrder;
					else if (isMovingForward) {
						if ((j > oldSortOrder) && (j <= newSortOrder)) tabItems[j].DragSortOrder--;
					}
					else if ((j >= newSortOrder) && (j < oldSortOrder)) tabItems[j].DragSortOrder++;
				}
				// Only the first tab hit is handled on each move.
				break;
			}

			// Invalidates the arrange without forcing an immediate layout pass.
			_tabControl.ArrangeTabItemElements(false);
		}

		/// <summary>Clears the pointer state and stops listening to the pointer.</summary>
		/// <param name="releaseCapture">Whether to release the pointer capture.</param>
		private void ReleasePointer(bool releaseCapture = true) {
			// Press data is cleared even when the pointer was already released.
			_pressedEventArgs = null;
			_pressScreenPoint = null;
			if (_pointer == null) return;

			// The field is cleared before unsubscribing, so a later call finds nothing to detach.
			var captured = _captureTarget;
			_captureTarget = null;
			if (captured != null) {
				captured.PointerCaptureLost -= OnPointerCaptureLost;
				captured.PointerMoved -= OnPointerMoved;
				captured.PointerReleased -= OnPointerReleased;
			}

			// Skipped on capture loss, since no capture is held then.
			if (releaseCapture) _pointer.Capture(null);
			_pointer = null;
		}

		/// <summary>Ends the drag.</summary>
		/// <param name="isCanceled">Whether the drag was canceled, in which case the items are not moved.</param>
		/// <param name="releaseCapture">Whether to release the pointer capture.</param>
		private void EndDrag(bool isCanceled, bool releaseCapture = true) {
			AdvancedTabItem? reorderedTabItem = null;
			if (_draggedTabItem != null) {
				// Read before _isDragging is cleared; it is null when the threshold was never
				// passed, so nothing moves.
				var draggedTab = DraggedTab;
				// Snapshot of every tab in the panel's current order, taken before the state is
				// reset.
				var tabItems = _tabPanel.GetTabItemElements(null).ToArray();
				_draggedTabItem = null;
				_startPosition = default;
				_isDragging = false;
				_positionRoot = null;

				if (draggedTab != null) {
					if (!isCanceled) {
						MoveItemToNewPosition(tabItems, draggedTab);
						reorderedTabItem = draggedTab;
					}
					// Forces an immediate arrange on both commit and cancel so the tab settles
					// into its slot.
					_tabControl.ArrangeTabItemElements(true);
					_tabControl.BringTabIntoView(draggedTab);
				}

				// AbortDrag below calls ReleasePointer again; because _pointer is already null,
				// that call only clears the press data.
				ReleasePointer(releaseCapture);
			}

			// Runs on every path, restoring the button opacity and unregistering the handler.
			AbortDrag();
			// Raised for each committed drag that passed the threshold, after the handler has
			// detached, even when the item ended at the same index.
			if (reorderedTabItem != null) _tabControl.OnTabDragReordered(reorderedTabItem);
		}
	}
	
}
