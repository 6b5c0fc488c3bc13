using System;

namespace BraneDor.Repository.Database.Model
{
    /// <summary>
    /// Репозиторий ошибок
    /// </summary>
    public interface IEventEntity : IEntity
    {
        /// <summary>
        /// Тип
        /// </summary>
        string Type { get; set; }

        /// <summary>
        /// Дата
        /// </summary>
        DateTime EventDate { get; set; }

        /// <summary>
        /// Идентификатор объекта вызывающего запись
        /// </summary>
        string EntityId { get; set; }

        /// <summary>
        /// Тип объекта вызывающего запись
        /// </summary>
        string EntityType { get; set; }

        /// <summary>
        /// Пользователь вызванший запись
        /// </summary>
        string User { get; set; }

        /// <summary>
        /// Комментарии
        /// </summary>
        string Comments { get; set; }
    }
}
