namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a bar control that renders menu-like headings on a <see cref="IBar"/>.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class BarMenuHeading : global::Avalonia.Controls.Separator
{
	/// <summary>
	/// Identifies the Label dependency property.
	/// </summary>
	public static readonly global::Avalonia.StyledProperty<string?> LabelProperty;

	static BarMenuHeading()
	{
		// AddOwner reuses the BarControlService label property, so this Label and the shared
		// property are the same property.
		BarMenuHeading.LabelProperty = BarControlService.LabelProperty.AddOwner<BarMenuHeading>();
#pragma warning disable IL2026, IL3050 // Suppress Trimming and AOT errors for registration of generic property.
		// Overriding the defaults only for this type makes every heading show its label and count
		// as a menu control unless an instance sets otherwise.
		BarControlService.IsLabelVisibleProperty.OverrideDefaultValue(typeof(BarMenuHeading), true);
		BarControlService.IsMenuControlProperty.OverrideDefaultValue(typeof(BarMenuHeading), true);
#pragma warning restore IL2026, IL3050
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuHeading"/> class.
	/// </summary>
	public BarMenuHeading()
	{
		// The label constructor chains here through this(), so every instance runs this license
		// check.
		QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuHeading"/> class.
	/// </summary>
	/// <param name="label">The <see cref="Label"/> value.</param>
	public BarMenuHeading(string label)
		: this()
		=> Label = label;

	/// <summary>
	/// Gets or sets a string representing the text label used for the command.
	/// </summary>
	/// <value>The default value is <c>null</c>.</value>
	public string? Label
	{
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Returns a new automation peer for this instance.
	/// </summary>
	/// <returns>
	/// An <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/>.
	/// </returns>
	protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
		=> new Automation.Peers.BarMenuHeadingAutomationPeer(this);

	/// <summary>
	/// Returns a string representation of this instance.
	/// </summary>
	/// <returns>
	/// The string representation of this instance.
	/// </returns>
	public override string ToString()
		=> $"{GetType().FullName}[Label='{Label}']";
}
