/*
 * Items are kept under string keys: added under a given key or a returned one, removed by key or
 * by item, or wrapped as repository items.
 */
namespace BrisaNex.Repository
{
	/// <summary>
	/// Шаблон Object Repository: элементы под ключами
	/// </summary>
	public interface IRepository<T>
	{
		void ClearRepository();

		void AddItem(T item, string key);

		string AddItem(T item);

		T RemoveItem(string key);

		string RemoveItem(T item);

		T GetItem(string key);

		IRepositoryItem<TValue> AddRepositoryItem<TValue>(TValue value);

		IRepositoryItem<TValue> GetRepositoryItem<TValue>(string key);
	}
}
