namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for objects.
/// </summary>
public static class ObjectExtensions
{
	/// <summary>
	/// Casts an object to a type, or returns <c>null</c> if it is not of that type.
	/// </summary>
	/// <typeparam name="T">The type.</typeparam>
	/// <param name="value">The object.</param>
	/// <returns>The object as <typeparamref name="T"/>, or <c>null</c>.</returns>
	public static T? As<T>(this object? value)
		where T : class
		=> value as T;
}
