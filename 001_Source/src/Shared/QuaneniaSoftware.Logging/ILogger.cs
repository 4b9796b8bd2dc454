using System;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// Writes diagnostic messages for one category (usually a type).
/// </summary>
public interface ILogger
{
	/// <summary>
	/// Starts a scope that logs the entry to and, when disposed, the exit from the calling member.
	/// </summary>
	/// <param name="memberName">The name of the calling member.</param>
	/// <returns>An object that ends the scope when disposed.</returns>
	IDisposable? BeginScope(string? memberName = null);

	/// <summary>
	/// Logs an error with the exception that caused it.
	/// </summary>
	/// <param name="exception">The exception.</param>
	/// <param name="message">The message.</param>
	void LogError(Exception exception, string message);

	/// <summary>
	/// Logs a warning.
	/// </summary>
	/// <param name="format">The composite format string of the message.</param>
	/// <param name="args">The format arguments.</param>
	void LogWarning(string format, params object?[] args);
}
