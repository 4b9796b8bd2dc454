namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Generates key tip texts from the first letter or digit of a label.
/// </summary>
public class KeyTipTextGenerator : IKeyTipTextGenerator
{
	/// <summary>
	/// Generates a key tip text from a label.
	/// </summary>
	/// <param name="label">The label.</param>
	/// <returns>The first letter or digit of the label in upper case, or <c>null</c> if the label has none.</returns>
	public virtual string? FromLabel(string? label)
	{
		if (string.IsNullOrEmpty(label))
			return null;

		foreach (var c in label)
		{
			if (char.IsLetterOrDigit(c))
				return char.ToUpperInvariant(c).ToString();
		}

		return null;
	}
}
