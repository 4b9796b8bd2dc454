namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia;
using global::Avalonia.Input;
using global::Avalonia.Layout;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Interactivity;

using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Logging;

/// <summary>
/// Defines a window that has a custom title bar and borders.
/// </summary>
[TemplatePart("PART_DragBorderBottomLeftCorner", typeof(Border))]
[TemplatePart("PART_DragBorderTopRightCorner", typeof(Border))]
[TemplatePart("PART_DragBorderTopLeftCorner", typeof(Border))]
[TemplatePart("PART_DragBorderBottomRightCorner", typeof(Border))]
[TemplatePart("PART_TitleBar", typeof(WindowTitleBar))]
[TemplatePart("PART_DragBorderBottomSide", typeof(Border))]
[TemplatePart("PART_DragBorderTopSide", typeof(Border))]
[TemplatePart("PART_DragBorderLeftSide", typeof(Border))]
[TemplatePart("PART_DragBorderRightSide", typeof(Border))]
public partial class ChromedWindow : Window
{
	private static ChromedWindow? activeWindow;
	private protected readonly Logger logger;
	private bool isDragging;
	private bool isMovingWindow;
	private EventHandler? layoutChanged;
	private readonly object mousePositionLockObject = new();
	private readonly PressTracker mousePositionTracker = new();
	private Border? partPART_DragBorderBottomLeftCorner;
	private Border? partPART_DragBorderBottomRightCorner;
	private Border? partPART_DragBorderBottomSide;
	private Border? partPART_DragBorderLeftSide;
	private Border? partPART_DragBorderRightSide;
	private Border? partPART_DragBorderTopLeftCorner;
	private Border? partPART_DragBorderTopRightCorner;
	private Border? partPART_DragBorderTopSide;
	private DragListener? userInputDrag;
	private WindowTitleBar? partPART_TitleBar;
	
	/// <summary>
	/// Identifies the <see cref="DragBorderThickness"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Thickness> DragBorderThicknessProperty = AvaloniaProperty.Register<ChromedWindow, Thickness>(
		nameof(DragBorderThickness),
		DefaultDragBorderThickness);

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowed"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty = AvaloniaProperty.Register<ChromedWindow, bool>(
		nameof(IsCloseButtonAllowed),
		true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowed"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty = AvaloniaProperty.Register<ChromedWindow, bool>(
		nameof(IsMaximizeButtonAllowed),
		true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowed"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty = AvaloniaProperty.Register<ChromedWindow, bool>(
		nameof(IsMinimizeButtonAllowed),
		true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowed"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty = AvaloniaProperty.Register<ChromedWindow, bool>(
		nameof(IsRestoreButtonAllowed),
		true);

	/// <summary>
	/// Identifies the <see cref="IsTitleBarVisible"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsTitleBarVisibleProperty = AvaloniaProperty.Register<ChromedWindow, bool>(
		nameof(IsTitleBarVisible),
		true);

	/// <summary>
	/// Identifies the <see cref="TitleBarContentHorizontalAlignment"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<HorizontalAlignment> TitleBarContentHorizontalAlignmentProperty = AvaloniaProperty.Register<ChromedWindow, HorizontalAlignment>(
		nameof(TitleBarContentHorizontalAlignment),
		HorizontalAlignment.Left);

	/// <summary>
	/// Identifies the <see cref="TitleBarContentVerticalAlignment"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<VerticalAlignment> TitleBarContentVerticalAlignmentProperty = AvaloniaProperty.Register<ChromedWindow, VerticalAlignment>(
		nameof(TitleBarContentVerticalAlignment),
		VerticalAlignment.Center);

	/// <summary>
	/// Identifies the <see cref="TitleBarMinHeight"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> TitleBarMinHeightProperty = AvaloniaProperty.Register<ChromedWindow, double>(
		nameof(TitleBarMinHeight),
		28,
		validate: DoubleExtensions.IsNonnegative);

	/// <summary>
	/// Initializes static members of the <see cref="ChromedWindow"/> class.
	/// </summary>
	static ChromedWindow()
	{
		// Watch for updates to the window state
		WindowStateProperty.Changed.AddClassHandler<ChromedWindow>(static (x, _) => x.OnWindowStateChanged());

		// Watch for updates to the drag border thickness
		DragBorderThicknessProperty.Changed.AddClassHandler<ChromedWindow>(static (x, _) => x.UpdateDragBorders());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedWindow"/> class.
	/// </summary>
	public ChromedWindow()
	{
		// The runtime type is used, so subclasses log under their own type.
		this.logger = LoggerFactory.DefaultInstance.CreateLogger(this.GetType());

		// Keep track of the window position whenever it changes
		this.PositionChanged += this.OnPositionChanged;
		
		// Hook into Windows message processing
		if (OperatingSystem.IsWindows())
		{
			// The message hook exists only on Windows. It is removed on Unloaded so it does not
			// outlive the window's tree.
			Win32Properties.AddWndProcHookCallback(this, this.WndProc);
			
			this.Unloaded += (_, _) =>
			{
				// Remove hook into Windows message processing
				Win32Properties.RemoveWndProcHookCallback(this, this.WndProc);
			};
		}
	}

	/// <summary>
	/// Gets the default drag border thickness for the current platform.
	/// </summary>
	private static Thickness DefaultDragBorderThickness
	{
		get
		{
			// Only Linux gets a nonzero default drag border. Elsewhere the borders have zero
			// thickness unless this property is set.
			if (OperatingSystem.IsLinux())
				return new Thickness(8);

			return new Thickness(0);
		}
	}

	/// <summary>
	/// Gets or sets the bottom-left corner drag border.
	/// </summary>
	private Border? DragBorderBottomLeftCorner
	{
		get => this.partPART_DragBorderBottomLeftCorner;
		set
		{
			// Each drag border setter detaches the old part before storing the new one. Reapplying
			// a template then leaves no handlers on discarded borders. Find returns null for a
			// missing part, so the value may be null.
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderBottomLeftCorner, false);
			this.partPART_DragBorderBottomLeftCorner = value;
			this.InitializeDragBorder(this.partPART_DragBorderBottomLeftCorner, WindowEdge.SouthWest);
		}
	}

	/// <summary>
	/// Gets or sets the bottom-right corner drag border.
	/// </summary>
	private Border? DragBorderBottomRightCorner
	{
		get => this.partPART_DragBorderBottomRightCorner;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderBottomRightCorner, false);
			this.partPART_DragBorderBottomRightCorner = value;
			this.InitializeDragBorder(this.partPART_DragBorderBottomRightCorner, WindowEdge.SouthEast);
		}
	}

	/// <summary>
	/// Gets or sets the bottom side drag border.
	/// </summary>
	private Border? DragBorderBottomSide
	{
		get => this.partPART_DragBorderBottomSide;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderBottomSide, false);
			this.partPART_DragBorderBottomSide = value;
			this.InitializeDragBorder(this.partPART_DragBorderBottomSide, WindowEdge.South);
		}
	}

	/// <summary>
	/// Gets or sets the left side drag border.
	/// </summary>
	private Border? DragBorderLeftSide
	{
		get => this.partPART_DragBorderLeftSide;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderLeftSide, false);
			this.partPART_DragBorderLeftSide = value;
			this.InitializeDragBorder(this.partPART_DragBorderLeftSide, WindowEdge.West);
		}
	}

	/// <summary>
	/// Gets or sets the right side drag border.
	/// </summary>
	private Border? DragBorderRightSide
	{
		get => this.partPART_DragBorderRightSide;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderRightSide, false);
			this.partPART_DragBorderRightSide = value;
			this.InitializeDragBorder(this.partPART_DragBorderRightSide, WindowEdge.East);
		}
	}

	/// <summary>
	/// Gets or sets the top-left corner drag border.
	/// </summary>
	private Border? DragBorderTopLeftCorner
	{
		get => this.partPART_DragBorderTopLeftCorner;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderTopLeftCorner, false);
			this.partPART_DragBorderTopLeftCorner = value;
			this.InitializeDragBorder(this.partPART_DragBorderTopLeftCorner, WindowEdge.NorthWest);
		}
	}

	/// <summary>
	/// Gets or sets the top-right corner drag border.
	/// </summary>
	private Border? DragBorderTopRightCorner
	{
		get => this.partPART_DragBorderTopRightCorner;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderTopRightCorner, false);
			this.partPART_DragBorderTopRightCorner = value;
			this.InitializeDragBorder(this.partPART_DragBorderTopRightCorner, WindowEdge.NorthEast);
		}
	}

	/// <summary>
	/// Gets or sets the top side drag border.
	/// </summary>
	private Border? DragBorderTopSide
	{
		get => this.partPART_DragBorderTopSide;
		set
		{
			this.AddOrRemoveEventHandlerForDragging(this.partPART_DragBorderTopSide, false);
			this.partPART_DragBorderTopSide = value;
			this.InitializeDragBorder(this.partPART_DragBorderTopSide, WindowEdge.North);
		}
	}

	/// <summary>
	/// Gets or sets the title bar template part.
	/// </summary>
	private WindowTitleBar? TitleBarPart
	{
		get => this.partPART_TitleBar;
		set
		{
			// The old title bar is unhooked before the new one is hooked. Applying a template
			// twice therefore never doubles the handlers.
			if (this.partPART_TitleBar != null)
			{
				this.partPART_TitleBar.PointerPressed -= this.OnPointerPressed;
				this.partPART_TitleBar.PointerReleased -= this.OnPointerReleased;
			}

			this.partPART_TitleBar = value;

			if (this.partPART_TitleBar != null)
			{
				this.partPART_TitleBar.PointerPressed += this.OnPointerPressed;
				this.partPART_TitleBar.PointerReleased += this.OnPointerReleased;
			}
		}
	}

	/// <summary>
	/// Adds a handler that is invoked whenever the window state changes.
	/// </summary>
	/// <param name="value">The handler to add.</param>
	internal void AddLayoutChangedHandler(EventHandler value)
	{
		// The window keeps every added handler until it is removed again.
		this.layoutChanged += value;
	}

	/// <summary>
	/// Removes a handler that is invoked whenever the window state changes.
	/// </summary>
	/// <param name="value">The handler to remove.</param>
	internal void RemoveLayoutChangedHandler(EventHandler value)
	{
		this.layoutChanged -= value;
	}

	/// <summary>
	/// Handles processing whenever the window state changes.
	/// </summary>
	private void OnWindowStateChanged()
	{
		// The borders are updated before listeners are told, so they see the new border layout.
		this.UpdateDragBorders();

		this.layoutChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Gets or sets the border thickness in device-independent pixels.
	/// </summary>
	public Thickness DragBorderThickness
	{
		get => this.GetValue(DragBorderThicknessProperty);
		// Setting this rebuilds the drag borders through the class handler registered in the
		// static constructor.
		set => this.SetValue(DragBorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the close button is allowed.
	/// </summary>
	public bool IsCloseButtonAllowed
	{
		get => this.GetValue(IsCloseButtonAllowedProperty);
		set => this.SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the maximize button is allowed.
	/// </summary>
	public bool IsMaximizeButtonAllowed
	{
		get => this.GetValue(IsMaximizeButtonAllowedProperty);
		set => this.SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the minimize button is allowed.
	/// </summary>
	public bool IsMinimizeButtonAllowed
	{
		get => this.GetValue(IsMinimizeButtonAllowedProperty);
		set => this.SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the restore button is allowed.
	/// </summary>
	public bool IsRestoreButtonAllowed
	{
		get => this.GetValue(IsRestoreButtonAllowedProperty);
		set => this.SetValue(IsRestoreButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the title bar is visible.
	/// </summary>
	public bool IsTitleBarVisible
	{
		get => this.GetValue(IsTitleBarVisibleProperty);
		set => this.SetValue(IsTitleBarVisibleProperty, value);
	}

	/// <summary>
	/// Moves the window by the specified amount of pixels.
	/// </summary>
	/// <param name="vector">The vector to apply to the window's position.</param>
	public void MoveBy(PixelVector vector)
	{
		// Position and the vector are in device pixels, unlike DragBorderThickness. A zero vector
		// reaches MoveTo unchanged and returns early there.
		var newPosition = this.Position;
		if (vector.X != 0)
			newPosition = newPosition.WithX(newPosition.X + vector.X);
		if (vector.Y != 0)
			newPosition = newPosition.WithY(newPosition.Y + vector.Y);

		this.MoveTo(newPosition);
	}

	/// <summary>
	/// Moves the window to the specified position in pixels.
	/// </summary>
	/// <param name="position">The <see cref="PixelPoint"/> specifying the new position.</param>
	public void MoveTo(PixelPoint position)
	{
		// Do not attempt to set position if position is unchanged
		if (this.Position == position)
			return;

		// Move the window, ignoring position updates until the move is done
		this.isMovingWindow = true;
		try
		{
			// This raises PositionChanged while isMovingWindow is set.
			this.Position = position;
		}
		finally
		{
			// The flag is cleared even if the setter throws. Otherwise every later position change
			// would be ignored. The tracker is reset on both paths.
			this.isMovingWindow = false;
			this.ResetPositionTracker();
		}
	}

	/// <summary>
	/// Invoked whenever the template's visual tree is generated.
	/// </summary>
	/// <param name="e">The event data for the event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Get a reference to the title bar template part
		this.TitleBarPart = e.NameScope.Find<WindowTitleBar>("PART_TitleBar");

		// Get a reference to the drag border template parts
		this.DragBorderTopLeftCorner = e.NameScope.Find<Border>("PART_DragBorderTopLeftCorner");
		// The corners are assigned before the sides. A template lacking a part leaves that
		// property null.
		this.DragBorderTopRightCorner = e.NameScope.Find<Border>("PART_DragBorderTopRightCorner");
		this.DragBorderBottomLeftCorner = e.NameScope.Find<Border>("PART_DragBorderBottomLeftCorner");
		this.DragBorderBottomRightCorner = e.NameScope.Find<Border>("PART_DragBorderBottomRightCorner");
		this.DragBorderLeftSide = e.NameScope.Find<Border>("PART_DragBorderLeftSide");
		this.DragBorderRightSide = e.NameScope.Find<Border>("PART_DragBorderRightSide");
		this.DragBorderTopSide = e.NameScope.Find<Border>("PART_DragBorderTopSide");
		this.DragBorderBottomSide = e.NameScope.Find<Border>("PART_DragBorderBottomSide");

		// Update the drag borders
		this.UpdateDragBorders();
	}
	
	/// <summary>
	/// Invoked whenever the mouse is moved.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnPointerMoved(PointerEventArgs e)
	{
		// Stop dragging if the left mouse button is no longer down
		if (this.isDragging)
		{
			// A release the title bar never saw, such as one outside the window, still ends the
			// drag on the next pointer move.
			var currentPoint = e.GetCurrentPoint(this);
			if (!currentPoint.Properties.IsLeftButtonPressed)
				this.StopDragging();
		}
	
		base.OnPointerMoved(e);
	}

	/// <summary>
	/// Invoked whenever the size changes.
	/// </summary>
	/// <param name="e">The event data for the event.</param>
	protected override void OnSizeChanged(SizeChangedEventArgs e)
	{
		// Forget any tracked position changes
		this.mousePositionTracker.Reset();
		
		base.OnSizeChanged(e);
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the title bar content.
	/// </summary>
	public HorizontalAlignment TitleBarContentHorizontalAlignment
	{
		get
		{
			return this.GetValue(TitleBarContentHorizontalAlignmentProperty);
		}
		set
		{
			this.SetValue(TitleBarContentHorizontalAlignmentProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets the vertical alignment of the title bar content.
	/// </summary>
	public VerticalAlignment TitleBarContentVerticalAlignment
	{
		get
		{
			return this.GetValue(TitleBarContentVerticalAlignmentProperty);
		}
		set
		{
			this.SetValue(TitleBarContentVerticalAlignmentProperty, value);
		}
	}

	/// <summary>
	/// Gets or sets the minimum title bar height.
	/// </summary>
	public double TitleBarMinHeight
	{
		get
		{
			return this.GetValue(TitleBarMinHeightProperty);
		}
		set
		{
			this.SetValue(TitleBarMinHeightProperty, value);
		}
	}
}
