/*
 * Specialises the docking window peer for document windows, changing only the localized control
 * type reported to automation clients.
 */
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

public class DocumentWindowAutomationPeer : DockingWindowAutomationPeerBase
{
	public DocumentWindowAutomationPeer(DocumentWindow owner) : base(owner)
	{
	}

	protected override string GetLocalizedControlTypeCore()
	{
		return "document window";
	}
}
