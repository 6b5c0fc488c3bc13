namespace BraneDor.Core.Utilities
{
	/// <summary>
	/// Marks a type that Factory must not hand out as a singleton.
	/// </summary>
	public interface IFactoryRestrictSingleton
	{
	}
}
