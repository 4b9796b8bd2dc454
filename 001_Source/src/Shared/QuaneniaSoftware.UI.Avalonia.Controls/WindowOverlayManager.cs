using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Shows <see cref="OverlayHost"/> controls over the content of a <see cref="TopLevel"/>, in its overlay layer, the last
/// shown on top.
/// </summary>
public class WindowOverlayManager : Panel
{
	private readonly Dictionary<OverlayHost, IInputElement?> previouslyFocusedElements = new();

	/// <summary>
	/// Gets the overlays shown, from bottom to top.
	/// </summary>
	public IReadOnlyList<OverlayHost> Overlays => this.Children.OfType<OverlayHost>().ToList();

	/// <summary>
	/// Hides an overlay shown over the content of a top level, giving keyboard focus back to the element that had it before.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="overlayHost">The overlay.</param>
	public static void Hide(TopLevel topLevel, OverlayHost overlayHost)
	{
		if (!TryFind(topLevel, out var manager) || !manager.Children.Contains(overlayHost))
			return;

		var hadFocus = overlayHost.IsKeyboardFocusWithin;
		manager.Children.Remove(overlayHost);

		if (manager.previouslyFocusedElements.Remove(overlayHost, out var focusedElement) && hadFocus && (focusedElement is InputElement element))
			element.Focus();
	}

	/// <summary>
	/// Shows an overlay over the content of a top level, on top of the overlays already shown.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="overlayHost">The overlay.</param>
	public static void Show(TopLevel topLevel, OverlayHost overlayHost)
	{
		if (!TryFind(topLevel, out var manager))
		{
			var overlayLayer = OverlayLayer.GetOverlayLayer(topLevel)
				?? throw new InvalidOperationException("The TopLevel has no overlay layer.");
			manager = new WindowOverlayManager();
			overlayLayer.Children.Add(manager);
		}

		if (manager.Children.Contains(overlayHost))
			return;

		manager.previouslyFocusedElements[overlayHost] = topLevel.FocusManager?.GetFocusedElement();
		manager.Children.Add(overlayHost);
	}

	/// <summary>
	/// Finds the overlay manager of a top level.
	/// </summary>
	/// <param name="topLevel">The top level, or <c>null</c>.</param>
	/// <param name="manager">The overlay manager, if the top level has one.</param>
	/// <returns><c>true</c> if the top level has an overlay manager; otherwise, <c>false</c>.</returns>
	public static bool TryFind(TopLevel? topLevel, [NotNullWhen(true)] out WindowOverlayManager? manager)
	{
		manager = (topLevel is null) ? null : OverlayLayer.GetOverlayLayer(topLevel)?.Children.OfType<WindowOverlayManager>().FirstOrDefault();
		return manager is not null;
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize)
	{
		var desiredSize = base.MeasureOverride(availableSize);
		return new Size(
			double.IsInfinity(availableSize.Width) ? desiredSize.Width : availableSize.Width,
			double.IsInfinity(availableSize.Height) ? desiredSize.Height : availableSize.Height);
	}
}
