namespace BrisaNex.Repository
{
	/// <summary>
	/// Элемент репозитория, хранящий объект
	/// </summary>
	public class RepositoryItem<TValue> : IRepositoryItem<TValue>
	{
		public RepositoryItem(TValue value)
		{
			Value = value;
		}

		public string RepositoryKey { get; set; }

		public TValue Value { get; private set; }
	}
}
