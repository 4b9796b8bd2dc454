using System.Threading;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.Properties;

/// <summary>
/// Information about a product of the library, and its licence check.
/// </summary>
public abstract class AssemblyInfoBase
{
	private readonly string productName;
	private int isEvaluationReported;

	private protected AssemblyInfoBase(string productName)
	{
		this.productName = productName;
	}

	/// <summary>
	/// Checks the licence of the product for a control that uses it.
	/// No licence for the product exists, so the product runs in evaluation mode; this is reported once.
	/// </summary>
	/// <param name="control">The control that uses the product.</param>
	public void ValidateLicense(object control)
	{
		if (Interlocked.Exchange(ref this.isEvaluationReported, 1) == 0)
			LoggerFactory.DefaultInstance.CreateLogger(this.GetType()).LogWarning("{0} runs unlicensed in evaluation mode (first used by {1}).", this.productName, control?.GetType().Name);
	}
}
