using System.Reflection;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for reading assembly metadata.
/// </summary>
public static class AssemblyMetadataExtensions
{
	/// <summary>
	/// Gets the title of an assembly.
	/// </summary>
	/// <param name="assembly">The assembly.</param>
	/// <returns>The value of its <see cref="AssemblyTitleAttribute"/>, or <c>null</c>.</returns>
	public static string? GetTitleMetadata(this Assembly assembly)
		=> assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
}
