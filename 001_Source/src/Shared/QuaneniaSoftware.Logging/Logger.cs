using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// Writes diagnostic messages for one category to <see cref="Trace"/>.
/// </summary>
public class Logger : ILogger
{
	private readonly string category;

	/// <summary>
	/// Initializes a new instance of the <see cref="Logger"/> class.
	/// </summary>
	/// <param name="type">The type whose name is the category of the messages.</param>
	internal Logger(Type type)
	{
		this.category = type.FullName ?? string.Empty;
	}

	/// <summary>
	/// Creates a logger for a type.
	/// </summary>
	/// <param name="type">The type whose name is the category of the messages.</param>
	/// <returns>The logger.</returns>
	public static Logger Create(Type type)
		=> LoggerFactory.DefaultInstance.CreateLogger(type);

	/// <summary>
	/// Starts a scope that logs the entry to and, when disposed, the exit from the calling member.
	/// </summary>
	/// <param name="memberName">The name of the calling member.</param>
	/// <returns>An object that ends the scope when disposed.</returns>
	public IDisposable? BeginScope([CallerMemberName] string? memberName = null)
	{
		Trace.WriteLine($"{memberName} enter", this.category);
		Trace.Indent();
		return new Scope(this.category, memberName);
	}

	/// <summary>
	/// Logs an error with the exception that caused it.
	/// </summary>
	/// <param name="exception">The exception.</param>
	/// <param name="message">The message.</param>
	public void LogError(Exception exception, string message)
		=> Trace.TraceError("{0}: {1} {2}", this.category, message, exception);

	/// <summary>
	/// Logs a warning.
	/// </summary>
	/// <param name="format">The composite format string of the message.</param>
	/// <param name="args">The format arguments.</param>
	public void LogWarning(string format, params object?[] args)
		=> Trace.TraceWarning("{0}: {1}", this.category, string.Format(CultureInfo.InvariantCulture, format, args));

	private sealed class Scope : IDisposable
	{
		private readonly string category;
		private readonly string? memberName;

		public Scope(string category, string? memberName)
		{
			this.category = category;
			this.memberName = memberName;
		}

		public void Dispose()
		{
			Trace.Unindent();
			Trace.WriteLine($"{this.memberName} exit", this.category);
		}
	}
}
