namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;

/// <summary>
/// Represents the cross of dock guides shown over the target under the pointer: inner guides around a center guide,
/// and outer guides for the MDI area beyond them.
/// </summary>
[TemplatePart("PART_Center", typeof(DockGuideCenter))]
[TemplatePart("PART_InnerLeft", typeof(DockGuideInnerLeft))]
[TemplatePart("PART_InnerTop", typeof(DockGuideInnerTop))]
[TemplatePart("PART_InnerRight", typeof(DockGuideInnerRight))]
[TemplatePart("PART_InnerBottom", typeof(DockGuideInnerBottom))]
[TemplatePart("PART_OuterLeft", typeof(DockGuideOuterLeft))]
[TemplatePart("PART_OuterTop", typeof(DockGuideOuterTop))]
[TemplatePart("PART_OuterRight", typeof(DockGuideOuterRight))]
[TemplatePart("PART_OuterBottom", typeof(DockGuideOuterBottom))]
public class DockGuideCross : TemplatedControl
{
	private IDockGuideHost? centerTarget;
	private DockGuideKinds dockGuideKinds;
	private DockGuideBase?[] guides = new DockGuideBase?[9];
	private IDockGuideHost? innerTarget;
	private IDockGuideHost? outerTarget;

	/// <summary>
	/// Sets the targets of the guides and shows those that are allowed.
	/// </summary>
	/// <param name="outer">The target of the outer guides, or <c>null</c>.</param>
	/// <param name="inner">The target of the inner guides, or <c>null</c>.</param>
	/// <param name="center">The target of the center guide, or <c>null</c>.</param>
	/// <param name="kinds">The guides that are allowed.</param>
	internal void Configure(IDockGuideHost? outer, IDockGuideHost? inner, IDockGuideHost? center, DockGuideKinds kinds)
	{
		this.outerTarget = outer;
		this.innerTarget = inner;
		this.centerTarget = center;
		this.dockGuideKinds = kinds;
		this.ApplyTemplate();
		this.UpdateGuides();
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		this.guides = new DockGuideBase?[]
		{
			e.NameScope.Find<DockGuideBase>("PART_OuterLeft"),
			e.NameScope.Find<DockGuideBase>("PART_OuterTop"),
			e.NameScope.Find<DockGuideBase>("PART_OuterRight"),
			e.NameScope.Find<DockGuideBase>("PART_OuterBottom"),
			e.NameScope.Find<DockGuideBase>("PART_InnerLeft"),
			e.NameScope.Find<DockGuideBase>("PART_InnerTop"),
			e.NameScope.Find<DockGuideBase>("PART_InnerRight"),
			e.NameScope.Find<DockGuideBase>("PART_InnerBottom"),
			e.NameScope.Find<DockGuideBase>("PART_Center"),
		};
		this.UpdateGuides();
	}

	/// <summary>
	/// Returns the flag that allows a guide.
	/// </summary>
	private static DockGuideKinds GetKind(DockGuideBase guide)
	{
		if (guide.Side is not { } side)
			return DockGuideKinds.Center;

		if (guide.IsInner)
			return DockGuideKinds.Inner;

		return side switch
		{
			Dock.Left => DockGuideKinds.OuterLeft,
			Dock.Top => DockGuideKinds.OuterTop,
			Dock.Right => DockGuideKinds.OuterRight,
			_ => DockGuideKinds.OuterBottom,
		};
	}

	/// <summary>
	/// Applies the targets to the guides.
	/// </summary>
	private void UpdateGuides()
	{
		foreach (var guide in this.guides)
		{
			if (guide == null)
				continue;

			var target = (guide.Side == null) ? this.centerTarget : (guide.IsInner ? this.innerTarget : this.outerTarget);
			guide.Target = this.dockGuideKinds.HasFlag(GetKind(guide)) ? target : null;
			guide.IsVisible = guide.Target != null;
			guide.IsSelected = false;
		}
	}
}
