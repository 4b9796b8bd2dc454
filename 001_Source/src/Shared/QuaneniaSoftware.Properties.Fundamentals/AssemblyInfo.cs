using System.Threading;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Information about the Fundamentals product, and its licence check.
/// </summary>
public sealed class AssemblyInfo
{
	private int isEvaluationReported;

	private AssemblyInfo()
	{
	}

	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static AssemblyInfo Instance { get; } = new AssemblyInfo();

	/// <summary>
	/// Checks the licence of the product for a control that uses it.
	/// No licence for the product exists, so the product runs in evaluation mode; this is reported once.
	/// </summary>
	/// <param name="control">The control that uses the product.</param>
	public void ValidateLicense(object control)
	{
		if (Interlocked.Exchange(ref this.isEvaluationReported, 1) == 0)
			LoggerFactory.DefaultInstance.CreateLogger<AssemblyInfo>().LogWarning("{0} runs unlicensed in evaluation mode (first used by {1}).", "QuaneniaSoftware Fundamentals", control?.GetType().Name);
	}
}
