using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;
using System;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>Represents the items presenter panel for a <see cref="RibbonTabItem" />.</summary>
	[ToolboxItem(false)]
	public class RibbonTabItemPanel : AnimatedPanelBase {
		#region Properties

		private RibbonTabItem Owner => this.TemplatedParent as RibbonTabItem;

		#endregion

		#region Methods

		/// <summary>
		/// Arranges the content of a <see cref="RibbonTabItemPanel"/> element.
		/// </summary>
		/// <param name="finalSize">The size that this <see cref="RibbonTabItemPanel"/> object should use to arrange its child elements.</param>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize) {
			double offset = 0;

			var scrollableOverflowPresenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();

			foreach (var child in this.Children) {
				if (!child.IsVisible)
					continue;

				var measuredBounds = child.DesiredSize;
				// Children span the full arranged height, and their position changes may be
				// animated.
				this.ArrangeChildWithAnimation(child, new Rect(offset, 0, measuredBounds.Width, finalSize.Height), false);
				offset += measuredBounds.Width;
			}

			if (scrollableOverflowPresenter != null)
				scrollableOverflowPresenter.ChildExtent = offset;

			return finalSize;
		}

		/// <summary>
		/// Measures the child elements of a <see cref="RibbonTabItemPanel"/> object using the specified size.
		/// </summary>
		/// <param name="availableSize">The available size to use to measure the child elements.</param>
		/// <returns>The size requested by the <see cref="RibbonTabItemPanel"/>.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			var desiredSize = default(Size);

			var owner = this.Owner;
			// Holds null when there is no owner, so losing or gaining an owner also counts as a
			// visibility change below.
			bool? wasOverflowButtonVisible = owner != null ? owner.IsOverflowButtonVisible : (bool?)null;

			// A second pass runs at most once, and only when the first pass toggled the overflow
			// button.
			for (int pass = 0; pass < 2; pass++) {
				// Variant sizing applies only once loaded; before that the base measure gives a
				// minimal size, and OnLoaded triggers another measure.
				IVariantSizeItemContainer variantSizeItemContainer = this.IsLoaded ? this.Owner : null;
				if (variantSizeItemContainer != null)
					desiredSize = variantSizeItemContainer.ApplyVariantSizing(availableSize);
				else
					desiredSize = base.MeasureOverride(availableSize);

				if (pass != 0)
					break;

				// Measure again when the overflow button visibility changed
				owner = this.Owner;
				bool isVisibilityChanged = owner != null ? owner.IsOverflowButtonVisible != wasOverflowButtonVisible : wasOverflowButtonVisible.HasValue;
				if (!isVisibilityChanged)
					break;

				var overflowButton = owner?.OverflowButton;
				if (overflowButton == null)
					break;

				// The button's width is added back when it was shown before this pass, and
				// subtracted when it has just appeared. The width is clamped at zero.
				overflowButton.Measure(new Size(double.PositiveInfinity, availableSize.Height));
				if (wasOverflowButtonVisible.GetValueOrDefault())
					availableSize = new Size(availableSize.Width + overflowButton.DesiredSize.Width, availableSize.Height);
				else
					availableSize = new Size(Math.Max(0, availableSize.Width - overflowButton.DesiredSize.Width), availableSize.Height);
			}

			return desiredSize;
		}

		/// <summary>
		/// Called when the control is added to a rooted visual tree.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnLoaded(RoutedEventArgs e) {
			base.OnLoaded(e);

			// In case we have variant size items, we need to move out of the initial minimal size
			this.InvalidateMeasure();
		}

		#endregion
	}
}
