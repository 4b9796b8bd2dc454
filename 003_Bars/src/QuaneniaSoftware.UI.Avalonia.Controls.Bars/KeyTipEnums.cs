using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the keyboard shortcuts that enter key tip mode.
/// </summary>
[Flags]
public enum KeyTipModeShortcuts
{
	/// <summary>No shortcut.</summary>
	None = 0,

	/// <summary>The F10 key.</summary>
	F10 = 1,

	/// <summary>The left Alt key.</summary>
	LeftAlt = 2,

	/// <summary>The right Alt key.</summary>
	RightAlt = 4,

	/// <summary>All shortcuts.</summary>
	All = F10 | LeftAlt | RightAlt,
}

/// <summary>
/// Specifies how a key tip is aligned horizontally to its target.
/// </summary>
public enum KeyTipHorizontalAlignment
{
	/// <summary>The key tip's left edge is at the target's left edge.</summary>
	KeyTipLeftAtTargetLeft,

	/// <summary>The key tip's left edge is at the target's center.</summary>
	KeyTipLeftAtTargetCenter,

	/// <summary>The key tip's left edge is at the target's right edge.</summary>
	KeyTipLeftAtTargetRight,

	/// <summary>The key tip's center is at the target's left edge.</summary>
	KeyTipCenterAtTargetLeft,

	/// <summary>The key tip's center is at the target's center.</summary>
	KeyTipCenterAtTargetCenter,

	/// <summary>The key tip's center is at the target's right edge.</summary>
	KeyTipCenterAtTargetRight,

	/// <summary>The key tip's right edge is at the target's left edge.</summary>
	KeyTipRightAtTargetLeft,

	/// <summary>The key tip's right edge is at the target's center.</summary>
	KeyTipRightAtTargetCenter,

	/// <summary>The key tip's right edge is at the target's right edge.</summary>
	KeyTipRightAtTargetRight,
}

/// <summary>
/// Specifies how a key tip is aligned vertically to its target.
/// </summary>
public enum KeyTipVerticalAlignment
{
	/// <summary>The key tip's top edge is at the target's top edge.</summary>
	KeyTipTopAtTargetTop,

	/// <summary>The key tip's top edge is at the target's center.</summary>
	KeyTipTopAtTargetCenter,

	/// <summary>The key tip's top edge is at the target's bottom edge.</summary>
	KeyTipTopAtTargetBottom,

	/// <summary>The key tip's center is at the target's top edge.</summary>
	KeyTipCenterAtTargetTop,

	/// <summary>The key tip's center is at the target's center.</summary>
	KeyTipCenterAtTargetCenter,

	/// <summary>The key tip's center is at the target's bottom edge.</summary>
	KeyTipCenterAtTargetBottom,

	/// <summary>The key tip's bottom edge is at the target's top edge.</summary>
	KeyTipBottomAtTargetTop,

	/// <summary>The key tip's bottom edge is at the target's center.</summary>
	KeyTipBottomAtTargetCenter,

	/// <summary>The key tip's bottom edge is at the target's bottom edge.</summary>
	KeyTipBottomAtTargetBottom,
}
