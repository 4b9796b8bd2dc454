using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Hosts the content of a popup with a resize grip that resizes the <see cref="DragResizableControl"/> within it.
/// </summary>
[TemplatePart("PART_ResizeGrip", typeof(Thumb))]
[PseudoClasses(":resizable")]
public class ResizablePopupContentHost : ContentControl
{
	private IDragResizableControl? dragResizableControl;
	private Thumb? resizeGrip;

	/// <summary>
	/// Identifies the <see cref="RequestedMinWidth"/> property.
	/// </summary>
	public static readonly StyledProperty<double> RequestedMinWidthProperty =
		AvaloniaProperty.Register<ResizablePopupContentHost, double>(nameof(RequestedMinWidth));

	static ResizablePopupContentHost()
	{
		AffectsMeasure<ResizablePopupContentHost>(RequestedMinWidthProperty);
	}

	/// <summary>
	/// Gets or sets the control the resize grip resizes, or <c>null</c> to show no grip.
	/// </summary>
	public IDragResizableControl? DragResizableControl
	{
		get => this.dragResizableControl;
		set
		{
			this.dragResizableControl = value;
			this.PseudoClasses.Set(":resizable", value is not null);
		}
	}

	/// <summary>
	/// Gets or sets the width the popup content takes at least.
	/// </summary>
	public double RequestedMinWidth
	{
		get => this.GetValue(RequestedMinWidthProperty);
		set => this.SetValue(RequestedMinWidthProperty, value);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		var desiredSize = base.MeasureOverride(availableSize);
		return desiredSize.WithWidth(Math.Max(desiredSize.Width, Math.Min(this.RequestedMinWidth, availableSize.Width)));
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		if (this.resizeGrip is not null)
			this.resizeGrip.DragDelta -= this.OnResizeGripDragDelta;

		this.resizeGrip = e.NameScope.Find<Thumb>("PART_ResizeGrip");

		if (this.resizeGrip is not null)
			this.resizeGrip.DragDelta += this.OnResizeGripDragDelta;
	}

	private void OnResizeGripDragDelta(object? sender, VectorEventArgs e)
		=> this.DragResizableControl?.ApplyDragResizeDelta(e.Vector.X, e.Vector.Y);
}
