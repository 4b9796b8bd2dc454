using System;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a <see cref="Panel"/> to support Ribbon-specific layout logic.
	/// </summary>
	/// <widgetCategory>Controls</widgetCategory>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonPanel : Panel
	{
		internal static RibbonPanel SingletonInstance = null;


		/// <summary>
		/// Provides access to the root <see cref="Ribbon"/> that is being measured/arranged.
		/// </summary>
		private Ribbon? Ribbon
			=> TemplatedParent as Ribbon;

		#region Overrides

		/// <summary>
		/// When overridden in a derived class, measures the size in layout required for child content.
		/// </summary>
		/// <param name="availableSize">The available size that parent can give to the child. May be infinity (a <see langword="Double.PositiveInfinity"/> in <see cref="Size.Width"/> or <see cref="Size.Height"/>) to indicate that the container will size to whatever content is available.</param>
		/// <returns>The size that this element determines it needs during layout, based on its calculations of the available size and the content's sizing behavior.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Width comes from the base panel as is. Height never drops below the Ribbon's
			// ItemsPresenterMinHeight, but taller content still wins: base height 60 with a
			// minimum of 92 gives 92. Without a templating Ribbon, the base size is returned
			// unchanged.
			var result = base.MeasureOverride(availableSize);
			if (Ribbon is Ribbon ribbon)
				result = result.WithHeight(Math.Max(result.Height, ribbon.ItemsPresenterMinHeight));
			return result;
		}

		#endregion
	}
}
