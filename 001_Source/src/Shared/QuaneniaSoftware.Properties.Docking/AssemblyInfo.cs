namespace QuaneniaSoftware.Properties.Docking;

/// <summary>
/// Information about the Docking product, and its licence check.
/// </summary>
public sealed class AssemblyInfo : AssemblyInfoBase
{
	private AssemblyInfo()
		: base("QuaneniaSoftware Docking")
	{
	}

	/// <summary>
	/// Gets the single instance.
	/// </summary>
	public static AssemblyInfo Instance { get; } = new AssemblyInfo();
}
