namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies where an adornment, such as a <see cref="Badge"/>, is placed horizontally relative to the element it adorns.
/// </summary>
public enum AdornmentHorizontalAlignment
{
	/// <summary>Centred on the centre of the element.</summary>
	Center,

	/// <summary>Ending at the centre of the element.</summary>
	CenterLeft,

	/// <summary>Starting at the centre of the element.</summary>
	CenterRight,

	/// <summary>Centred on the left edge of the element.</summary>
	Left,

	/// <summary>Inside the element, along its left edge.</summary>
	LeftInside,

	/// <summary>Outside the element, along its left edge.</summary>
	LeftOutside,

	/// <summary>Centred on the right edge of the element.</summary>
	Right,

	/// <summary>Inside the element, along its right edge.</summary>
	RightInside,

	/// <summary>Outside the element, along its right edge.</summary>
	RightOutside,
}
