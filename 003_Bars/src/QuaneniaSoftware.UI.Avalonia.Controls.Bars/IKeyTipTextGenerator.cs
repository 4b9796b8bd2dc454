namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a generator of key tip texts for controls that have none.
/// </summary>
public interface IKeyTipTextGenerator
{
	/// <summary>
	/// Generates a key tip text from a label.
	/// </summary>
	/// <param name="label">The label.</param>
	/// <returns>A key tip text of one to three letters or digits, or <c>null</c> if none can be made.</returns>
	string? FromLabel(string? label);
}
