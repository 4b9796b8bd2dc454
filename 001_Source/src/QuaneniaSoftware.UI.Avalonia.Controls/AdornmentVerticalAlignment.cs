namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies where an adornment, such as a <see cref="Badge"/>, is placed vertically relative to the element it adorns.
/// </summary>
public enum AdornmentVerticalAlignment
{
	/// <summary>Centred on the centre of the element.</summary>
	Center,

	/// <summary>Ending at the centre of the element.</summary>
	CenterTop,

	/// <summary>Starting at the centre of the element.</summary>
	CenterBottom,

	/// <summary>Centred on the top edge of the element.</summary>
	Top,

	/// <summary>Inside the element, along its top edge.</summary>
	TopInside,

	/// <summary>Outside the element, along its top edge.</summary>
	TopOutside,

	/// <summary>Centred on the bottom edge of the element.</summary>
	Bottom,

	/// <summary>Inside the element, along its bottom edge.</summary>
	BottomInside,

	/// <summary>Outside the element, along its bottom edge.</summary>
	BottomOutside,
}
