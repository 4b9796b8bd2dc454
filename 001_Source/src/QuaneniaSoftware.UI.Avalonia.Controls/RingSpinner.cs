
#nullable enable

using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A control that presents a ring-shaped spinner with options for how it is displayed.
/// </summary>
[PseudoClasses(":stopped", ":clockwise")]
public class RingSpinner : TemplatedControl {
	private double radius;

	/// <summary>
	/// Identifies the <see cref="IsSpinning"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsSpinningProperty = AvaloniaProperty.Register<RingSpinner, bool>(
		nameof(RingSpinner.IsSpinning),
		defaultValue: false);

	/// <summary>
	/// Identifies the <see cref="LineCap"/> property.
	/// </summary>
	public static readonly StyledProperty<PenLineCap> LineCapProperty = AvaloniaProperty.Register<RingSpinner, PenLineCap>(
		nameof(RingSpinner.LineCap),
		defaultValue: PenLineCap.Round);

	/// <summary>
	/// Identifies the <see cref="LineThickness"/> property.
	/// </summary>
	public static readonly StyledProperty<double> LineThicknessProperty = AvaloniaProperty.Register<RingSpinner, double>(
		nameof(RingSpinner.LineThickness),
		defaultValue: 2.0);

	/// <summary>
	/// Identifies the <see cref="Radius"/> property.
	/// </summary>
	public static readonly DirectProperty<RingSpinner, double> RadiusProperty =
		AvaloniaProperty.RegisterDirect<RingSpinner, double>(
			nameof(RingSpinner.Radius),
			getter: (x) => x.Radius);

	/// <summary>
	/// Occurs during static constructor execution.
	/// </summary>
	static RingSpinner() {
		RingSpinner.IsSpinningProperty.Changed.AddClassHandler<RingSpinner>((x, e) => x.OnIsSpinningChanged());
	}

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public RingSpinner() {
		QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);

		// A default value raises no change notification, so :stopped is set here for the initial
		// non-spinning state.
		this.UpdatePseudoClasses();
	}

	/// <summary>
	/// Called when the <see cref="IsSpinning"/> property has changed.
	/// </summary>
	private void OnIsSpinningChanged() => this.UpdatePseudoClasses();

	/// <summary>
	/// Updates the pseudo classes for the control.
	/// </summary>
	private void UpdatePseudoClasses() {
		var isSpinning = this.IsSpinning;
		// The two pseudo-classes are always opposite, so exactly one of them is set.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":stopped", !isSpinning);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":clockwise", isSpinning);
	}

	/// <summary>
	/// Returns the (non-clipped) size that is required by the control.
	/// </summary>
	/// <param name="finalSize">The Size the control should use to arrange its child elements.</param>
	/// <returns>The actual size (which could be larger than the available size).</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		var result = base.ArrangeOverride(finalSize);

		var padding = this.Padding;
		// Half the smaller padded dimension, each floored at 0. For example, 100 by 60 with
		// padding 10 all round gives min(80, 40) / 2 = 20.
		this.Radius = Math.Min(
			Math.Max(0, finalSize.Width - padding.Left - padding.Right),
			Math.Max(0, finalSize.Height - padding.Top - padding.Bottom)
		) / 2;

		return result;
	}

	/// <summary>
	/// Gets or sets a property indicating if the control is spinning.
	/// </summary>
	public bool IsSpinning {
		get => this.GetValue(RingSpinner.IsSpinningProperty);
		set => this.SetValue(RingSpinner.IsSpinningProperty, value);
	}

	/// <summary>
	/// Gets or sets a value that indicates the shape that is used to cap the ends of the line.
	/// </summary>
	public PenLineCap LineCap {
		get => this.GetValue(RingSpinner.LineCapProperty);
		set => this.SetValue(RingSpinner.LineCapProperty, value);
	}

	/// <summary>
	/// Gets or sets the thickness of the line.
	/// </summary>
	public double LineThickness {
		get => this.GetValue(RingSpinner.LineThicknessProperty);
		set => this.SetValue(RingSpinner.LineThicknessProperty, value);
	}

	/// <summary>
	/// Measures the control using the specified available size.
	/// </summary>
	/// <param name="availableSize">The available size that the parent can give to the child.</param>
	/// <returns>
	/// The size that the control determines it needs during layout, based on its calculations of child's size.
	/// </returns>
	protected override Size MeasureOverride(Size availableSize) {
		// The base measurement is discarded, and the spinner always asks for a square.
		_ = base.MeasureOverride(availableSize);

		var size = 16.0;

		// A finite width always wins, even when the height is smaller, so an available size of 100
		// by 40 asks for 100 by 100. The height is used only when the width is unconstrained, and
		// 16 only when both are.
		if (double.IsPositiveInfinity(availableSize.Width)) {
			if (!double.IsPositiveInfinity(availableSize.Height))
				size = availableSize.Height;
		}
		else {
			size = availableSize.Width;
		}

		return new Size(size, size);
	}

	/// <summary>
	/// Gets the radius of the control based on its size and padding.
	/// </summary>
	public double Radius {
		get => this.radius;
		// The setter is private because the radius is derived only in ArrangeOverride. SetAndRaise
		// notifies only when the value changes.
		private set => this.SetAndRaise(RingSpinner.RadiusProperty, ref this.radius, value);
	}
}
