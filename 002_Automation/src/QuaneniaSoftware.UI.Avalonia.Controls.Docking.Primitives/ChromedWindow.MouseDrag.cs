namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;

using QuaneniaSoftware.Internal;

partial class ChromedWindow
{
	/// <summary>
	/// Occurs when the mouse moves while dragging is in progress.
	/// </summary>
	internal event EventHandler<MouseDragEventArgs>? DragMove;

	/// <summary>
	/// Occurs as soon as the first mouse move while dragging is detected.
	/// </summary>
	internal event EventHandler<MouseDragEventArgs>? DragStarted;

	/// <summary>
	/// Occurs when dragging stops.
	/// </summary>
	internal event EventHandler<MouseDragStopEventArgs>? DragStopped;

	/// <summary>
	/// Occurs whenever pointer input is released over this title bar.
	/// </summary>
	internal event EventHandler<PointerReleasedEventArgs>? TitleBarPointerReleased;

	/// <summary>
	/// Invoked whenever the dragging moves.
	/// </summary>
	/// <param name="eventArgs">An object that contains the event data.</param>
	internal virtual void OnDragMove(MouseDragEventArgs eventArgs)
	{
		this.DragMove?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Invoked whenever dragging starts.
	/// </summary>
	/// <param name="eventArgs">An object that contains the event data.</param>
	internal virtual void OnDragStarted(MouseDragEventArgs eventArgs)
	{
		this.DragStarted?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Invoked whenever dragging stops.
	/// </summary>
	/// <param name="eventArgs">An object that contains the event data.</param>
	internal virtual void OnDragStopped(MouseDragStopEventArgs eventArgs)
	{
		this.DragStopped?.Invoke(this, eventArgs);
	}

	/// <summary>
	/// Adds a drag handler to the specified border.
	/// </summary>
	/// <param name="border">The <see cref="Border"/> to handle the drag event.</param>
	/// <param name="addHandler">Whether to add a drag handler.</param>
	private void AddOrRemoveEventHandlerForDragging(Border? border, bool addHandler)
	{
		// Only proceed if a border is available
		if (border != null)
		{
			if (addHandler)
			{
				border.PointerPressed += OnMouseButtonPressed;
			}
			else
			{
				border.PointerPressed -= OnMouseButtonPressed;
			}
		}
	}

	/// <summary>
	/// Prepares the specified border for resizing the window from the specified edge.
	/// </summary>
	/// <param name="border">The <see cref="Border"/> to prepare.</param>
	/// <param name="edge">The window edge that the border resizes.</param>
	private void InitializeDragBorder(Border? border, WindowEdge edge)
	{
		// Only apply if the border is available
		if (border == null)
			return;

		// Get the cursor for the edge
		var cursorType = edge switch
		{
			WindowEdge.NorthWest => StandardCursorType.TopLeftCorner,
			WindowEdge.North => StandardCursorType.TopSide,
			WindowEdge.NorthEast => StandardCursorType.TopRightCorner,
			WindowEdge.West => StandardCursorType.LeftSide,
			WindowEdge.East => StandardCursorType.RightSide,
			WindowEdge.SouthWest => StandardCursorType.BottomLeftCorner,
			WindowEdge.South => StandardCursorType.BottomSide,
			WindowEdge.SouthEast => StandardCursorType.BottomRightCorner,
			_ => StandardCursorType.None,
		};
		// A value outside the eight edges leaves the border without a cursor of its own.
		border.Cursor = (cursorType == StandardCursorType.None) ? null : new Cursor(cursorType);

		// Remember the edge so that a resize drag can be started from it
		border.Tag = edge;

		// Each call subscribes once more, so initializing the same border twice would run
		// OnMouseButtonPressed twice per press.
		this.AddOrRemoveEventHandlerForDragging(border, true);
	}

	/// <summary>
	/// Begins a pointer drag of the window.
	/// </summary>
	/// <param name="e">An object that contains the event data.</param>
	/// <param name="dragStartPoint">An optional drag start point.</param>
	internal void BeginPointerDrag(PointerPressedEventArgs e, PixelPoint? dragStartPoint)
	{
		this.userInputDrag = WindowPositionHelper.CreateDrag(this, e, dragStartPoint)
			.OnDragMove((eventArgs) =>
			{
				var dragEventArgs = new MouseDragEventArgs()
				{
					IsControlKeyDown = eventArgs.IsCtrlKeyDown,
					IsShiftKeyDown = eventArgs.IsShiftKeyDown,
					ScreenPoint = eventArgs.CurrentPointerScreenPosition,
					ScreenWindowPosition = eventArgs.CurrentWindowScreenPosition
				};
				this.OnDragMove(dragEventArgs);
				// Write back the position a DragMove handler may have changed, so the drag places
				// the window at the adjusted position rather than the raw one.
				eventArgs.CurrentWindowScreenPosition = dragEventArgs.ScreenWindowPosition;
			})
			.OnDragComplete((_) => this.StopDragging());

		// Start only after the drag object is assigned, so DragStarted can report its current
		// pointer position.
		this.StartDragging();
	}

	/// <summary>
	/// Starts the drag process.
	/// </summary>
	private void StartDragging()
	{
		// Only proceed if dragging is not already in progress
		if (this.isDragging)
			return;

		this.isDragging = true;
		// Mark this window as the one being dragged before DragStarted handlers run.
		activeWindow = this;

		this.OnDragStarted(new()
		{
			ScreenPoint = this.userInputDrag?.CurrentPointerScreenPosition
		});
	}

	/// <summary>
	/// Stops the drag process.
	/// </summary>
	private void StopDragging()
	{
		// Only proceed if dragging in progress
		if (!this.isDragging)
			return;

		// Clear the flag first so that any further StopDragging call, including one from the
		// drag's completion callback, returns at the guard and DragStopped is raised only once.
		this.isDragging = false;
		activeWindow = null;
		this.mousePositionTracker.Reset();
		
		// Dispose the mouse drag
		var canceled = false;
		if (this.userInputDrag != null)
		{
			// Read Canceled before Dispose, because the drag object is released and forgotten
			// right after.
			canceled = this.userInputDrag.Canceled;
			this.userInputDrag.Dispose();
			
			// Forget the mouse drag
			this.userInputDrag = null;
		}
		
		// Notify manager that the drag has stopped
		this.OnDragStopped(new()
		{
			Canceled = canceled
		});
	}

	/// <summary>
	/// Updates the drag borders depending on the current window state.
	/// </summary>
	private void UpdateDragBorders()
	{
		// Borders are hidden if maximized
		var thickness = (this.WindowState == WindowState.Maximized) ? new Thickness(0) : this.DragBorderThickness;

		// Get the edge thickness
		var leftThickness = thickness.Left;
		var rightThickness = thickness.Right;
		var topThickness = thickness.Top;
		var bottomThickness = thickness.Bottom;

		// Update corners
		SetBorderSize(partPART_DragBorderTopLeftCorner, leftThickness, topThickness);
		// Each corner takes the thickness of both edges it joins.
		SetBorderSize(partPART_DragBorderTopRightCorner, rightThickness, topThickness);
		SetBorderSize(partPART_DragBorderBottomLeftCorner, leftThickness, bottomThickness);
		SetBorderSize(partPART_DragBorderBottomRightCorner, rightThickness, bottomThickness);

		// Update sides
		SetBorderSize(partPART_DragBorderLeftSide, leftThickness, null);
		// Sides set only their thickness, and their length is left to layout.
		SetBorderSize(partPART_DragBorderRightSide, rightThickness, null);
		SetBorderSize(partPART_DragBorderTopSide, null, topThickness);
		SetBorderSize(partPART_DragBorderBottomSide, null, bottomThickness);
	}

	/// <summary>
	/// Handles processing whenever a mouse button is pressed.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event arguments.</param>
	private void OnMouseButtonPressed(object? sender, PointerPressedEventArgs e)
	{
		// Get the associated border
		if (sender is not Control border)
			return;
		
		// Get the value of the Tag property converted to a form usable by the Window class
		if (border.Tag is not WindowEdge windowEdge)
			return;
		
		// Start the resize drag
		this.BeginResizeDrag(windowEdge, e);
	}

	/// <summary>
	/// Handle processing whenever a window position has changed.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event data for the event.</param>
	private void OnPositionChanged(object? sender, PixelPointEventArgs e)
	{
		// Only update when loaded
		if (!this.IsLoaded)
			return;

		// Do not handle position updates if the window is being moved
		if (this.isMovingWindow)
			return;

		var isWindowMoving = false;
		PixelPoint? firstPoint;

		// Prevent multi-threading issues
		lock (this.mousePositionLockObject)
		{
			// Only track position changes while not dragging
			if (!this.isDragging)
				this.mousePositionTracker.Track(e, out isWindowMoving);

			// Read the first point inside the same lock as Track, so both reflect one tracker
			// state.
			firstPoint = this.mousePositionTracker.GetFirstPoint();
		}

		// Start dragging once enough position changes have been detected
		if (firstPoint.HasValue & isWindowMoving)
			this.StartDragging();
	}

	/// <summary>
	/// Handles a pointer pressed event.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event data.</param>
	private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		// Presses already handled elsewhere do not start a window drag.
		if (e.Handled)
			return;

		var point = e.GetCurrentPoint(this);
		var properties = point.Properties;
		// Only the left button drags the window, while the right button is reported on release
		// instead.
		if (!properties.IsLeftButtonPressed)
			return;
		
		// Start the drag operation immediately
		this.BeginPointerDrag(e, null);
	}

	/// <summary>
	/// Handles a pointer released event.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event data.</param>
	private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
	{
		if (e.Handled)
			return;
		
		// Only a right-button release raises TitleBarPointerReleased, and other buttons are
		// ignored here.
		if (e.InitialPressMouseButton == MouseButton.Right)
		{
			this.RaiseTitleBarPointerReleased(e);
		}
	}
	
	/// <summary>
	/// Invoked whenever pointer input is released over this title bar.
	/// </summary>
	/// <param name="e">An object that contains the event data.</param>
	internal virtual void RaiseTitleBarPointerReleased(PointerReleasedEventArgs e)
	{
		this.TitleBarPointerReleased?.Invoke(this, e);
	}

	/// <summary>
	/// Resets the tracked position changes.
	/// </summary>
	private void ResetPositionTracker()
	{
		// Prevent multi-threading issues
		lock (this.mousePositionLockObject)
		{
			// Use the same lock as OnPositionChanged, so a reset cannot interleave with Track.
			this.mousePositionTracker.Reset();
		}
	}

	/// <summary>
	/// Sets the size of the specified border.
	/// </summary>
	/// <param name="border">The border to update.</param>
	/// <param name="width">The requested width.</param>
	/// <param name="height">The requested height.</param>
	internal static void SetBorderSize(Border? border, double? width, double? height)
	{
		// Only apply if the border is available
		if (border != null)
		{
			// A border is shown only if a given dimension is positive. A zero or negative value
			// keeps the old size but hides the border. Sides pass null for their length, so only
			// their thickness decides.
			var visible = false;

			// Set width if specified
			if (width.HasValue && width.Value > 0)
			{
				visible = true;
				border.Width = width.Value;
			}

			// Set height if specified
			if (height.HasValue && height.Value > 0)
			{
				visible = true;
				border.Height = height.Value;
			}
			
			// If there is any size for one dimension, show it
			border.IsVisible = visible;
		}
	}

	/// <summary>
	/// Tracks window position changes to detect when the window is being moved.
	/// </summary>
	private class PressTracker
	{
		private PixelPointEventArgs? firstMousePositionEventArgs;
		private int positionChangedCount;
		private PixelPointEventArgs? previousMousePositionEventArgs;

		/// <summary>
		/// Returns the number of tracked position changes.
		/// </summary>
		/// <returns>The number of tracked position changes.</returns>
		public int GetClickCount()
		{
			return this.positionChangedCount;
		}

		/// <summary>
		/// Returns the first tracked position.
		/// </summary>
		/// <returns>The first tracked position, if any.</returns>
		public PixelPoint? GetFirstPoint()
		{
			return this.firstMousePositionEventArgs?.Point;
		}

		/// <summary>
		/// Tracks a position change.
		/// </summary>
		/// <param name="e">An object that contains the event data.</param>
		/// <param name="isWindowMoving"><c>true</c> if enough position changes have been tracked; otherwise, <c>false</c>.</param>
		public void Track(PixelPointEventArgs e, out bool isWindowMoving)
		{
			isWindowMoving = false;

			// Ignore updates that do not change the position
			if ((this.previousMousePositionEventArgs != null) && (this.previousMousePositionEventArgs.Point == e.Point))
				return;

			// Only consecutive repeats are ignored, so moving back to an earlier point still
			// counts. The first point is kept until Reset.
			if (this.firstMousePositionEventArgs == null)
				this.firstMousePositionEventArgs = e;

			this.previousMousePositionEventArgs = e;

			this.positionChangedCount++;
			// The fifth change that moved the point marks the window as moving, and every later
			// change reports true as well until Reset.
			if (this.positionChangedCount >= 5)
				isWindowMoving = true;
		}

		/// <summary>
		/// Forgets all tracked position changes.
		/// </summary>
		public void Reset()
		{
			this.firstMousePositionEventArgs = null;
			this.previousMousePositionEventArgs = null;
			this.positionChangedCount = 0;
		}
	}
}
