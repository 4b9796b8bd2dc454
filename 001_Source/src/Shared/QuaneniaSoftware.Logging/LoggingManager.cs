using System;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// Gives access to the loggers of <see cref="LoggerFactory.DefaultInstance"/>.
/// </summary>
public static class LoggingManager
{
	/// <summary>
	/// Gets a logger for a type.
	/// </summary>
	/// <param name="type">The type whose name is the category of the messages.</param>
	/// <returns>The logger.</returns>
	public static Logger? GetLogger(Type type)
		=> LoggerFactory.DefaultInstance.CreateLogger(type);
}
