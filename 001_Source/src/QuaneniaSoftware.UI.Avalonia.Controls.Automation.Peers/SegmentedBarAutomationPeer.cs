using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="SegmentedBar"/>.
/// </summary>
public class SegmentedBarAutomationPeer : SelectingItemsControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SegmentedBarAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public SegmentedBarAutomationPeer(SegmentedBar owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets the control type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
	{
		// Reported as a list, to match the ListItem type reported by each segmented bar item.
		return AutomationControlType.List;
	}

	/// <summary>
	/// Gets the string that describes the type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control's localized name.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
	{
		// A fixed string, returned the same for every culture.
		return "segmented bar";
	}
}
