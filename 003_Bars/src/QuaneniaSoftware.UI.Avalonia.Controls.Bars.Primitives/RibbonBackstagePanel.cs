namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.VisualTree;
	using System;
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// Represents a panel that displays <see cref="RibbonBackstage"/> layout.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonBackstagePanel : Panel
	{
		/// <summary>
		/// Gets the owning <see cref="RibbonBackstage"/>.
		/// </summary>
		/// <value>The owning <see cref="RibbonBackstage"/>.</value>
		internal RibbonBackstage? Owner
			=> this.TemplatedParent as RibbonBackstage;

		/// <summary>
		/// Arranges the content of the <see cref="T:Avalonia.Controls.Panel" />.
		/// </summary>
		/// <param name="finalSize">The <see cref="T:Avalonia.Size" /> that this object should use to arrange its child elements.</param>
		/// <returns>The <see cref="T:Avalonia.Size" /> that represents the arranged size of this <see cref="T:Avalonia.Controls.Panel" /> and its child elements.</returns>
		protected override Size ArrangeOverride(Size finalSize) {
			var top = 0d;
			// A 16-unit gap is reserved below the bottom group. MeasureOverride adds the same 16,
			// so both must change together.
			var bottom = 16d;

			// Try to find realized children
			var children = this.Children.Where(c => c.IsVisible);

			// Arrange the top items and populate bottom
			foreach (var child in children) {
				// The first pass places only top items and totals the height of bottom-aligned
				// ones.
				if (RibbonBackstage.GetHeaderAlignment(child) == RibbonBackstageHeaderAlignment.Bottom) {
					bottom += child.DesiredSize.Height;
					continue;
				}

				child.Arrange(new Rect(0, top, finalSize.Width, child.DesiredSize.Height));

				top += child.DesiredSize.Height;
			}

			// Arrange the bottom items
			var bt = finalSize.Height - bottom;
			// Bottom items are stacked upward from the panel's bottom edge. With a height of 500
			// and bottom items of 40 and 30, bottom is 86, so they sit at 414 and 454 and end at
			// 484, leaving 16 free.
			foreach (var child in children) {
				if (RibbonBackstage.GetHeaderAlignment(child) != RibbonBackstageHeaderAlignment.Bottom)
					continue;

				child.Arrange(new Rect(0, bt, finalSize.Width, child.DesiredSize.Height));

				bt += child.DesiredSize.Height;
			}

			// The presenter gets the full content height so it can scroll when the items exceed
			// the viewport.
			var presenter = this.FindAncestorOfType<ScrollableOverflowPresenter>();
			if (presenter != null)
				presenter.ChildExtent = top + bottom;

			return finalSize;
		}

		/// <summary>
		/// Measures the child elements of a <see cref="T:Avalonia.Controls.Panel" /> in anticipation of arranging them during the <see cref="M:Avalonia.Layout.Layoutable.Arrange(Avalonia.Rect)" /> pass.
		/// </summary>
		/// <param name="availableSize">The available size that this object can give to child elements. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			// Matches the 16-unit reserve in ArrangeOverride.
			var height = 16d;
			var width = 0d;

			// Find the MaxHeaderWidth
			var maxHeaderWidth = Math.Min(availableSize.Width, this.Owner?.MaxHeaderWidth ?? double.PositiveInfinity);

			// Try to find realized children
			var availableSizeThickness = new Size(maxHeaderWidth, double.PositiveInfinity);
			// Children are capped to the smaller of the available width and the owner's
			// MaxHeaderWidth, with unlimited height.
			foreach (var child in this.Children.Where(c => c.IsVisible)) {
				child.Measure(availableSizeThickness);

				width = Math.Max(width, child.DesiredSize.Width);
				height += child.DesiredSize.Height;
			}

			// Filling a finite available height keeps the bottom group anchored to the actual
			// bottom edge.
			if (!double.IsPositiveInfinity(availableSize.Height))
				height = Math.Max(height, availableSize.Height);

			return new Size(width, height);
		}
	}
}
