namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents the base class of the objects that carry out a pointer manipulation, such as a splitter drag.
/// </summary>
internal abstract class ManipulationBase
{
}
