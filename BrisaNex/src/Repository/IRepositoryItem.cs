namespace BrisaNex.Repository
{
	/// <summary>
	/// Элемент репозитория
	/// </summary>
	public interface IRepositoryItem
	{
		/// <summary>
		/// Ключ, под которым элемент хранится в репозитории (пустой, когда элемент удален)
		/// </summary>
		string RepositoryKey { get; set; }
	}

	/// <summary>
	/// Элемент репозитория, хранящий объект
	/// </summary>
	public interface IRepositoryItem<TValue> : IRepositoryItem
	{
		TValue Value { get; }
	}
}
