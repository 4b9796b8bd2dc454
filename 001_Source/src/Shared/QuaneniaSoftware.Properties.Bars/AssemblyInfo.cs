namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Information about the Bars product, and its licence check.
/// </summary>
public sealed class AssemblyInfo : AssemblyInfoBase
{
	private AssemblyInfo()
		: base("QuaneniaSoftware Bars")
	{
	}

	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static AssemblyInfo Instance { get; } = new AssemblyInfo();
}
