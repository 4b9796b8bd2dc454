using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a decorator that draws a drop shadow around its bounds, whose size follows an elevation.
/// </summary>
/// <remarks>
/// The shadow falls outside the bounds: give the decorator a margin of <see cref="GetShadowThickness"/> to leave room for it.
/// </remarks>
public class ShadowChrome : Decorator
{
	/// <summary>
	/// The direction (in degrees, counterclockwise from the right) in which the shadow falls.
	/// </summary>
	private const double ShadowAngle = 270;

	/// <summary>
	/// Identifies the <see cref="Elevation"/> property.
	/// </summary>
	public static readonly StyledProperty<int> ElevationProperty =
		AvaloniaProperty.Register<ShadowChrome, int>(nameof(Elevation), 8);

	/// <summary>
	/// Identifies the <see cref="IsShadowEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsShadowEnabledProperty =
		AvaloniaProperty.Register<ShadowChrome, bool>(nameof(IsShadowEnabled), true);

	/// <summary>
	/// Identifies the <see cref="ShadowColor"/> property.
	/// </summary>
	public static readonly StyledProperty<Color> ShadowColorProperty =
		AvaloniaProperty.Register<ShadowChrome, Color>(nameof(ShadowColor), Colors.Black);

	/// <summary>
	/// Identifies the <see cref="ShadowOpacity"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ShadowOpacityProperty =
		AvaloniaProperty.Register<ShadowChrome, double>(nameof(ShadowOpacity), 0.4);

	static ShadowChrome()
	{
		AffectsRender<ShadowChrome>(ElevationProperty, IsShadowEnabledProperty, ShadowColorProperty, ShadowOpacityProperty);
	}

	/// <summary>
	/// Gets or sets the elevation, in pixels, that sets the spread and offset of the shadow.
	/// </summary>
	public int Elevation
	{
		get => this.GetValue(ElevationProperty);
		set => this.SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the shadow is drawn.
	/// </summary>
	public bool IsShadowEnabled
	{
		get => this.GetValue(IsShadowEnabledProperty);
		set => this.SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the color of the shadow.
	/// </summary>
	public Color ShadowColor
	{
		get => this.GetValue(ShadowColorProperty);
		set => this.SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the opacity of the shadow, from 0 to 1.
	/// </summary>
	public double ShadowOpacity
	{
		get => this.GetValue(ShadowOpacityProperty);
		set => this.SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Returns the room a shadow of an elevation takes on each side of the shadowed area.
	/// </summary>
	/// <param name="angle">The direction (in degrees, counterclockwise from the right) in which the shadow falls; 270 is down.</param>
	/// <param name="elevation">The elevation.</param>
	/// <returns>The thickness the shadow takes outside the shadowed area.</returns>
	public static Thickness GetShadowThickness(double angle, int elevation)
	{
		var offset = GetShadowOffset(angle, elevation);
		double blur = Math.Max(0, elevation);
		return new Thickness(
			Math.Max(0, blur - offset.X),
			Math.Max(0, blur - offset.Y),
			Math.Max(0, blur + offset.X),
			Math.Max(0, blur + offset.Y));
	}

	/// <inheritdoc/>
	public override void Render(DrawingContext context)
	{
		var elevation = this.Elevation;
		if (this.IsShadowEnabled && (elevation > 0) && (this.ShadowOpacity > 0))
		{
			var offset = GetShadowOffset(ShadowAngle, elevation);
			var color = this.ShadowColor;
			var shadow = new BoxShadow
			{
				OffsetX = offset.X,
				OffsetY = offset.Y,
				Blur = elevation,
				Color = Color.FromArgb((byte)Math.Round(color.A * Math.Min(1, this.ShadowOpacity)), color.R, color.G, color.B),
			};
			context.DrawRectangle(null, null, new RoundedRect(new Rect(this.Bounds.Size)), new BoxShadows(shadow));
		}

		base.Render(context);
	}

	/// <summary>
	/// Returns the offset of the shadow of an elevation from the shadowed area (a quarter of the elevation, in the direction of the angle).
	/// </summary>
	private static Vector GetShadowOffset(double angle, int elevation)
	{
		var distance = Math.Max(0, elevation) / 4.0;
		var radians = angle * Math.PI / 180;
		return new Vector(Math.Round(Math.Cos(radians) * distance, 2), Math.Round(-Math.Sin(radians) * distance, 2));
	}
}
