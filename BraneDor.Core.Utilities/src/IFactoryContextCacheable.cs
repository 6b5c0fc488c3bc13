namespace BraneDor.Core.Utilities
{
	/// <summary>
	/// Marks a type whose instance Factory keeps in the context items and hands out again.
	/// </summary>
	public interface IFactoryContextCacheable
	{
	}
}
