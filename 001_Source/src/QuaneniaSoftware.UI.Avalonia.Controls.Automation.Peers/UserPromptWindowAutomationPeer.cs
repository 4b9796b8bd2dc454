using System;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="UserPromptWindow"/>.
/// </summary>
public class UserPromptWindowAutomationPeer : WindowAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptWindowAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public UserPromptWindowAutomationPeer(UserPromptWindow owner) : base(owner)
	{
	}

	/// <summary>
	/// Gets the class name for this AutomationPeer instance.
	/// </summary>
	/// <returns>
	/// The value returned by <see cref="Type.Name"/>.
	/// </returns>
	protected override string? GetClassNameCore()
	{
		// Uses the runtime type, so a subclass reports its own name.
		return Owner.GetType().Name;
	}
}
