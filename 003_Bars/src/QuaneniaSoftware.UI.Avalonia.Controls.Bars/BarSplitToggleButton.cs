using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a split button that can be toggled.
/// </summary>
[PseudoClasses(":checked", ":unchecked")]
public class BarSplitToggleButton : BarSplitButton
{
	#region Static Fields

	/// <summary>
	/// Identifies the <see cref="IsChecked"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCheckedProperty =
		BarControlService.IsCheckedProperty.AddOwner<BarSplitToggleButton>();

	/// <summary>
	/// Identifies the <see cref="IsCheckedChanged"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> IsCheckedChangedEvent =
		RoutedEvent.Register<BarSplitToggleButton, RoutedEventArgs>(nameof(IsCheckedChanged), RoutingStrategies.Bubble);

	#endregion

	#region Events

	/// <summary>
	/// Occurs when the value of the <see cref="IsChecked"/> property changes.
	/// </summary>
	public event EventHandler<RoutedEventArgs> IsCheckedChanged
	{
		add => AddHandler(IsCheckedChangedEvent, value);
		remove => RemoveHandler(IsCheckedChangedEvent, value);
	}

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes static members of the <see cref="BarSplitToggleButton"/> class.
	/// </summary>
	static BarSplitToggleButton()
	{
		// Register for the IsCheckedProperty.Changed to update state and raise the event
		BarSplitToggleButton.IsCheckedProperty.Changed.AddClassHandler<BarSplitToggleButton>(
			(x, e) => x.HandleIsCheckedChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitToggleButton"/> class.
	/// </summary>
	public BarSplitToggleButton()
	{
		// Init pseudo classes to initial state
		this.UpdatePseudoClassesForIsChecked();
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets a value that specifies whether the <see cref="BarSplitToggleButton"/> is checked.
	/// </summary>
	public bool IsChecked
	{
		get => this.GetValue(BarSplitToggleButton.IsCheckedProperty);
		set => this.SetValue(BarSplitToggleButton.IsCheckedProperty, value);
	}

	#endregion

	#region Protected Methods

	/// <summary>
	/// Toggles the value of the <see cref="IsChecked"/> property.
	/// </summary>
	protected override void OnClick()
	{
		// Toggle the value
		this.Toggle();

		// Let base class handle the click
		base.OnClick();
	}

	/// <summary>
	/// Returns class-specific instances of the AutomationPeer subclass
	/// to handle accessibility for Bars.BarSplitToggleButton.
	/// </summary>
	/// <returns>A new BarSplitToggleButtonAutomationPeer for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new Automation.Peers.BarSplitToggleButtonAutomationPeer(this);
	}

	/// <summary>
	/// Called when the <see cref="IsChecked"/> property value changes.
	/// </summary>
	protected virtual void OnIsCheckedChanged()
	{
		// Raise the IsCheckedChanged event
		var newEventArgs = new RoutedEventArgs(BarSplitToggleButton.IsCheckedChangedEvent, this);
		this.RaiseEvent(newEventArgs);
	}

	/// <summary>
	/// Identifies node in themed resources that will provide style key.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(BarSplitButton);

	/// <summary>
	/// Toggles the <see cref="IsChecked"/> property value.
	/// </summary>
	protected internal virtual void Toggle()
	{
		// If not checked, set value to true, otherwise set value to false
		var newIsChecked = (!this.IsChecked);

		// Set value via SetCurrentValue so if bindings are present they are not overridden
		this.SetCurrentValue(BarSplitToggleButton.IsCheckedProperty, newIsChecked);
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Handles when the <see cref="IsChecked"/> property changes on this button.
	/// </summary>
	private void HandleIsCheckedChanged()
	{
		// Update pseudo classes
		this.UpdatePseudoClassesForIsChecked();

		// Raise event
		this.OnIsCheckedChanged();
	}

	/// <summary>
	/// Updates the pseudo classes for the <see cref="IsChecked"/> property.
	/// </summary>
	private void UpdatePseudoClassesForIsChecked()
	{
		var isChecked = this.IsChecked;
		this.PseudoClasses.SetWorkaround(":checked", isChecked);
		this.PseudoClasses.SetWorkaround(":unchecked", !isChecked);
	}

	#endregion
}
