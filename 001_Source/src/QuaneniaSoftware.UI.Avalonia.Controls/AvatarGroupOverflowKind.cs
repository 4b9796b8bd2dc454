namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how an <see cref="AvatarGroup"/> shows the items that do not fit inline.
/// </summary>
public enum AvatarGroupOverflowKind
{
	/// <summary>Items are not overflowed.</summary>
	None,

	/// <summary>Items are moved to a popup, opened by a "+N" button.</summary>
	Popup,
}
