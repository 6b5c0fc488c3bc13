namespace BraneDor.Core.Utilities
{
	/// <summary>
	/// What one factory asks another about a constructor parameter type: whether it can create it.
	/// </summary>
	public interface IFactoryExtension
	{
		bool TryReady();
	}
}
