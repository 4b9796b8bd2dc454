using System;
using System.ComponentModel;
using QuaneniaSoftware.Internal;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Draws the chrome of an <see cref="AdvancedTabItem"/>: its background, tinted and flashing as the tab says, and its border,
/// straight on the side of the content, rounded and slanted on the outer side.
/// </summary>
[ToolboxItem(false)]
public class TabItemBorder : Decorator
{
	private IBrush? fillBrush;

	/// <summary>
	/// Identifies the <see cref="Background"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> BackgroundProperty =
		Border.BackgroundProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="BorderBrush"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> BorderBrushProperty =
		Border.BorderBrushProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="BorderThickness"/> property.
	/// </summary>
	public static readonly StyledProperty<Thickness> BorderThicknessProperty =
		Border.BorderThicknessProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="CornerRadius"/> property.
	/// </summary>
	public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
		Border.CornerRadiusProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="FarSlantExtent"/> property.
	/// </summary>
	public static readonly StyledProperty<double> FarSlantExtentProperty =
		AdvancedTabItem.FarSlantExtentProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="FlashColor"/> property.
	/// </summary>
	public static readonly StyledProperty<Color> FlashColorProperty =
		AdvancedTabItem.FlashColorProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="FlashOpacity"/> property.
	/// </summary>
	public static readonly StyledProperty<double> FlashOpacityProperty =
		AvaloniaProperty.Register<TabItemBorder, double>(nameof(FlashOpacity));

	/// <summary>
	/// Identifies the <see cref="NearSlantExtent"/> property.
	/// </summary>
	public static readonly StyledProperty<double> NearSlantExtentProperty =
		AdvancedTabItem.NearSlantExtentProperty.AddOwner<TabItemBorder>();

	/// <summary>
	/// Identifies the <see cref="TabStripPlacement"/> property.
	/// </summary>
	public static readonly StyledProperty<Dock> TabStripPlacementProperty =
		AvaloniaProperty.Register<TabItemBorder, Dock>(nameof(TabStripPlacement), Dock.Top);

	/// <summary>
	/// Identifies the <see cref="TintColor"/> property.
	/// </summary>
	public static readonly StyledProperty<Color> TintColorProperty =
		AdvancedTabItem.TintColorProperty.AddOwner<TabItemBorder>();

	static TabItemBorder()
	{
		AffectsMeasure<TabItemBorder>(BorderThicknessProperty);
		AffectsRender<TabItemBorder>(BackgroundProperty, BorderBrushProperty, BorderThicknessProperty, CornerRadiusProperty, FarSlantExtentProperty,
			FlashColorProperty, FlashOpacityProperty, NearSlantExtentProperty, TabStripPlacementProperty, TintColorProperty);
	}

	/// <summary>
	/// Gets or sets the brush that fills the tab.
	/// </summary>
	public IBrush? Background
	{
		get => this.GetValue(BackgroundProperty);
		set => this.SetValue(BackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the brush of the tab's border.
	/// </summary>
	public IBrush? BorderBrush
	{
		get => this.GetValue(BorderBrushProperty);
		set => this.SetValue(BorderBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the thickness of the tab's border; the line is drawn as thick as its largest side.
	/// </summary>
	public Thickness BorderThickness
	{
		get => this.GetValue(BorderThicknessProperty);
		set => this.SetValue(BorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets the radii of the tab's corners.
	/// </summary>
	public CornerRadius CornerRadius
	{
		get => this.GetValue(CornerRadiusProperty);
		set => this.SetValue(CornerRadiusProperty, value);
	}

	/// <summary>
	/// Gets or sets how far the outer edge is cut back at the far end of the tab.
	/// </summary>
	public double FarSlantExtent
	{
		get => this.GetValue(FarSlantExtentProperty);
		set => this.SetValue(FarSlantExtentProperty, value);
	}

	/// <summary>
	/// Gets or sets the color laid over the tab while it flashes.
	/// </summary>
	public Color FlashColor
	{
		get => this.GetValue(FlashColorProperty);
		set => this.SetValue(FlashColorProperty, value);
	}

	/// <summary>
	/// Gets or sets how strongly the <see cref="FlashColor"/> is laid over the tab; the theme animates it while the tab flashes.
	/// </summary>
	public double FlashOpacity
	{
		get => this.GetValue(FlashOpacityProperty);
		set => this.SetValue(FlashOpacityProperty, value);
	}

	/// <summary>
	/// Gets or sets how far the outer edge is cut back at the near end of the tab.
	/// </summary>
	public double NearSlantExtent
	{
		get => this.GetValue(NearSlantExtentProperty);
		set => this.SetValue(NearSlantExtentProperty, value);
	}

	/// <summary>
	/// Gets or sets the side of the content the tab strip is placed on, which the straight edge of the tab faces.
	/// </summary>
	public Dock TabStripPlacement
	{
		get => this.GetValue(TabStripPlacementProperty);
		set => this.SetValue(TabStripPlacementProperty, value);
	}

	/// <summary>
	/// Gets or sets the color the background is tinted with.
	/// </summary>
	public Color TintColor
	{
		get => this.GetValue(TintColorProperty);
		set => this.SetValue(TintColorProperty, value);
	}

	/// <inheritdoc/>
	public override void Render(DrawingContext context)
	{
		var background = this.Background;
		var borderBrush = this.BorderBrush;
		var thickness = this.BorderThickness;
		var penThickness = (borderBrush is not null) ? Math.Max(Math.Max(thickness.Left, thickness.Right), Math.Max(thickness.Top, thickness.Bottom)) : 0d;
		var flashOpacity = this.FlashOpacity;
		if ((background is null) && (penThickness <= 0) && (flashOpacity <= 0))
			return;

		if (this.CreateGeometry(new Rect(this.Bounds.Size).Deflate(penThickness / 2)) is not { } geometry)
			return;

		if (background is not null)
		{
			this.fillBrush ??= (this.TintColor != Colors.Transparent) ? GradientBrushHelper.TintBrush(background, this.TintColor, true) : background;
			context.DrawGeometry(this.fillBrush, null, geometry);
		}
		if (flashOpacity > 0)
			context.DrawGeometry(new ImmutableSolidColorBrush(this.FlashColor, flashOpacity), null, geometry);
		if (penThickness > 0)
			context.DrawGeometry(null, new Pen(borderBrush, penThickness), geometry);
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize)
	{
		this.Child?.Arrange(new Rect(finalSize).Deflate(this.BorderThickness + this.Padding));
		return finalSize;
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		var inset = this.BorderThickness + this.Padding;
		if (this.Child is not { } child)
			return new Size(inset.Left + inset.Right, inset.Top + inset.Bottom);

		child.Measure(availableSize.Deflate(inset));
		return child.DesiredSize.Inflate(inset);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if ((change.Property == BackgroundProperty) || (change.Property == TintColorProperty))
			this.fillBrush = null;
	}

	private static double Distance(Point a, Point b)
		=> Math.Sqrt(((b.X - a.X) * (b.X - a.X)) + ((b.Y - a.Y) * (b.Y - a.Y)));

	private static Point MoveTowards(Point from, Point to, double distance)
	{
		var length = Distance(from, to);
		return (length <= 0) ? from : from + ((to - from) * (distance / length));
	}

	/// <summary>
	/// Creates the outline of the tab: straight along the content, with the outer edge cut back by the slants.
	/// </summary>
	/// <param name="rect">The bounds of the outline.</param>
	/// <returns>The outline, or <c>null</c> when the bounds are empty.</returns>
	private StreamGeometry? CreateGeometry(Rect rect)
	{
		if ((rect.Width <= 0) || (rect.Height <= 0))
			return null;

		// Strip coordinates: u runs along the strip, v from the outer edge (0) to the edge at the content
		var placement = this.TabStripPlacement;
		var isVertical = placement is Dock.Left or Dock.Right;
		var length = isVertical ? rect.Height : rect.Width;
		var depth = isVertical ? rect.Width : rect.Height;
		var near = Math.Max(0, Math.Min(this.NearSlantExtent, length / 2));
		var far = Math.Max(0, Math.Min(this.FarSlantExtent, length / 2));

		Point ToPoint(double u, double v) => placement switch
		{
			Dock.Left => new Point(rect.X + v, rect.Y + u),
			Dock.Right => new Point(rect.Right - v, rect.Y + u),
			Dock.Bottom => new Point(rect.X + u, rect.Bottom - v),
			_ => new Point(rect.X + u, rect.Y + v),
		};

		// Corners in order: content near, outer near, outer far, content far
		var r = this.CornerRadius;
		var radii = placement switch
		{
			Dock.Left => new[] { r.TopRight, r.TopLeft, r.BottomLeft, r.BottomRight },
			Dock.Right => new[] { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft },
			Dock.Bottom => new[] { r.TopLeft, r.BottomLeft, r.BottomRight, r.TopRight },
			_ => new[] { r.BottomLeft, r.TopLeft, r.TopRight, r.BottomRight },
		};
		var points = new[] { ToPoint(0, depth), ToPoint(near, 0), ToPoint(length - far, 0), ToPoint(length, depth) };

		var geometry = new StreamGeometry();
		using (var ctx = geometry.Open())
		{
			for (var i = 0; i < points.Length; i++)
			{
				var point = points[i];
				var previous = points[(i + points.Length - 1) % points.Length];
				var next = points[(i + 1) % points.Length];
				var radius = Math.Min(radii[i], Math.Min(Distance(point, previous), Distance(point, next)) / 2);
				var start = MoveTowards(point, previous, radius);
				if (i == 0)
					ctx.BeginFigure(start, true);
				else
					ctx.LineTo(start);
				if (radius > 0)
					ctx.QuadraticBezierTo(point, MoveTowards(point, next, radius));
			}
			ctx.EndFigure(true);
		}
		return geometry;
	}
}
