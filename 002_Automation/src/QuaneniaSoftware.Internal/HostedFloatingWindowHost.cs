using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Represents a floating host that presents a <see cref="DockHost"/> within a floating window control.
	/// </summary>
	internal class HostedFloatingWindowHost : FloatingHostBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HostedFloatingWindowHost"/> class.
		/// </summary>
		/// <param name="host">The hosted <see cref="DockHost"/>.</param>
		public HostedFloatingWindowHost(DockHost host) : base(host) => ((ContentControl)FloatingWindow()).Content = host;

		/// <summary>
		/// Updates the title bar elements.
		/// </summary>
		protected override void ApplyBorderlessStyle()
		{
			if (DockHost is DockHost dockHost)
			{
				// Nothing is updated unless both the dock host and a FloatingWindowControl are
				// present. Minimize and maximize are always disabled and restore is always
				// allowed, while the title bar and close button follow the dock host.
				if (FloatingWindow() is FloatingWindowControl primitivesControl)
				{
					primitivesControl.HasTitleBar = dockHost.IsWindowTitleBarVisible();
					primitivesControl.IsMinimizeButtonAllowed = false;
					primitivesControl.IsRestoreButtonAllowed = true;
					primitivesControl.IsMaximizeButtonAllowed = false;
					primitivesControl.IsCloseButtonAllowed = dockHost.CanClose;
				}
			}
		}

		/// <summary>
		/// Updates whether the close button is allowed.
		/// </summary>
		protected override void OnHostAttachedChanged()
		{
			// Only the close permission is refreshed here. The title bar and other buttons keep
			// the values set in ApplyBorderlessStyle.
			if (DockHost is DockHost dockHost && FloatingWindow() is FloatingWindowControl primitivesControl)
				primitivesControl.IsCloseButtonAllowed = dockHost.CanClose;
		}
	}
}
