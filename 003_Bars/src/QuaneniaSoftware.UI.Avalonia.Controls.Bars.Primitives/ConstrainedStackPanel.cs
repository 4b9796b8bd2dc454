using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a panel that is used as the host for menu items and ribbon bar items.
	/// </summary>
	[ToolboxItem(false)]
	public class ConstrainedStackPanel : StackPanel, IOrientedElement
	{
        // Static initializer
        static ConstrainedStackPanel()
		{
			// Menu and ribbon hosts lay items out in a row unless a horizontal orientation is
			// overridden.
			OrientationProperty.OverrideDefaultValue<ConstrainedStackPanel>(Orientation.Horizontal);
		}

		/// <summary>
		/// Arranges the visible children one after another along the panel's orientation.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			double extentOffset = 0;
			foreach (Control child in this.Children)
			{
				if (child.IsVisible) 
				{
					// Each visible child gets exactly its desired extent and the panel's full
					// ascent. Hidden children take no space.
					child.Arrange(this.CreateRect(extentOffset, 0, this.GetSizeExtent(child.DesiredSize), this.GetSizeAscent(finalSize)));
					extentOffset += this.GetSizeExtent(child.DesiredSize);
				}
			}
			return finalSize;
		}

		/// <summary>
		/// Returns the size that this element computes during the measure pass of the layout process.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			double availableExtent = this.GetSizeExtent(availableSize);
			double availableAscent = this.GetSizeAscent(availableSize);

			double extent = 0;
			double ascent = 0;
			// Children are measured from last to first, so later children claim space before
			// earlier ones. For example, with 100 available and desired extents of 70 (first) and
			// 60 (last), the last is offered 100 and the first only 40.
			for (int childIndex = this.Children.Count - 1; childIndex >= 0; childIndex--)
			{
				Control child = this.Children[childIndex];
				if (child.IsVisible)
				{
					child.Measure(this.CreateSize(availableExtent, availableAscent));
					double childExtent = this.GetSizeExtent(child.DesiredSize);
					ascent = Math.Max(ascent, this.GetSizeAscent(child.DesiredSize));
					// This is clamped at zero so that once space runs out, the remaining children
					// are measured against an empty extent rather than a negative one.
					availableExtent = Math.Max(0, availableExtent - childExtent);
					extent += childExtent;
				}
			}

			return this.CreateSize(extent, ascent);
		}

		#region IOrientedElement Members

		Orientation IOrientedElement.Orientation
		{
			get { return base.Orientation; }
		}

        #endregion
    }
}
