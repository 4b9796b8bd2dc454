namespace QuaneniaSoftware.UI.Avalonia.Controls;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Input;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using QuaneniaSoftware.Internal;

/// <summary>
/// Represents a splitter between two docked elements; dragging it resizes them.
/// </summary>
public abstract class Splitter : TemplatedControl, IOrientedElement
{
	private SplitterDragHandlerBase? dragHandler;
	private Point lastDragPosition;

	/// <summary>Identifies the <see cref="CanVisuallyTranslate"/> property.</summary>
	public static readonly StyledProperty<bool> CanVisuallyTranslateProperty = AvaloniaProperty.Register<Splitter, bool>(nameof(CanVisuallyTranslate), true);
	/// <summary>Identifies the <see cref="IsHighlighted"/> property.</summary>
	public static readonly StyledProperty<bool> IsHighlightedProperty = AvaloniaProperty.Register<Splitter, bool>(nameof(IsHighlighted));
	/// <summary>Identifies the <see cref="Orientation"/> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<Splitter, Orientation>(nameof(Orientation), Orientation.Horizontal);
	/// <summary>Identifies the <see cref="TranslationOffset"/> property.</summary>
	public static readonly StyledProperty<double> TranslationOffsetProperty = AvaloniaProperty.Register<Splitter, double>(nameof(TranslationOffset));

	/// <summary>
	/// Initializes a new instance of the <see cref="Splitter"/> class.
	/// </summary>
	protected Splitter()
	{
		this.UpdateOrientationPseudoClasses();
	}

	/// <summary>
	/// Gets or sets a value indicating whether <see cref="TranslationOffset"/> moves the splitter on screen.
	/// </summary>
	public bool CanVisuallyTranslate
	{
		get => this.GetValue(CanVisuallyTranslateProperty);
		set => this.SetValue(CanVisuallyTranslateProperty, value);
	}

	/// <summary>
	/// Gets or sets the element before the splitter.
	/// </summary>
	public Control? ElementBefore { get; set; }

	/// <summary>
	/// Gets or sets the element after the splitter.
	/// </summary>
	public Control? ElementAfter { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the splitter is highlighted, as while a preview of it is dragged.
	/// </summary>
	public bool IsHighlighted
	{
		get => this.GetValue(IsHighlightedProperty);
		set => this.SetValue(IsHighlightedProperty, value);
	}

	/// <summary>
	/// Gets or sets the orientation of the elements the splitter sits between: <c>Horizontal</c> for elements side by side.
	/// </summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the offset the splitter is dragged by, along its orientation.
	/// </summary>
	public double TranslationOffset
	{
		get => this.GetValue(TranslationOffsetProperty);
		set => this.SetValue(TranslationOffsetProperty, value);
	}

	/// <summary>
	/// Returns the bounds of the splitter in the element that hosts it.
	/// </summary>
	/// <returns>The bounds.</returns>
	public Rect GetBounds() => this.Bounds;

	/// <summary>
	/// Creates the object that resizes the elements while the splitter is dragged.
	/// </summary>
	/// <returns>The drag handler, or <c>null</c> when the splitter cannot be dragged now.</returns>
	private protected abstract SplitterDragHandlerBase? CreateDragHandler();

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);

		if (e.Handled || (this.dragHandler != null) || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		var handler = this.CreateDragHandler();
		if (handler == null)
			return;

		this.dragHandler = handler;
		this.lastDragPosition = e.GetPosition(handler.GetHostElement());
		e.Pointer.Capture(this);
		handler.BeginDrag(this.lastDragPosition);
		e.Handled = true;
	}

	/// <inheritdoc/>
	protected override void OnPointerMoved(PointerEventArgs e)
	{
		base.OnPointerMoved(e);

		if (this.dragHandler is { } handler)
		{
			this.lastDragPosition = e.GetPosition(handler.GetHostElement());
			handler.ApplyDragDelta(this.lastDragPosition);
			e.Handled = true;
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		base.OnPointerReleased(e);

		if (this.dragHandler is { } handler)
		{
			this.dragHandler = null;
			handler.EndDrag(e.GetPosition(handler.GetHostElement()));
			e.Pointer.Capture(null);
			e.Handled = true;
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
	{
		base.OnPointerCaptureLost(e);

		// The drag ends where it was last seen
		if (this.dragHandler is { } handler)
		{
			this.dragHandler = null;
			handler.EndDrag(this.lastDragPosition);
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == IsHighlightedProperty)
		{
			this.PseudoClasses.Set(":highlighted", change.GetNewValue<bool>());
		}
		else if (change.Property == OrientationProperty)
		{
			this.UpdateOrientationPseudoClasses();
		}
		else if ((change.Property == TranslationOffsetProperty) || (change.Property == CanVisuallyTranslateProperty))
		{
			var offset = this.CanVisuallyTranslate ? this.TranslationOffset : 0.0;
			this.RenderTransform = (offset == 0.0) ? null
				: (this.Orientation == Orientation.Horizontal) ? new TranslateTransform(offset, 0) : new TranslateTransform(0, offset);
		}
	}

	private void UpdateOrientationPseudoClasses()
	{
		this.PseudoClasses.Set(":horizontal", this.Orientation == Orientation.Horizontal);
		this.PseudoClasses.Set(":vertical", this.Orientation == Orientation.Vertical);
	}
}
