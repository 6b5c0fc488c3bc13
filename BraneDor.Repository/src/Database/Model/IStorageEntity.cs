using System;
using System.IO;
using BraneDor.Repository.FileStorage;

namespace BraneDor.Repository.Database.Model
{
    /// <summary>
    /// Файловый репозиторий
    /// </summary>
    public interface IStorageEntity : IEntity
    {
        /// <summary>
        /// Файл
        /// </summary>
        FileInfo File { get; }

        /// <summary>
        /// Тип
        /// </summary>
        string Type { get; set; }

        /// <summary>
        /// Оригинальное наименование
        /// </summary>
        string OriginalName { get; set; }

        /// <summary>
        /// Дата загрузки
        /// </summary>
        DateTime UploadingFileDate { get; set; }

        /// <summary>
        /// Статус файла
        /// </summary>
        EFileStatus FileStatus { get; set; }

        /// <summary>
        /// Коментарии
        /// </summary>
        string Comments { get; set; }
    }
}
