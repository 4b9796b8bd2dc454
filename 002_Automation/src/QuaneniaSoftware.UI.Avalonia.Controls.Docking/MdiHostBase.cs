namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

using System.Collections.Generic;
using global::Avalonia;
using global::Avalonia.Controls.Primitives;

/// <summary>
/// Represents the base class of the MDI hosts that show the documents of a <see cref="Docking.DockHost"/>.
/// </summary>
public abstract class MdiHostBase : TemplatedControl
{
	private DockHost? dockHost;
	private bool isEmpty = true;
	private DockingWindow? primaryWindow;

	/// <summary>Identifies the <see cref="IsEmpty"/> property.</summary>
	public static readonly DirectProperty<MdiHostBase, bool> IsEmptyProperty = AvaloniaProperty.RegisterDirect<MdiHostBase, bool>(nameof(IsEmpty), o => o.IsEmpty);
	/// <summary>Identifies the <see cref="PrimaryWindow"/> property.</summary>
	public static readonly DirectProperty<MdiHostBase, DockingWindow?> PrimaryWindowProperty = AvaloniaProperty.RegisterDirect<MdiHostBase, DockingWindow?>(nameof(PrimaryWindow), o => o.PrimaryWindow);

	/// <summary>
	/// Gets or sets the <see cref="Docking.DockHost"/> that contains the host.
	/// </summary>
	public DockHost? DockHost
	{
		get => this.dockHost;
		set
		{
			var oldValue = this.dockHost;
			if (oldValue == value)
				return;

			this.dockHost = value;
			this.OnDockHostChanged(oldValue, value);
		}
	}

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> that contains the host.
	/// </summary>
	public DockSite? DockSite => this.dockHost?.DockSite;

	/// <summary>
	/// Gets a value indicating whether the host holds no documents.
	/// </summary>
	public bool IsEmpty
	{
		get => this.isEmpty;
		protected set => this.SetAndRaise(IsEmptyProperty, ref this.isEmpty, value);
	}

	/// <summary>
	/// Gets the primary document: the selected document of the most recently active container.
	/// </summary>
	public DockingWindow? PrimaryWindow
	{
		get => this.primaryWindow;
		internal set => this.SetAndRaise(PrimaryWindowProperty, ref this.primaryWindow, value);
	}

	/// <summary>
	/// Returns the documents of the host.
	/// </summary>
	/// <returns>The documents.</returns>
	public abstract IList<DockingWindow> GetDocuments();

	/// <summary>
	/// Called when <see cref="DockHost"/> changes.
	/// </summary>
	/// <param name="oldValue">The old dock host.</param>
	/// <param name="newValue">The new dock host.</param>
	protected virtual void OnDockHostChanged(DockHost? oldValue, DockHost? newValue)
	{
	}
}
