using System;
using System.Collections.Generic;

namespace BrisaNex.Repository
{
	/// <summary>
	/// Базовый класс для реализации шаблона - Object Repository
	/// </summary>
	public class RepositoryBase:IRepository<IRepositoryItem>, IObjectRepository<IRepositoryItem>
	{
		/// <summary>
		/// Базовый класс для реализации шаблона - Object Repository
		/// </summary>
		public RepositoryBase()
		{
			// Keys are compared with the default ordinal, case-sensitive string comparer, so "A"
			// and "a" are distinct keys.
			Items = new Dictionary<string, IRepositoryItem>();
		}

		/// <summary>
		/// Элементы репозитория
		/// </summary>
		protected Dictionary<string, IRepositoryItem> Items { get; set; }

		/// <summary>
		/// Полностью очищает репозиторий
		/// </summary>
		public void ClearRepository()
		{
			if (Items != null && Items.Count > 0)
			{
				Items.Clear();
			}
		}

		/// <summary>
		/// Добавляет в репозиторий новый элемент
		/// </summary>
		/// <param name="item">Элемент, в котором хранится данные</param>
		/// <param name="key">Ключ для доступа к элементу, при успешном добавлении значение ключа будет записано в item.RepositoryKey</param>
		public void AddItem(IRepositoryItem item, string key)
		{
			// Add throws ArgumentException on a duplicate key and ArgumentNullException on a null
			// key; in both cases the item's RepositoryKey is left unchanged because it is set only
			// after a successful add.
			Items.Add(key, item);
			item.RepositoryKey = key;
		}

		/// <summary>
		/// Добавляет в репозиторий новый элемент и создает ключ для доступа к элементу
		/// </summary>
		/// <param name="item">Элемент, в котором хранится данные</param>
		/// <returns>Ключ для доступа к элементу</returns>
		public string AddItem(IRepositoryItem item)
		{
			// создаем уникальный ключ
			string key = Guid.NewGuid().ToString();

			// добавляем элемент в репозиторий
			AddItem(item, key);

			// The key is a new Guid string such as "3f2504e0-4f89-11d3-9a0c-0305e82c3301", so a
			// collision with an existing key is practically impossible.
			return key;
		}

		/// <summary>
		/// Удаляет из репозитория элемент по ключу
		/// </summary>
		/// <param name="key">Ключ элемента</param>
		/// <returns>Элемент, который удалили</returns>
		public IRepositoryItem RemoveItem(string key)
		{
			// получаем элемент из коллекции
			IRepositoryItem removingItem = Items[key];
			// The indexer has already thrown KeyNotFoundException for an unknown key, so reaching
			// this check means the key exists and only a stored null value is skipped.
			if (removingItem != null)
			{
				// удаляем его
				Items.Remove(key);

				// и удаляем ссылку на репозиторий из самого объекта
				removingItem.RepositoryKey = String.Empty;
			}

			return removingItem;
		}

		/// <summary>
		/// Удаляет из репозитория элемент по ключу
		/// </summary>
		/// <param name="item">Элемент, который нужно удалить</param>
		/// <returns>Ключ элемента, который удалили</returns>
		public string RemoveItem(IRepositoryItem item)
		{
			// Returns null for a null item and returns the item's current key unchanged when that
			// key is empty or no longer present, so callers cannot tell a removal from a no-op by
			// the result alone.
			string key = null;
			if (item != null)
			{
				// получаем ключ для доступа к элементу
				key = item.RepositoryKey;

				if (!string.IsNullOrEmpty(key) && Items.ContainsKey(key))
				{
					// удаляем его
					Items.Remove(key);

					// и удаляем ссылку на репозиторий из самого объекта
					item.RepositoryKey = String.Empty;
				}
			}

			return key;
		}

		/// <summary>
		/// Возвращает объект по ключу
		/// </summary>
		/// <param name="key">Ключ для доступа к объекту</param>
		public IRepositoryItem GetItem(string key)
		{
			return Items[key];
		}

		/// <summary>
		/// Создает объект хранениея и сохраняет его в репозитории
		/// </summary>
		/// <typeparam name="TValue">Тип объекта, который помещен в элемент репозитория</typeparam>
		/// <param name="value">Объект, который будет помещен в элемент репозитория</param>
		public IRepositoryItem<TValue> AddRepositoryItem<TValue>(TValue value)
		{
			RepositoryItem<TValue> item = new RepositoryItem<TValue>(value);

			// добавит в контейнер, получив ключ для доступа к нему
			AddItem(item);

			return item;
		}


		/// <summary>
		/// Возвращает элемент репозитория по заольному ключу (key)
		/// </summary>
		/// <typeparam name="TValue">Тип объекта, который хранится в элементе репозитория</typeparam>
		/// <param name="key">Ключ для доступа к элементу репозитория</param>
		public IRepositoryItem<TValue> GetRepositoryItem<TValue>(string key)
		{
			try
			{
				// A stored item of another value type yields null rather than an exception,
				// because "as" does not throw on a type mismatch.
				return GetItem(key) as IRepositoryItem<TValue>;
			}
			catch (Exception e)
			{
				string message = string.Format("Не удалось получить объект репозитория. TValue = [{0}]; key = [{1}]", typeof(TValue), key);

				// Обертывается в KeyNotFoundException для сохранения совместимости с методом KeyValuePair.GetValue
				throw new KeyNotFoundException(message, e);
			}
		}


		/// <summary>
		/// Возвращает объект, хранящийся в репозитории
		/// </summary>
		public TResult GetItem<TResult>(string key) where TResult : class
		{
			// Throws KeyNotFoundException for an unknown key but returns null when the stored item
			// is not a TResult.
			TResult item = Items[key] as TResult;
			return item;
		}

	}
}
