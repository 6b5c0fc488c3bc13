using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using BraneDor.Factory;
using BraneDor.Repository.Configuration;

namespace BraneDor.Repository.Factory
{
    /// <summary>
    /// Static cache of the database list and the default database read from IBraneDor.dll.config;
    /// every member shares this state.
    /// </summary>
    internal static class RepositoryConfig
    {
        private static System.Configuration.Configuration _configuration;
        private static DataBasesSection _section;
        private static List<DataBaseElement> _config;
        private static DataBaseElement _currentDataBase;
        private static string _defaultDataBase;
        private static Dictionary<Guid, string> _dataBaseCollection;

        /// <summary>
        /// Load configuration from app.config if need
        /// </summary>
        private static void DataBaseInit()
        {
            // Load dafaults database from app.config file
            if (_defaultDataBase.IsNullOrEmpty())
            {
                // The stored value must be a Guid string or empty; DefaultId parses it.
                _defaultDataBase = BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["DataBase"].Value;
            }

            // Load database collection
            if (_section == null)
            {
                _configuration = BraneDorConfiguration.LoadConfiguraton("IBraneDor.dll.config");
                _section = (DataBasesSection)_configuration.GetSection("DataBases");
            }

            // Each cache is filled only when it is empty, so an empty config list is reread on
            // every access.
            if (_config.IsNullOrEmpty())
            {
                _config = _section.Elements.GetElements().ToList();
            }

            // Fullfill databse collection casheѕ
            if (_dataBaseCollection.IsNullOrEmpty())
            {
                // Each Id must parse as a Guid and be unique, or building the dictionary throws.
                _dataBaseCollection = _config.ToDictionary(o => Guid.Parse(o.Id), v => v.Type);
            }
        }

        /// <summary>
        /// Get currency database array for databases menu
        /// </summary>
        internal static Dictionary<Guid, string> Collection
        {
            get
            {
                if (_dataBaseCollection.IsNullOrEmpty())
                {
                    DataBaseInit();
                }
                return _dataBaseCollection;
            }
        }

        internal static Guid DefaultId
        {
            get
            {
                if (_defaultDataBase.IsNullOrEmpty())
                {
                    DataBaseInit();
                }
                // An empty default maps to Guid.Empty rather than a parse error.
                if (_defaultDataBase.IsNullOrEmpty())
                {
                    return Guid.Empty;
                }
                return Guid.Parse(_defaultDataBase);
            }            
        }

        /// <summary>
        /// Get currency configuration for database menu
        /// </summary>
        internal static DataBaseElement Configuration
        {
            get
            {
                if (_config.IsNullOrEmpty())
                {
                    DataBaseInit();
                }
                if (_currentDataBase == null)
                {
                    //Get the default database
                    _currentDataBase = _config.FirstOrDefault(o => Guid.Parse(o.Id) == DefaultId);
                }
                return _currentDataBase;
            }
        }

        /// <summary>
        /// Collection of configuration for databases menu
        /// </summary>
        internal static IEnumerable<DataBaseElement> DataBaseCollection
        {
            get
            {
                if (_config.IsNullOrEmpty())
                {
                    DataBaseInit();
                }
                // Returns a copy, so callers cannot change the cached list.
                return _config.ToList();
            }
        }

        /// <summary>
        /// Reload configuration after abort current document
        /// </summary>
        internal static void ReloadConfiguration()
        {
            //Load dafaults database from app.config file
            _defaultDataBase = BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["DataBase"].Value;

            //Load database collection
            _configuration = BraneDorConfiguration.LoadConfiguraton("IBraneDor.dll.config");
            _section = (DataBasesSection)_configuration.GetSection("DataBases");
            // Replaces every cache, dropping unsaved adds, edits and removals.
            _config = _section.Elements.GetElements().ToList();

            // Fullfill databse collection casheѕ
            _dataBaseCollection = _config.ToDictionary(o => Guid.Parse(o.Id), v => v.Type);
            _currentDataBase = null;
        }

        /// <summary>
        /// Save current policy designer database
        /// </summary>
        /// <param name="value"></param>
        internal static void SaveDefaultDataBase(Guid value)
        {
            DataBaseInit();
            // Stored in upper case; Guid.Empty clears the setting.
            _defaultDataBase = value != Guid.Empty ? value.ToString().ToUpper() : string.Empty;
            _configuration.AppSettings.Settings["DataBase"].Value = _defaultDataBase;
            // Writes the configuration that also holds the database list, in full (Mono has no
            // ConfigurationElement.CurrentConfiguration, and its Modified mode leaves the
            // unchanged appSettings out of the file).
            _configuration.Save(ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// Add new DataBase element
        /// </summary>
        /// <param name="value">Value to add</param>
        internal static void AddDataBase(DataBaseElement value)
        {
            // Ids are compared case-insensitively; a duplicate is ignored silently.
            if (_config.Any(o => o.Id.ToLower() == value.Id.ToLower()))
            {
                return;
            }
            // The list and the section change together so that SaveDataBase persists the addition.
            _config.Add(value);
            _section.Elements.Add(value);
            _dataBaseCollection = _config.ToDictionary(o => Guid.Parse(o.Id), v => v.Type);
        }

        /// <summary>
        /// Remove data base from config collection;
        /// </summary>
        /// <param name="id">Data base code</param>
        internal static void RemoveDataBase(Guid id)
        {
            var dataBase = _config.FirstOrDefault(o => Guid.Parse(o.Id) == id);

            if (dataBase == null)
            {
                return;
            }
            _config.Remove(dataBase);
            _section.Elements.Remove(dataBase);
            // Keeps the dictionary in step with the list without rebuilding it.
            _dataBaseCollection.Remove(id);

        }

        /// <summary>
        /// Edit data base from config collection;
        /// </summary>
        /// <param name="value">Data base code</param>
        internal static void EditDataBase(DataBaseElement value)
        {
            var dataBase = _config.FirstOrDefault(o => o.Id.ToLower() == value.Id.ToLower());

            if (dataBase == null)
            {
                return;
            }
            // Copies only the fields shown, onto the cached element; Id stays as it was, and
            // nothing is written until SaveDataBase.
            dataBase.Name = value.Name;
            dataBase.ConnectionString = value.ConnectionString;
            dataBase.Type = value.Type;
            dataBase.Assembly = value.Assembly;
        }

        /// <summary>
        /// Save Confioguration for policies
        /// </summary>
        internal static void SaveDataBase()
        {
            //Save Configuration (in full, as SaveDefaultDataBase)
            _configuration.Save(ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// Set connection for database designer
        /// </summary>
        /// <param name="policyId">Current PolicyId</param>
        internal static void SetConfiguration(Guid policyId)
        {
            //Load database collection
            if (_config.IsNullOrEmpty())
            {
                DataBaseInit();
            }
            // Null when no database has this id; Configuration then falls back to the default
            // database.
            _currentDataBase = _config.FirstOrDefault(o => o.Id.ToLower() == policyId.ToString().ToLower());
        }

    }
}
