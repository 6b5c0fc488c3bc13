using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BraneDor.Factory;
using BraneDor.Repository.Configuration;
using BraneDor.Repository.Database;


namespace BraneDor.Repository.Factory
{
    /// <summary>
    /// Creates IDatabase instances from the configured entries; all state lives in
    /// RepositoryConfig, so every member here is static.
    /// </summary>
    public class RepositoryFactory : FactoryBase<IDatabase>
    {
        private const string RootDir = "%RootDirectory%";

        public static Guid DefaultRepositoryId
        {
            get { return RepositoryConfig.DefaultId; }
        }

        /// <summary>
        /// Идентификатор и Database type текущего репозитория
        /// </summary>
        public static KeyValuePair<Guid, string> CurrentRepository
        {
            // Throws if the configured Id is not a valid Guid.
            get { return new KeyValuePair<Guid, string>(Guid.Parse(RepositoryConfig.Configuration.Id),  RepositoryConfig.Configuration.Type); }
        }

        /// <summary>
        /// Коллекция репозиториев
        /// </summary>
        public static IEnumerable<DataBaseElement> DataBaseCollection
        {
            get { return RepositoryConfig.DataBaseCollection; }
        }

        /// <summary>
        /// Коллекция репозиториев
        /// </summary>
        public static Dictionary<Guid, string> RepositoryCollection
        {
            get { return RepositoryConfig.Collection; }
        }


        /// <summary>
        /// Установить репозиторий по идентификатору
        /// </summary>
        public static void SetRepository(Guid certId)
        {
            RepositoryConfig.SetConfiguration(certId);
        }

        /// <summary>
        /// Установить репозиторий по умолчанию
        /// </summary>
        public static void SetDefaultRepository()
        {
            RepositoryConfig.SetConfiguration(RepositoryConfig.DefaultId);
        }

        /// <summary>
        /// Обновить конфигурацию из файла конфигурации
        /// </summary>
        public static void ReloadConfiguration()
        {
            RepositoryConfig.ReloadConfiguration();
        }

        /// <summary>
        /// Сохранить репозиторий по умолчанию
        /// </summary>
        /// <param name="value">Идентификатор</param>
        public static void SaveDefaultDataBase(Guid value)
        {
            RepositoryConfig.SaveDefaultDataBase(value);
            // Saving a new default also switches the current configuration to it.
            RepositoryConfig.SetConfiguration(RepositoryConfig.DefaultId);
        }

        /// <summary>
        /// Добавить репозиторий
        /// </summary>
        public static void AddDataBase(DataBaseElement value)
        {
            RepositoryConfig.AddDataBase(value);
        }

        /// <summary>
        /// Удалить репозиторий по идентификатору
        /// </summary>
        public static void RemoveDataBase(Guid id)
        {
            RepositoryConfig.RemoveDataBase(id);
        }

        /// <summary>
        /// Изменить репозиторий
        /// </summary>
        public static void EditDataBase(DataBaseElement value)
        {
            RepositoryConfig.EditDataBase(value);
        }

        /// <summary>
        /// Созранить изменения в конфигурационном файле
        /// </summary>
        public static void SaveDataBase()
        {
            RepositoryConfig.SaveDataBase();
        }

        /// <summary>
        /// Создать экземпляр репозитория используя текущий адрес
        /// </summary>
        /// <returns>Database</returns>
        public static IDatabase NewInstance()
        {
            var currentDataBase = NewInstance(RepositoryConfig.Configuration.Type, RepositoryConfig.Configuration.Assembly);

            Logger.WriteInfo("Start connectionString");

            currentDataBase.ConnectionString = CheckDataBasePath(RepositoryConfig.Configuration.ConnectionString);

            Logger.WriteInfo("Finish connectionString");

            return currentDataBase;
        }

        /// <summary>
        /// Создать экземпляр репозитория по Id в файле конфигурации
        /// </summary>
        /// <param name="dataBaseId">Id репозитория в конфигурационном файле</param>
        /// <returns>Database</returns>
        public static IDatabase NewInstance(Guid dataBaseId)
        {
            Guid previousId;
            if (!Guid.TryParse(RepositoryConfig.Configuration?.Id, out previousId))
                previousId = RepositoryConfig.DefaultId;
            try
            {
                RepositoryConfig.SetConfiguration(dataBaseId);
                return NewInstance();
            }
            finally
            {
                // Switching back in finally restores the previously selected configuration even when creation
                // throws, so a failed lookup does not leave another entry selected.
                RepositoryConfig.SetConfiguration(previousId);
            }
        }

        /// <summary>
        /// Создать экземпляр репозитория, значения типа и сборки берутся из конфиг. файла
        /// </summary>
        /// <param name="connectionString">Строка подключения</param>
        /// <returns>Database</returns>
        public static IDatabase NewInstance(string connectionString)
        {
            var db = NewInstance();
            // Only the type and assembly come from the current configuration; the placeholder
            // expansion in CheckDataBasePath is still applied inside NewInstance() and then
            // overwritten here.
            db.ConnectionString = connectionString;
            return db;
        }

        /// <summary>
        /// Создать экземпляр репозитория
        /// </summary>
        /// <param name="databaseType">Тип  базы данных (SqlAzure, etc.)</param>
        /// <param name="assembly">Сборка со классом базы данных</param>
        /// <param name="connectionString">Строка подключения</param>
        /// <returns>Database</returns>
        public static IDatabase NewInstance(string databaseType, string assembly, string connectionString)
        {
            var db = NewInstance(databaseType, assembly);
            // This connection string is taken as given, without the placeholder expansion done in
            // NewInstance().
            db.ConnectionString = connectionString;
            return db;
        }

        /// <summary>
        /// Проверка и преобразование строки подключения
        /// </summary>
        /// <param name="connectionString">%RootDirectory%/App_Data/OfficeArt.sdf -> RootDirectory%/ProgramData/OfficeArt.sdf</param>
        private static string CheckDataBasePath(string connectionString)
        {
            // Strings without the placeholder are returned unchanged and no folder is created.
            if (!connectionString.Contains(RootDir))
                return connectionString;

            // Splitting on '=' keeps the placeholder inside the segment that follows the key, so
            // only that segment is rewritten.
            var options = connectionString.Split('=');
            var rootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Only the first segment holding the placeholder is replaced; later occurrences stay
            // as they are.
            var rootIndex = options.ToList().IndexOf(options.ToList().FirstOrDefault(o => o.Contains(RootDir)));
            // Example: "Data Source=%RootDirectory%\App\db.sdf" becomes "Data Source=" followed by
            // the common application data folder path and "\App\db.sdf".
            options[rootIndex] = options[rootIndex].Replace(RootDir, rootDirectory);

            // Проверка папки
            var dbFileInfo = new FileInfo(options[rootIndex]);
            // The folder is created before the connection is opened, because the file cannot be
            // created in a folder that does not exist.
            if (!dbFileInfo.Directory.Exists)
                dbFileInfo.Directory.Create();

            var builder = new StringBuilder();
            // Every segment gets a trailing '=' and Trim removes the last one, rejoining the
            // string; Trim also strips any '=' that was at either end of the original.
            options.ToList().ForEach(o => builder.Append(string.Format("{0}=", o)));
            return builder.ToString().Trim('=');
        }
    }
}
