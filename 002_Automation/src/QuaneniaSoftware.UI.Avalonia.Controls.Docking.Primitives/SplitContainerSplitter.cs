namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents the splitter between two slot elements of a <see cref="SplitContainerPanel"/>.
/// </summary>
public class SplitContainerSplitter : Splitter
{
	private double splitterPosition;

	/// <summary>
	/// Returns the position of the splitter along the orientation of its panel.
	/// </summary>
	/// <returns>The position.</returns>
	internal double GetSplitterPosition() => this.splitterPosition;

	/// <summary>
	/// Sets the position of the splitter along the orientation of its panel.
	/// </summary>
	/// <param name="value">The position.</param>
	internal void SetSplitterPosition(double value) => this.splitterPosition = value;

	/// <inheritdoc/>
	private protected override SplitterDragHandlerBase? CreateDragHandler()
	{
		if (this.GetVisualParent() is not SplitContainerPanel panel)
			return null;

		var dockSite = panel.GetParentSplitContainer()?.DockSite;
		return new SplitContainerResizer(panel, this, dockSite?.IsLiveSplittingEnabled ?? true, dockSite?.ShouldHostPopups() ?? true);
	}
}
