using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// An automation peer abstraction for <see cref="UserPromptButtonItemsControl"/>.
/// </summary>
public class UserPromptButtonItemsControlAutomationPeer : ItemsControlAutomationPeer
{	
	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptButtonItemsControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner of the instance.</param>
	public UserPromptButtonItemsControlAutomationPeer(UserPromptButtonItemsControl owner) : base(owner)
	{
	}
	
	/// <summary>
	/// Gets the string that describes the type used by the <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The control's localized name.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
	{
		// A fixed string, returned the same for every culture. It names the control by its
		// contents.
		return "buttons";
	}
}
