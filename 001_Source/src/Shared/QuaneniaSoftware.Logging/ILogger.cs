namespace QuaneniaSoftware.Logging;

/// <summary>
/// Writes diagnostic messages for one category (usually a type).
/// </summary>
public interface ILogger
{
}
