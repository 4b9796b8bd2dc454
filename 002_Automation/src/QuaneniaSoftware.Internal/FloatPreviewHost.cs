using System.Runtime.CompilerServices;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.Internal
{
	internal class FloatPreviewHost : FloatingHostBase
	{
		public FloatPreviewHost(DockHost dockHost)
			: base(dockHost)
		{
			FloatingWindow()!.Content = new FloatPreview();
			FloatingWindow()!.Opacity = 0.4;
		}

		protected override void ApplyBorderlessStyle()
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if (floatingWindowControl != null)
			{
				floatingWindowControl.Background = null;
				floatingWindowControl.BorderThickness = new Thickness(0.0);
				floatingWindowControl.IsShadowEnabled = false;
				floatingWindowControl.HasTitleBar = false;
			}
		}

		protected override void UpdateOpacity()
		{
			FloatingWindowControl floatingWindowControl = FloatingWindow();
			if ((object)floatingWindowControl != null)
			{
				// Both conditions must hold for the preview to hide. An open drag with no preview
				// target keeps the window at 0.4.
				bool flag = GetDragState()?.GetIsOpen() == true && GetDragState()!.GetPreviewTarget() != null;
				floatingWindowControl.Opacity = (flag ? 0.0 : 0.4);
			}
		}

		protected override void OnDragEnded(bool dragEnded)
		{
			if (dragEnded)
			{
				DockSite? dockSite = DockSite;
				// This returns early only when the drag finished and the adapter accepted the
				// float. A cancelled drag, or a refused float, falls through to the close path.
				if ((object)dockSite != null && dockSite.CreateDockSiteAdapter().TryFloatDockHost(base.DockHost))
				{
					return;
				}
			}
			DockHost? dockHost = base.DockHost;
			if ((object)dockHost != null)
			{
				// The deferred content and its factory are dropped before Close(true).
				dockHost.SetDeferredContent(null);
				dockHost.DeferredContentFactory = null;
				dockHost.Close(true);
			}
		}
	}
}
