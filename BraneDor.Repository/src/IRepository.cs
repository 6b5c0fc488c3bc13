using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BraneDor.Repository
{
    /// <summary>
    /// Repository interface
    /// </summary>
    /// <typeparam name="T">Model</typeparam>
    public interface IRepository<T>
    {
        /// <summary>
        /// Есть запись в репозитории
        /// </summary>
        bool Exists { get; }

        /// <summary>
        /// Создать репозиторий
        /// </summary>
        void CreateRepository();

        /// <summary>
        /// Находит модель по первичному ключу
        /// </summary>
        /// <param name="id">ключ</param>
        /// <returns>Первая Запись в репозитории типа T или значение по умолчанию типа T</returns>
        T Find(int id);

        /// <summary>
        /// Получает все записи в репозитории.
        /// </summary>
        /// <returns>Все записи репозитория</returns>
        IEnumerable<T> FindAll();

        /// <summary>
        /// Находит записи в репозитории по условию.
        /// </summary>
        /// <param name="predicate">условие</param>
        /// <returns>Все записи удовлетворяющие условию</returns>
        IEnumerable<T> FindAll(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// LinqToEntity
        /// </summary>
        /// <param name="predicate">Выражение предиката для фильтрации последовательности</param>
        IQueryable<T> Where(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// Определяет, содержит ли последовательность элементы, удовлетворяющие условию.
        /// </summary>
        /// <param name="predicate">Выражение предиката для фильтрации последовательности.</param>
        /// <returns>Значение true, если в исходной последовательности есть элементы, которые проходят проверку в предикате, в противном случае — значение false.</returns>
        bool Any(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// Определяет, все ли элементы последовательности удовлетворяют условию.
        /// </summary>
        /// <param name="predicate">Функция для проверки каждого элемента на соответствие условию.</param>
        /// <returns>Значение true, если каждый элемент исходной последовательности проходит проверку в указанном предикате, в противном случае — значение false.</returns>
        bool All(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// Возвращает первый элемент последовательности.
        /// </summary>
        /// <returns>Первый элемент последовательности.</returns>
        T First();

        /// <summary>
        /// Возвращает первый элемент последовательности, удовлетворяющий определенному условию.
        /// </summary>
        /// <param name="predicate">Условие для проверки элементов.</param>
        /// <returns>Первый элемент последовательности, удовлетворяющий определенному условию.</returns>
        T First(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// Возвращает первый элемент последовательности.
        /// </summary>
        /// <returns>Null, если исходная последовательность не содержит элементов. Иначе — первый элемент в исходной последовательности.</returns>
        T FirstOrDefault();

        /// <summary>
        /// Возвращает первый элемент последовательности, удовлетворяющий определенному условию.
        /// </summary>
        T FirstOrDefault(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// Удаляет по первичному ключу данные из репозитория
        /// </summary>
        /// <param name="id">первичный ключ</param>
        void Remove(int id);

        /// <summary>
        /// Удаляет данные из репозитория
        /// </summary>
        /// <param name="item">Модель данных</param>
        void Remove(T item);

        /// <summary>
        /// Удаляет данные из репозитория по условию
        /// </summary>
        /// <param name="predicate">Условие для удаления записей</param>
        void Remove(Expression<System.Func<T, bool>> predicate);

        /// <summary>
        /// Добавляет данные в репозиторий
        /// </summary>
        /// <param name="item">Модель</param>
        void Add(T item);

        /// <summary>
        /// Добавляет данные в репозиторий
        /// </summary>
        /// <param name="items">Коллекция моделей</param>
        void AddRange(IEnumerable<T> items);

        /// <summary>
        /// Создать модель данных из репозитория
        /// </summary>
        /// <param name="parameters">Параметры для заполнения</param>
        /// <returns>Модель данных</returns>
        T Create(IEnumerable<EntityProperty> parameters = null);

        /// <summary>
        /// Редактировать данные в репозитории
        /// </summary>
        /// <param name="item">Модель данных</param>
        /// <param name="parameters">Параметры для редактирования</param>
        void Edit(T item, IEnumerable<EntityProperty> parameters = null);

        /// <summary>
        /// Свойства модели данных для работы репозитория
        /// </summary>
        IEnumerable<EntityProperty> GetEntityProperties();

        /// <summary>
        /// Сохранить изменения в репозитории
        /// </summary>
        void SaveChanges();
    }
}
