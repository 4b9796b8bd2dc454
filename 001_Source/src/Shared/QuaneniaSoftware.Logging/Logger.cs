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
		this.category = type?.FullName ?? string.Empty;
	}

	/// <summary>
	/// Creates a logger for a type.
	/// </summary>
	/// <param name="type">The type whose name is the category of the messages.</param>
	/// <returns>The logger.</returns>
	public static Logger Create(Type type)
		=> LoggerFactory.DefaultInstance.CreateLogger(type);

	/// <inheritdoc/>
	public IDisposable? BeginScope([CallerMemberName] string? memberName = null)
	{
		Trace.WriteLine($"{memberName} enter", this.category);
		Trace.Indent();
		return new Scope(this.category, memberName);
	}

	/// <inheritdoc/>
	public void LogError(Exception exception, string message)
		=> Trace.TraceError("{0}: {1} {2}", this.category, message, exception);

	/// <inheritdoc/>
	public void LogWarning(string format, params object?[] args)
		=> Trace.TraceWarning("{0}: {1}", this.category, string.Format(CultureInfo.InvariantCulture, format, args));

	private sealed class Scope : IDisposable
	{
		private readonly string category;
		private readonly string? memberName;
		private bool isDisposed;

		public Scope(string category, string? memberName)
		{
			this.category = category;
			this.memberName = memberName;
		}

		public void Dispose()
		{
			if (this.isDisposed)
				return;

			this.isDisposed = true;
			Trace.Unindent();
			Trace.WriteLine($"{this.memberName} exit", this.category);
		}
	}
}
