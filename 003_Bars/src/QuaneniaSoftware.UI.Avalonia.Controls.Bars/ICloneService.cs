namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a service that clones objects, such as bar items.
/// </summary>
public interface ICloneService
{
	/// <summary>
	/// Creates a clone of an object.
	/// </summary>
	/// <param name="original">The object to clone.</param>
	/// <returns>The clone, or <c>null</c> if the object cannot be cloned.</returns>
	object? CreateClone(object? original);

	/// <summary>
	/// Creates a clone of an object.
	/// </summary>
	/// <param name="original">The object to clone.</param>
	/// <param name="options">The options that control the cloning.</param>
	/// <returns>The clone, or <c>null</c> if the object cannot be cloned.</returns>
	object? CreateClone(object? original, CloneOptions? options);
}
