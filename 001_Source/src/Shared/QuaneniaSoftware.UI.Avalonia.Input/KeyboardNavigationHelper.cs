using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Finds the element that keyboard navigation moves to within a scope.
/// </summary>
public static class KeyboardNavigationHelper
{
	/// <summary>
	/// Gets the focusable element that navigation in a direction moves to from an element, looking only within a scope.
	/// </summary>
	/// <param name="element">The element navigated from.</param>
	/// <param name="direction">The direction.</param>
	/// <param name="scope">The visual whose descendants are the candidates.</param>
	/// <returns>The element to move to, or <c>null</c> if there is none in that direction.</returns>
	public static IInputElement? GetNext(IInputElement element, NavigationDirection direction, Visual scope)
	{
		var from = element as Visual;
		var visuals = scope.GetVisualDescendants().ToList();
		var candidates = visuals.OfType<InputElement>().Where(x => x != element && IsFocusable(x)).ToList();

		switch (direction)
		{
			case NavigationDirection.First:
				return candidates.FirstOrDefault();

			case NavigationDirection.Last:
				return candidates.LastOrDefault();

			case NavigationDirection.Next:
			{
				var index = from is null ? -1 : visuals.IndexOf(from);
				return candidates.FirstOrDefault(x => visuals.IndexOf(x) > index && (from is null || !from.IsVisualAncestorOf(x)));
			}

			case NavigationDirection.Previous:
			{
				var index = from is null ? visuals.Count : visuals.IndexOf(from);
				if (index < 0)
					index = visuals.Count;
				return candidates.LastOrDefault(x => visuals.IndexOf(x) < index && (from is null || !x.IsVisualAncestorOf(from)));
			}

			default:
				return from is null ? null : GetNextInDirection(from, direction, scope, candidates);
		}
	}

	private static IInputElement? GetNextInDirection(Visual from, NavigationDirection direction, Visual scope, List<InputElement> candidates)
	{
		var fromBounds = GetBoundsIn(from, scope);
		if (fromBounds is not { } origin)
			return null;

		InputElement? best = null;
		var bestScore = double.MaxValue;

		foreach (var candidate in candidates)
		{
			if (GetBoundsIn(candidate, scope) is not { } bounds || from.IsVisualAncestorOf(candidate) || candidate.IsVisualAncestorOf(from))
				continue;

			// Distance along the direction (must be ahead of the origin) and offset across it
			double along, across;
			switch (direction)
			{
				case NavigationDirection.Down:
					along = bounds.Top - origin.Bottom;
					across = Gap(origin.Left, origin.Right, bounds.Left, bounds.Right);
					break;
				case NavigationDirection.Up:
					along = origin.Top - bounds.Bottom;
					across = Gap(origin.Left, origin.Right, bounds.Left, bounds.Right);
					break;
				case NavigationDirection.Right:
					along = bounds.Left - origin.Right;
					across = Gap(origin.Top, origin.Bottom, bounds.Top, bounds.Bottom);
					break;
				case NavigationDirection.Left:
					along = origin.Left - bounds.Right;
					across = Gap(origin.Top, origin.Bottom, bounds.Top, bounds.Bottom);
					break;
				default:
					return null;
			}

			if (along < -1d)
				continue;

			var score = Math.Max(0d, along) + across * 2d;
			if (score < bestScore)
			{
				best = candidate;
				bestScore = score;
			}
		}

		return best;
	}

	private static Rect? GetBoundsIn(Visual visual, Visual scope)
		=> visual == scope ? new Rect(scope.Bounds.Size) : visual.TransformToVisual(scope) is { } transform ? new Rect(visual.Bounds.Size).TransformToAABB(transform) : null;

	private static bool IsFocusable(InputElement element)
		=> element.Focusable && element.IsEffectivelyEnabled && element.IsEffectivelyVisible;

	// Distance between two ranges across the direction of navigation (zero when they overlap)
	private static double Gap(double start1, double end1, double start2, double end2)
		=> Math.Max(0d, Math.Max(start1, start2) - Math.Min(end1, end2));
}
