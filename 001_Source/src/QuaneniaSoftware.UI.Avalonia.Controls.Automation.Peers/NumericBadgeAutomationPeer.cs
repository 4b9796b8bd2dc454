using System;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="NumericBadge"/>.
/// </summary>
public class NumericBadgeAutomationPeer : BadgeAutomationPeer, IValueProvider
{
	/// <summary>
	/// Initializes a new instance of the <see cref="NumericBadgeAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public NumericBadgeAutomationPeer(NumericBadge owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets a value that is <c>true</c> if the value is read-only, or <c>false</c> if it can be modified.
	/// </summary>
	public bool IsReadOnly => true;

	/// <summary>
	/// Sets the value of the control.
	/// </summary>
	/// <param name="value">The value to set. The provider is responsible for converting the value to the appropriate data type.</param>
	void IValueProvider.SetValue(string value)
	{
		// Always throws, matching IsReadOnly being true. The count cannot be changed through
		// automation.
		throw new InvalidOperationException();
	}

	/// <summary>
	/// Gets the value of the control.
	/// </summary>
	/// <returns>
	/// The value of the control.
	/// </returns>
	public string Value => ((NumericBadge)Owner).Count.ToString();

	/// <summary>
	/// Gets the string that describes the type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control's localized name.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
	{
		// A fixed string, returned the same for every culture.
		return "numeric badge";
	}
}
