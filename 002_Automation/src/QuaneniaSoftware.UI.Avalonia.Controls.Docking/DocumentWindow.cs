namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using global::Avalonia;
using global::Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Represents a document window, shown in the MDI host of a dock site.
/// </summary>
public class DocumentWindow : DockingWindow
{
	/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
	public static readonly StyledProperty<bool> IsReadOnlyProperty = AvaloniaProperty.Register<DocumentWindow, bool>(nameof(IsReadOnly));

	/// <summary>
	/// Initializes a new instance of the <see cref="DocumentWindow"/> class.
	/// </summary>
	public DocumentWindow()
	{
		this.State = DockingWindowState.Document;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DocumentWindow"/> class.
	/// </summary>
	/// <param name="isContainerForItem">Whether the window is created by the dock site for an item of its items source.</param>
	public DocumentWindow(bool isContainerForItem)
		: this()
	{
		this.IsContainerForItem = isContainerForItem;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the document is read-only, which its tab shows.
	/// </summary>
	public bool IsReadOnly
	{
		get => this.GetValue(IsReadOnlyProperty);
		set => this.SetValue(IsReadOnlyProperty, value);
	}

	/// <inheritdoc/>
	public override void Float()
		=> this.DockSite?.CreateDockSiteAdapter().FloatDocumentWindow(this, null, null);

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new DocumentWindowAutomationPeer(this);
}
