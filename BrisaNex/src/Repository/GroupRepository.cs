using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

namespace BrisaNex.Repository
{
	/// <summary>
	/// Класс для реализации шаблона - Object Repository с группировкой объектов
	/// </summary>
	[Export(typeof(IGroupRepository<IRepositoryItem>))]
	[Export(typeof(IRepository<IRepositoryItem>))]
	public class GroupRepository : RepositoryBase, IGroupRepository<IRepositoryItem>
	{
		/// <summary>
		/// Класс для реализации шаблона - Object Repository с группировкой объектов
		/// </summary>
		public GroupRepository()
		{
			// Groups hold item references only; the item itself lives in Items, so a group entry
			// can outlive the item after a direct RemoveItem call.
			Groups = new Dictionary<string, List<IRepositoryItem>>();
		}

		/// <summary>
		/// Группы элементов в репозитории
		/// </summary>
		protected Dictionary<string, List<IRepositoryItem>> Groups { get; set; }

		/// <summary>
		/// Добавляет в репозиторий новый элемент с указованным ключом
		/// и помещает его в указанную группу
		/// </summary>
		/// <param name="item">Элемент, в котором хранится данные</param>
		/// <param name="key">Ключ для доступа к элементу</param>
		/// <param name="groupName">Группа, в которую нужно поместить элемент</param>
		public void AddItemToGroup(IRepositoryItem item, string key, string groupName)
		{
			// добавляет элемент в репозиторий
			AddItem(item, key);

			// добавляем элемент в группу
			InnerAddToGroup(item, groupName);
		}


		/// <summary>
		/// Добавляет в репозиторий новый элемент и помещает его в указанную группу
		/// </summary>
		/// <param name="item">Элемент, в котором хранится данные</param>
		/// <param name="groupName">Группа, в которую нужно поместить элемент</param>
		/// <returns>Ключ для доступа к элементу</returns>
		public string AddItemToGroup(IRepositoryItem item, string groupName)
		{
			// добавляет элемент в репозиторий
			// и возвращает ключ для доступа к элменту
			var key = AddItem(item);

			// добавляем элемент в группу
			InnerAddToGroup(item, groupName);

			return key;
		}

		/// <summary>
		/// Создает объект хранениея, сохраняет его в репозитории и добавляет в группу
		/// </summary>
		/// <typeparam name="TValue">Тип объекта, который помещен в элемент репозитория</typeparam>
		/// <param name="value">Объект, который будет помещен в элемент репозитория</param>
		/// <param name="groupName">Имя группы, в которую нужно поместить элемент</param>
		public IRepositoryItem<TValue> AddRepositoryItemToGroup<TValue>(TValue value, string groupName)
		{
			// The item gets a generated key before it joins the group, so it is always reachable
			// by key as well.
			IRepositoryItem<TValue> item = AddRepositoryItem(value);

			// добавляем элемент в группу
			InnerAddToGroup(item, groupName);

			return item;
		}

		/// <summary>
		/// Очищает группу и удаляет все объекты, входящие в эту группу из репозитория
		/// </summary>
		public void ClearGroup(string groupName)
		{
			// если группа существует
			if (Groups.Keys.Contains(groupName))
			{
				// Items are removed through their own RepositoryKey, so group members already
				// removed from the repository are skipped without error.
				List<IRepositoryItem> items = Groups[groupName];

				// RemoveItem changes only the Items dictionary and the item, not this list, so
				// enumerating the list here does not invalidate the enumerator.
				foreach (var item in items)
				{
					// удаляем все объекты из репозитория
					RemoveItem(item);
				}

				// очищаем группу
				items.Clear();

				// и удаляем группу
				Groups.Remove(groupName);
			}
		}

		/// <summary>
		/// Возвращает все объекты из указанной группы
		/// </summary>
		public IEnumerable<IRepositoryItem> GetGroup(string groupName)
		{
			List<IRepositoryItem> items = null;
			if (Groups.Keys.Contains(groupName))
			{
				items = Groups[groupName];
			}

			// Returns null, not an empty sequence, for an unknown group; the returned list is the
			// live group, so changes made through a cast affect the repository.
			return items;
		}

		/// <summary>
		/// Получает существующую группу, а если она не существует то создает ее
		/// </summary>
		private List<IRepositoryItem> GetOrCreateGroup(string groupName)
		{
			List<IRepositoryItem> items;
			if (Groups.Keys.Contains(groupName))
			{
				items = Groups[groupName];
			}
			else
			{
				items = new List<IRepositoryItem>();
				Groups.Add(groupName, items);
			}

			return items;
		}

		/// <summary>
		/// Помещает объект в указанную группу
		/// </summary>
		private void InnerAddToGroup(IRepositoryItem item, string groupName)
		{
			// If the repository add threw earlier, execution never reaches here, so a group never
			// receives an item that failed to be stored.
			List<IRepositoryItem> items = GetOrCreateGroup(groupName);
			// No duplicate check is made, so adding the same item twice lists it twice; ClearGroup
			// then tolerates the second entry because its key is already empty.
			items.Add(item);
		}
	}
}
