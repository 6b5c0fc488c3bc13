/*
 * Adds named groups to the keyed repository: items join a group under a given or returned key, and
 * a group can be listed or cleared.
 */
using System.Collections.Generic;

namespace BrisaNex.Repository
{
	/// <summary>
	/// Шаблон Object Repository с группировкой объектов
	/// </summary>
	public interface IGroupRepository<T> : IRepository<T>
	{
		void AddItemToGroup(T item, string key, string groupName);

		string AddItemToGroup(T item, string groupName);

		IRepositoryItem<TValue> AddRepositoryItemToGroup<TValue>(TValue value, string groupName);

		void ClearGroup(string groupName);

		IEnumerable<T> GetGroup(string groupName);
	}
}
