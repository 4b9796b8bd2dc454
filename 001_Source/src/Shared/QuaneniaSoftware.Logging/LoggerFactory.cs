using System;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// Creates <see cref="Logger"/> instances.
/// </summary>
public class LoggerFactory
{
	/// <summary>
	/// Gets the factory used by the library.
	/// </summary>
	public static LoggerFactory DefaultInstance { get; } = new LoggerFactory();

	/// <summary>
	/// Creates a logger for a type.
	/// </summary>
	/// <param name="type">The type whose name is the category of the messages.</param>
	/// <returns>The logger.</returns>
	public Logger CreateLogger(Type type)
		=> new Logger(type);

	/// <summary>
	/// Creates a logger for a type.
	/// </summary>
	/// <typeparam name="T">The type whose name is the category of the messages.</typeparam>
	/// <returns>The logger.</returns>
	public Logger CreateLogger<T>()
		=> this.CreateLogger(typeof(T));
}
