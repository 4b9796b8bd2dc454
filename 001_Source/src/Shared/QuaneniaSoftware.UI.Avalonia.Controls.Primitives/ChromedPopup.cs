using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a <see cref="Popup"/> whose <see cref="Popup.Child"/> is chrome (decorators such as a border and a
/// <see cref="ShadowChrome"/>) around the actual content.
/// </summary>
public class ChromedPopup : Popup
{
	/// <summary>
	/// Gets the content within the popup's chrome: the first control within <see cref="Popup.Child"/> that is not a decorator.
	/// </summary>
	public Control? ChromeChild
	{
		get
		{
			var child = this.Child;
			while (child is Decorator decorator)
				child = decorator.Child;
			return child;
		}
	}
}
