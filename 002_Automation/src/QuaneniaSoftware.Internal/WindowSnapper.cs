/*
 * Works out where a window being moved or resized should land so that its edges line up with, or
 * sit a fixed gap beside, the edges of other windows. GetSnappedBounds can shift a whole rectangle
 * along X and Y separately, while GetDockSnappedCoordinate adjusts a single edge position chosen
 * by the dock side. Both methods skip null entries and the source window itself, and they clamp a
 * negative buffer or tolerance to zero. Each keeps the candidate that is strictly closer than the
 * best so far, so an empty list or no nearby edge returns the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.Internal
{
	internal static class WindowSnapper
	{
		public static Rect GetSnappedBounds(double buffer, double snapTolerance, IEnumerable<ISnapTarget> windows, ISnapTarget sourceWindow, Rect windowRect)
		{
			if (windows == null)
				throw new ArgumentNullException("windows");
			if (sourceWindow == null)
				throw new ArgumentNullException("sourceWindow");
			buffer = Math.Max(0.0, buffer);
			snapTolerance = Math.Max(0.0, snapTolerance);
			// Both best distances start at the tolerance, so a candidate only wins if it is
			// strictly closer. X and Y are tracked apart, which lets the two axes snap to
			// different windows.
			double bestDistanceX = snapTolerance;
			double bestDistanceY = snapTolerance;
			Rect result = windowRect;
			foreach (ISnapTarget item in windows)
			{
				if (item != null && item != sourceWindow)
				{
					Rect bounds = item.Bounds;
					// Horizontal snapping only applies when the vertical extents overlap or come
					// within the tolerance, and the minus one trims the lower reach. For example,
					// with a tolerance of 10 and another window's bottom at 100, the source top
					// must be below 109.
					if (windowRect.Top < bounds.Bottom + snapTolerance - 1.0 && windowRect.Bottom > bounds.Top - snapTolerance)
					{
						// Each distance is measured from the original windowRect, not from result,
						// so earlier snaps don't shift later measurements. A later candidate
						// overwrites an earlier one only when it is strictly closer.
						if (Math.Abs(windowRect.Left - bounds.Left) < bestDistanceX)
						{
							bestDistanceX = Math.Abs(windowRect.Left - bounds.Left);
							result = result.WithX(bounds.Left);
						}
						if (Math.Abs(windowRect.Left - (bounds.Right + buffer)) < bestDistanceX)
						{
							bestDistanceX = Math.Abs(windowRect.Left - (bounds.Right + buffer));
							result = result.WithX(bounds.Right + buffer);
						}
						// This places the right edge a buffer's width left of the other window's
						// left edge, so X is found by subtracting the width. For example, with
						// Left at 500, a width of 200 and a buffer of 4, X becomes 296 and the
						// right edge lands at 496.
						if (Math.Abs(windowRect.Right - (bounds.Left - buffer)) < bestDistanceX)
						{
							bestDistanceX = Math.Abs(windowRect.Right - (bounds.Left - buffer));
							result = result.WithX(bounds.Left - result.Width - buffer);
						}
						if (Math.Abs(windowRect.Right - bounds.Right) < bestDistanceX)
						{
							bestDistanceX = Math.Abs(windowRect.Right - bounds.Right);
							result = result.WithX(bounds.Right - result.Width);
						}
					}
					// This is the same overlap test with the axes swapped, and it gates vertical
					// snapping on the horizontal extents.
					if (windowRect.Left < bounds.Right + snapTolerance - 1.0 && windowRect.Right > bounds.Left - snapTolerance)
					{
						if (Math.Abs(windowRect.Top - bounds.Top) < bestDistanceY)
						{
							bestDistanceY = Math.Abs(windowRect.Top - bounds.Top);
							result = result.WithY(bounds.Top);
						}
						if (Math.Abs(windowRect.Top - (bounds.Bottom + buffer)) < bestDistanceY)
						{
							bestDistanceY = Math.Abs(windowRect.Top - (bounds.Bottom + buffer));
							result = result.WithY(bounds.Bottom + buffer);
						}
						if (Math.Abs(windowRect.Bottom - (bounds.Top - buffer)) < bestDistanceY)
						{
							bestDistanceY = Math.Abs(windowRect.Bottom - (bounds.Top - buffer));
							result = result.WithY(bounds.Top - result.Height - buffer);
						}
						if (Math.Abs(windowRect.Bottom - bounds.Bottom) < bestDistanceY)
						{
							bestDistanceY = Math.Abs(windowRect.Bottom - bounds.Bottom);
							result = result.WithY(bounds.Bottom - result.Height);
						}
					}
				}
			}
			return result;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public static double GetDockSnappedCoordinate(double buffer, double snapTolerance, IEnumerable<ISnapTarget> windows, ISnapTarget sourceWindow, Rect windowRect, double splitterBorderPos, Dock dock)
		{
			if (windows == null)
				throw new ArgumentNullException("windows");
			if (sourceWindow == null)
				throw new ArgumentNullException("sourceWindow");
			buffer = Math.Max(0.0, buffer);
			snapTolerance = Math.Max(0.0, snapTolerance);
			// Only one coordinate moves here, so a single best distance is enough, and the
			// splitter position comes back unchanged if nothing lies within the tolerance.
			double result = splitterBorderPos;
			double bestDistance = snapTolerance;
			foreach (ISnapTarget item in windows)
			{
				if (item != null && item != sourceWindow)
				{
					Rect bounds = item.Bounds;
					switch (dock)
					{
					// For a left-docked edge, the edge can align with the other window's left or
					// sit one buffer past its right. Both cases need the vertical extents to
					// overlap.
					case Dock.Left:
						if (windowRect.Top >= bounds.Bottom + snapTolerance - 1.0 || windowRect.Bottom <= bounds.Top - snapTolerance)
						{
							break;
						}
						if (Math.Abs(splitterBorderPos - bounds.Left) < bestDistance)
						{
							bestDistance = Math.Abs(splitterBorderPos - bounds.Left);
							result = bounds.Left;
						}
						if (Math.Abs(splitterBorderPos - (bounds.Right + buffer)) < bestDistance)
						{
							bestDistance = Math.Abs(splitterBorderPos - (bounds.Right + buffer));
							result = bounds.Right + buffer;
						}
						break;
					case Dock.Top:
						if (windowRect.Left >= bounds.Right + snapTolerance - 1.0 || windowRect.Right <= bounds.Left - snapTolerance)
						{
							break;
						}
						if (Math.Abs(splitterBorderPos - bounds.Top) < bestDistance)
						{
							bestDistance = Math.Abs(splitterBorderPos - bounds.Top);
							result = bounds.Top;
						}
						if (Math.Abs(splitterBorderPos - (bounds.Bottom + buffer)) < bestDistance)
						{
							bestDistance = Math.Abs(splitterBorderPos - (bounds.Bottom + buffer));
							result = bounds.Bottom + buffer;
						}
						break;
					// This mirrors the left case: the edge can sit one buffer before the other
					// window's left or align with its right.
					case Dock.Right:
						if (windowRect.Top >= bounds.Bottom + snapTolerance - 1.0 || windowRect.Bottom <= bounds.Top - snapTolerance)
						{
							break;
						}
						if (Math.Abs(splitterBorderPos - (bounds.Left - buffer)) < bestDistance)
						{
							bestDistance = Math.Abs(splitterBorderPos - (bounds.Left - buffer));
							result = bounds.Left - buffer;
						}
						if (Math.Abs(splitterBorderPos - bounds.Right) < bestDistance)
						{
							bestDistance = Math.Abs(splitterBorderPos - bounds.Right);
							result = bounds.Right;
						}
						break;
					case Dock.Bottom:
						// The check is written the other way round from the Top case, but it
						// applies the same horizontal overlap rule.
						if (windowRect.Left < bounds.Right + snapTolerance - 1.0 && windowRect.Right > bounds.Left - snapTolerance)
						{
							if (Math.Abs(splitterBorderPos - (bounds.Top - buffer)) < bestDistance)
							{
								bestDistance = Math.Abs(splitterBorderPos - (bounds.Top - buffer));
								result = bounds.Top - buffer;
							}
							if (Math.Abs(splitterBorderPos - bounds.Bottom) < bestDistance)
							{
								bestDistance = Math.Abs(splitterBorderPos - bounds.Bottom);
								result = bounds.Bottom;
							}
						}
						break;
					}
				}
			}
			return result;
		}
	}
}
