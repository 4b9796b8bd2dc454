#region Imports

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;

#endregion

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>
	/// Represents a panel that keeps the size requested for a resizable menu gallery.
	/// </summary>
	[ToolboxItem(false)]
	public class BarMenuGalleryResizablePanel : Panel {

		#region Fields

		private double minimumMeasureWidth;
		private Size? requestedSize;
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the minimum measure width.
		/// </summary>
		/// <value>
		/// The minimum measure width.
		/// </value>
		internal double MinimumMeasureWidth {
			get => this.minimumMeasureWidth;
			set {
				if (this.minimumMeasureWidth == value)
					return;
				this.minimumMeasureWidth = value;
				return;
			}
		}

		/// <summary>
		/// Gets the gallery.
		/// </summary>
		/// <value>
		/// The gallery.
		/// </value>
		private BarMenuGallery? Gallery {
            get => this.TemplatedParent as BarMenuGallery;
        }

		/// <summary>
		/// Gets or sets the requested size.
		/// </summary>
		/// <value>
		/// The requested size.
		/// </value>
		internal Size? RequestedSize {
			get => this.requestedSize;
			set => this.requestedSize = value;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Clears out the requested size.
		/// </summary>
		internal void ResetRequestedSize() {
			// Dropping the request and the minimum width, then invalidating, lets the panel size
			// to its children again.
			this.RequestedSize = null;
			this.MinimumMeasureWidth = 0;
			this.InvalidateMeasure();
		}

		/// <summary>
		/// Gets the minimum height used when measuring with a requested size.
		/// </summary>
		/// <returns>The minimum measure height.</returns>
		private double GetMinimumMeasureHeight() {
			// The minimum starts at two separator arrange heights (40 with the default of 20) and
			// grows to fit the first container, plus 26 when the gallery is categorizing. It only
			// grows when that container exists and is visible.
			var minimumHeight = 2 * this.GetGallerySeparatorArrangeHeight();
			var gallery = this.Gallery;
			var firstContainer = gallery?.ContainerFromIndex(0);
			if ((firstContainer != null) && firstContainer.IsVisible)
				minimumHeight = Math.Max(minimumHeight, (gallery!.IsCategorizing ? 26 : 0) + firstContainer.Bounds.Height);
			return minimumHeight;
		}

		/// <summary>
		/// Gets gallery separator arrange height.
		/// </summary>
		/// <returns>The gallery separator arrange height.</returns>
		private double GetGallerySeparatorArrangeHeight() {
			if (this.TryGetResource(ThemeResourceKind.MenuGallerySeparatorArrangeHeight.ToResourceKey(), out object? value)) {
				if (value is double)
					return (double)value;
			}
			// Used when the theme resource is missing or is not a double.
			return 20;
		}

		/// <summary>
		/// When implemented in a derived class, returns class-specific arrangement behavior.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize) {
			foreach (var child in this.Children.Where(e => e.IsVisible))
				child.Arrange(new Rect(new Point(), finalSize));

			var requestedSize = this.RequestedSize;
			// A pending request is replaced by the arranged size, so the next measure keeps the
			// size the panel actually got. A null request stays null, so a panel with no request
			// is never pinned.
			if (requestedSize != null)
				this.RequestedSize = finalSize;

            return finalSize;
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific layout behavior.
        /// </summary>
        /// <param name="constraint">An upper limit that should not be exceeded.</param>
        /// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		protected override Size MeasureOverride(Size constraint) {
			double desiredWidth = 0;
			double desiredHeight = 0;

			var requestedSize = this.RequestedSize;
			// With a requested size, children are measured inside it, but never below the minimum
			// width or minimum height. For example, a constraint of 400x300, a request of 150x40,
			// a minimum width of 180 and a minimum height of 50 give children 180x50.
			if (requestedSize != null) {
				constraint = new Size(
					Math.Min(constraint.Width, Math.Max(this.MinimumMeasureWidth, requestedSize.Value.Width)),
					Math.Min(constraint.Height, Math.Max(this.GetMinimumMeasureHeight(), requestedSize.Value.Height))
				);
			}
			
			foreach (var child in this.Children.Where(e => e.IsVisible)) {
				child.Measure(constraint);
				// Child sizes are rounded half away from zero, so 10.5 counts as 11.
				desiredWidth = Math.Max(desiredWidth, Math.Round(child.DesiredSize.Width, MidpointRounding.AwayFromZero));
				desiredHeight = Math.Max(desiredHeight, Math.Round(child.DesiredSize.Height, MidpointRounding.AwayFromZero));
			}

			// The result is never smaller than the requested size, then capped by any finite
			// constraint.
			requestedSize = this.RequestedSize;
			if (requestedSize != null) {
				desiredWidth = Math.Max(desiredWidth, requestedSize.Value.Width);
				desiredHeight = Math.Max(desiredHeight, requestedSize.Value.Height);
			}

			if (!Double.IsPositiveInfinity(constraint.Width))
				desiredWidth = Math.Min(constraint.Width, desiredWidth);
			if (!Double.IsPositiveInfinity(constraint.Height))
				desiredHeight = Math.Min(constraint.Height, desiredHeight);
			
			return new Size(desiredWidth, desiredHeight);
        }
		#endregion

	}

}
