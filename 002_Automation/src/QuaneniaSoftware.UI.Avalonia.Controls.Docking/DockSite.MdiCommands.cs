/*
 * Holds the parameter-taking methods for MDI operations on the dock site: closing the primary
 * document, choosing the MDI kind, and tiling documents, each action paired with a check for
 * whether it can run.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Serialization;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Serialization;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking {
	/// <summary>
	/// Represents a <see cref= "DockSite"/> that supports docking windows of various types.
	/// </summary>
	public partial class DockSite: TemplatedControl, IDockTarget, IDockSiteCore {

		private void HandleClosePrimaryDocument(object? parameter) {
			ClosePrimaryDocument();
		}

		private bool CanClosePrimaryDocument(object? parameter) {
			// Yields false when there is no primary document, since a null result never equals
			// true.
			return PrimaryDocument?.CanCloseResolved == true;
		}

		private void SetMdiKind(object? parameter) {
			// An int is cast directly, so 1 becomes (MdiKind)1; any other parameter, including
			// null, resets the kind to None.
			if (parameter is int intValue)
				MdiKind = (MdiKind)intValue;
			else if (parameter is MdiKind kindValue)
				MdiKind = kindValue;
			else
				MdiKind = MdiKind.None;
		}

		private void TileHorizontally(object? parameter) {
			TileDocumentsHorizontally();
		}

		private bool CanTileHorizontally(object? parameter) {
			// Yields false while hostLayout is null.
			return hostLayout?.CanTile == true;
		}

		private void TileVertically(object? parameter) {
			TileDocumentsVertically();
		}

		private bool CanTileVertically(object? parameter) {
			return hostLayout?.CanTile == true;
		}

		/// <summary>
		/// The deferred work consists of calling EnsureLoaded.
		/// </summary>
		private void RunDeferredAction() {
			EnsureLoaded();
		}
	}
}
