namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Information about the Fundamentals product, and its licence check.
/// </summary>
public sealed class AssemblyInfo : AssemblyInfoBase
{
	private AssemblyInfo()
		: base("QuaneniaSoftware Fundamentals")
	{
	}

	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static AssemblyInfo Instance { get; } = new AssemblyInfo();
}
