using System;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="WindowControl"/>.
/// </summary>
public class WindowControlAutomationPeer : ContentControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="WindowControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public WindowControlAutomationPeer(WindowControl owner) : base(owner)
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
		// Reported as a window even though it derives from a content control.
		return AutomationControlType.Window;
	}

	/// <summary>
	/// Gets the class name for this AutomationPeer instance.
	/// </summary>
	/// <returns>
	/// The value returned by <see cref="Type.Name"/>.
	/// </returns>
	protected override string? GetClassNameCore()
	{
		return Owner.GetType().Name;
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
		return "windowcontrol";
	}

	/// <summary>
	/// Gets a value that indicates the title of the window.
	/// </summary>
	protected override string? GetNameCore()
	{
		if (Owner is WindowControl windowControl)
		{
			// A null or empty Title falls back to the base name rather than returning an empty
			// name.
			if (!String.IsNullOrEmpty(windowControl.Title))
				return windowControl.Title;
		}

		return base.GetNameCore();
	}
}
