/*
 * Identifies one dock guide placement by the guide, the target host and an optional dock side, so
 * it can serve as a dictionary or set key. Equals compares all three values, while GetHashCode
 * hashes only the target and the dock side.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
namespace QuaneniaSoftware.Internal
{
	internal class DockGuideKey
	{
		private readonly DockGuideBase dockGuide;

		private readonly Dock? dock;

		private readonly IDockGuideHost target;

		public DockGuideKey(DockGuideBase dockGuide, IDockGuideHost target, Dock? dock)
		{
			this.dockGuide = dockGuide;
			// The target must not be null, because GetHashCode calls GetTarget().GetHashCode()
			// without a null check.
			this.target = (target ?? throw new System.ArgumentNullException("target"));
			this.dock = dock;
		}

		public DockGuideBase DockGuide => dockGuide;

		public override bool Equals(object obj)
		{
			DockGuideKey other = obj as DockGuideKey;
			if (other == null)
				return false;

			// The guide and the target are compared with the != operator, and only then are the
			// dock sides compared.
			if (DockGuide != other.DockGuide || GetTarget() != other.GetTarget())
				return false;

			return GetDock() == other.GetDock();
		}

		public override int GetHashCode()
		{
			// The guide is left out of the hash, so keys that differ only by guide share a hash,
			// but Equals still tells them apart. With no dock side, the hash is just the target's
			// hash.
			int hash = GetTarget().GetHashCode();
			Dock? currentDock = GetDock();
			if (currentDock.HasValue)
				hash = System.HashCode.Combine(hash, GetDock().GetHashCode());

			return hash;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dock? GetDock()
		{
			return dock;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public IDockGuideHost GetTarget()
		{
			return target;
		}
	}
}
