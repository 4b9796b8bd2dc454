namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Identifies theme resources that controls look up in code.
/// </summary>
public enum ThemeResourceKind
{
	/// <summary>Whether the pointer press that dismisses a menu flyout also reaches the element under it (<c>bool</c>).</summary>
	MenuFlyoutOverlayDismissEventPassThrough,

	/// <summary>The height arranged for a separator in a menu gallery (<c>double</c>).</summary>
	MenuGallerySeparatorArrangeHeight,

	/// <summary>The brush of a separator line in a menu gallery (<see cref="global::Avalonia.Media.IBrush"/>).</summary>
	MenuGallerySeparatorLineBrush,

	/// <summary>The thickness of a scroll bar (<c>double</c>).</summary>
	ScrollBarThickness,
}
