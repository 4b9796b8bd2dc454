/*
 * Holds placement-adjusted values for the tab control's template: border thickness, highlight
 * thickness, padding and a corner radius. The owner control binds the rotated values to its own
 * properties and sets the two square-corner flags from its tab layout. The corner radius is
 * coerced so that the content corners next to the first and last tabs, and both corners of any
 * side that carries a highlight, become square. Any change to a flag or to the highlight thickness
 * re-runs that coercion.
 */
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

partial class AdvancedTabControl {

	/// <summary>The <see cref="AdvancedTabControl"/> template settings object.</summary>
	public class AdvancedTabControlTemplateSettings : AvaloniaObject {
		/// <summary>
		/// Internal flags set by the owner control; they feed only the corner radius coercion.
		/// </summary>
		internal static readonly StyledProperty<bool> requiresFarTabSquareCornerProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, bool>(nameof(RequiresFarTabSquareCorner), false);
		internal static readonly StyledProperty<bool> requiresNearTabSquareCornerProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, bool>(nameof(RequiresNearTabSquareCorner), false);
		
		/// <summary>Identifies the <see cref="RotatedBorderThickness"/> styled property.</summary>
		public static readonly StyledProperty<Thickness> RotatedBorderThicknessProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedBorderThickness));

		/// <summary>Identifies the <see cref="RotatedCornerRadius"/> styled property.</summary>
		public static readonly StyledProperty<CornerRadius> RotatedCornerRadiusProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, CornerRadius>(nameof(RotatedCornerRadius), coerce: (obj, e) => {
			// Values set on any other object type are returned unchanged.
			if (obj is not AdvancedTabControlTemplateSettings templateSettings) return e;
				
			// Maps the near and far tab ends to corners by placement: Left squares TopLeft and
			// BottomLeft, Right squares TopRight and BottomRight, Top squares TopLeft and
			// TopRight, and any other placement, Bottom included, squares BottomLeft and
			// BottomRight.
			switch (templateSettings.TabControlReference.TabStripPlacement) {
				case Dock.Left:
					if (templateSettings.RequiresNearTabSquareCorner) e = new CornerRadius(0, e.TopRight, e.BottomRight, e.BottomLeft);
					if (templateSettings.RequiresFarTabSquareCorner) e = new CornerRadius(e.TopLeft, e.TopRight, e.BottomRight, 0);
					break;
				
				case Dock.Right:
					if (templateSettings.RequiresNearTabSquareCorner) e = new CornerRadius(e.TopLeft, 0, e.BottomRight, e.BottomLeft);
					if (templateSettings.RequiresFarTabSquareCorner) e = new CornerRadius(e.TopLeft, e.TopRight, 0, e.BottomLeft);
					break;
				
				case Dock.Top:
					if (templateSettings.RequiresNearTabSquareCorner) e = new CornerRadius(0, e.TopRight, e.BottomRight, e.BottomLeft);
					if (templateSettings.RequiresFarTabSquareCorner) e = new CornerRadius(e.TopLeft, 0, e.BottomRight, e.BottomLeft);
					break;
				
				default:
					if (templateSettings.RequiresNearTabSquareCorner) e = new CornerRadius(e.TopLeft, e.TopRight, e.BottomRight, 0);
					if (templateSettings.RequiresFarTabSquareCorner) e = new CornerRadius(e.TopLeft, e.TopRight, 0, e.BottomLeft);
					break;
			}

			// Applied after the placement rules: each side with a highlight thickness above zero
			// squares both of its corners. Example: radius 4 on every corner, placement Top, near
			// flag set and highlight Top 1 gives (0, 0, 4, 4).
			var result = templateSettings.RotatedHighlightThickness;
			if (result.Left > 0) e = new CornerRadius(0, e.TopRight, e.BottomRight, 0);
			if (result.Top > 0) e = new CornerRadius(0, 0, e.BottomRight, e.BottomLeft);
			if (result.Right > 0) e = new CornerRadius(e.TopLeft, 0, 0, e.BottomLeft);
			if (result.Bottom > 0) e = new CornerRadius(e.TopLeft, e.TopRight, 0, 0);

			return e;
		});

		/// <summary>Identifies the <see cref="RotatedHighlightThickness"/> styled property.</summary>
		public static readonly StyledProperty<Thickness> RotatedHighlightThicknessProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedHighlightThickness));

		/// <summary>Identifies the <see cref="RotatedPadding"/> styled property.</summary>
		public static readonly StyledProperty<Thickness> RotatedPaddingProperty = AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedPadding));
		
		/// <summary>
		/// Set by the constructor before any coercion can read it.
		/// </summary>
		private AdvancedTabControl _tabControlReference = null!;
		
		/// <summary>
		/// Coercion runs only when the radius itself is set or CoerceValue is called, so each of
		/// the three inputs re-coerces it when it changes.
		/// </summary>
		static AdvancedTabControlTemplateSettings() {
			
			// Add class handlers
			requiresFarTabSquareCornerProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, _) => x.CoerceValue(RotatedCornerRadiusProperty));
			requiresNearTabSquareCornerProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, _) => x.CoerceValue(RotatedCornerRadiusProperty));
			RotatedHighlightThicknessProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, _) => x.CoerceValue(RotatedCornerRadiusProperty));
		}
		
		/// <summary>Initializes a new instance of the <see cref="AdvancedTabControlTemplateSettings"/> type.</summary>
		internal AdvancedTabControlTemplateSettings(AdvancedTabControl tabControl) => TabControlReference = tabControl;

		/// <summary>Gets or sets whether the content corner next to the last tab should not be rounded.</summary>
		internal bool RequiresFarTabSquareCorner {
			get => GetValue(requiresFarTabSquareCornerProperty);
			set => SetValue(requiresFarTabSquareCornerProperty, value);
		}
		
		/// <summary>Gets or sets whether the content corner next to the first tab should not be rounded.</summary>
		internal bool RequiresNearTabSquareCorner {
			get => GetValue(requiresNearTabSquareCornerProperty);
			set => SetValue(requiresNearTabSquareCornerProperty, value);
		}
		
		private AdvancedTabControl TabControlReference {
			get => _tabControlReference;
			set => _tabControlReference = value;
		}
		
		/// <summary>Gets or sets the thickness of the rotated border.</summary>
		public Thickness RotatedBorderThickness {
			get => GetValue(RotatedBorderThicknessProperty);
			set => SetValue(RotatedBorderThicknessProperty, value);
		}

		/// <summary>Gets or sets the rotated corner radius.</summary>
		public CornerRadius RotatedCornerRadius {
			get => GetValue(RotatedCornerRadiusProperty);
			set => SetValue(RotatedCornerRadiusProperty, value);
		}

		/// <summary>Gets or sets the rotated tab highlight thickness.</summary>
		public Thickness RotatedHighlightThickness {
			get => GetValue(RotatedHighlightThicknessProperty);
			set => SetValue(RotatedHighlightThicknessProperty, value);
		}

		/// <summary>Gets or sets the rotated padding.</summary>
		public Thickness RotatedPadding {
			get => GetValue(RotatedPaddingProperty);
			set => SetValue(RotatedPaddingProperty, value);
		}
	}
}
