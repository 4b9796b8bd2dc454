using Avalonia;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a group of contextual tabs of a <see cref="Ribbon"/>, shown as a colored caption over the tabs whose
/// <see cref="RibbonTabItem.ContextualTabGroupKey"/> matches its <see cref="Key"/>; hiding the group hides its tabs.
/// </summary>
public class RibbonContextualTabGroup : TemplatedControl
{
	/// <summary>
	/// Identifies the <see cref="Key"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty =
		AvaloniaProperty.Register<RibbonContextualTabGroup, string?>(nameof(Key));

	/// <summary>
	/// Identifies the <see cref="Label"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<RibbonContextualTabGroup>();

	/// <summary>
	/// Initializes static members of the <see cref="RibbonContextualTabGroup"/> class.
	/// </summary>
	static RibbonContextualTabGroup()
	{
		KeyProperty.Changed.AddClassHandler<RibbonContextualTabGroup>(static (x, _) => x.RequestRibbonUpdate());
		IsVisibleProperty.Changed.AddClassHandler<RibbonContextualTabGroup>(static (x, _) => x.RequestRibbonUpdate());
	}

	/// <summary>
	/// Gets or sets the key that the <see cref="RibbonTabItem.ContextualTabGroupKey"/> of the group's tabs match.
	/// </summary>
	public string? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the label shown over the group's tabs.
	/// </summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Asks the ribbon to update the contextual tabs, which follow the group's key and visibility.
	/// </summary>
	private void RequestRibbonUpdate() => (BarControlService.GetRootBarControl(this) as Ribbon)?.RequestUpdateContextualTabGroups();
}
