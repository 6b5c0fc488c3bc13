/*
 * Finds a concrete class that implements T by scanning assembly files on disk, then creates an
 * instance of it with its parameterless constructor. The NewInstance overloads look types up
 * through LoadModule, which walks candidate folders, and through GetTypes. GetTypes matches files
 * by a search pattern, reuses or loads each assembly, and filters its classes by interface or by
 * name. The last type resolved is kept in a static field shared by both string-based NewInstance
 * overloads; as a static of a generic class it is separate for each T, and every lookup replaces
 * it, even with null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BraneDor.Factory
{
    public class FactoryBase<T> where T : class
    {
        /// <summary>
        /// Last type resolved for this T; it is null until a lookup runs, or after a lookup found
        /// nothing.
        /// </summary>
        private static Type _type;

        /// <summary>
        /// Создание экземпляра типа
        /// </summary>
        /// <param name="type">Тип</param>
        /// <param name="filter">Фильтр поиска сборки</param>
        public static T NewInstance(string type, string filter)
        {
            // The cache hits only when filter equals the cached assembly's file name, so a
            // wildcard pattern such as "*.dll" always triggers a new scan.
            if (_type != null && _type.Name.ToLower() == type.ToLower() && _type.Module.Assembly.ManifestModule.Name.ToLower() == filter.ToLower())
            {
                return NewInstance(_type);
            }

            var baseType = typeof(T).Name;

            IEnumerable<Type> module;

            if (!baseType.IsNullOrEmpty())
            {
                // Looks for non-abstract classes that implement an interface named like T.
                // LoadModule stops at the first folder with any match (base, then bin, then
                // install path) and throws if none has one. An empty type accepts any match.
                module = LoadModule(filter, baseType, true)
                    .Where(r => type.IsNullOrEmpty() || r.Name == type);

                // The first folder with implementers may lack the requested class, so bin and the
                // install folder are scanned together and filtered by name. If that is empty too,
                // the result below is null rather than an exception.
                if (!type.IsNullOrEmpty() && !module.Any())
                {
                    module = GetTypes(filter, baseType, new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin")), true)
                        .Concat(GetTypes(filter, baseType, new DirectoryInfo(BraneDorConfiguration.GetBraneDorPath()), true))
                        .Where(r => r.Name == type);
                }
            }
            else
            {
                module = LoadModule(filter, type);
            }

            // The type is cached before the instance is created, so a failed lookup leaves _type
            // null and the next call scans again.
            _type = module.FirstOrDefault();

            return NewInstance(_type);
        }

        /// <summary>
        /// Создание экземпляра типа
        /// </summary>
        /// <param name="type">Тип</param>
        /// <param name="filter">Фильтр поиска сборки</param>
        protected static T NewInstance(string type, string filter, DirectoryInfo baseDirectory)
        {
            // The cached type is reused only when both its name and its assembly file name match,
            // compared case-insensitively.
            if (_type != null && string.Equals(_type.Name, type, StringComparison.OrdinalIgnoreCase) && string.Equals(_type.Module.Assembly.ManifestModule.Name, filter, StringComparison.OrdinalIgnoreCase))
            {
                return NewInstance(_type);
            }

            // Uses the full name of T, which GetInterface also accepts, and searches only
            // baseDirectory.
            var baseType = typeof(T).FullName;

            IEnumerable<Type> module;

            if (!baseType.IsNullOrEmpty())
            {
                // ToList runs the scan immediately. Unlike the public overload, nothing is thrown
                // when no class matches; the result is simply null.
                module = LoadModule(filter, baseType, baseDirectory, true)
                    .ToList()
                    .Where(r => type.IsNullOrEmpty() || r.Name == type);
            }
            else
            {
                module = LoadModule(filter, type, baseDirectory);
            }

            _type = module.FirstOrDefault();

            return NewInstance(_type);
        }

        /// <summary>
        /// Создание экземпляра типа
        /// </summary>
        internal static T NewInstance(Type type)
        {
            if (type != null)
            {
                // Requires a public parameterless constructor, and exceptions from CreateInstance
                // propagate to the caller. A null type yields null.
                return (T)Activator.CreateInstance(type);
            }

            return default(T);
        }

        /// <summary>
        /// Загрузка модуля
        /// </summary>
        /// <param name="filter">Фильтр</param>
        /// <param name="type">Тип</param>
        protected static IEnumerable<Type> LoadModule(string filter, string type, bool isInterface = false)
        {
            // Stays null when type is empty, which leads to the exception below.
            List<Type> baseTypes = null;

            if (!type.IsNullOrEmpty())
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

                baseTypes = GetTypes(filter, type, directory, isInterface);

                if (!baseTypes.Any())
                {
                    directory = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin"));

                    baseTypes = GetTypes(filter, type, directory, isInterface);

                    if (!baseTypes.Any())
                    {
                        // GetBraneDorPath() without a file name gives the first registered add-in
                        // folder, or bin under the base when none is registered.
                        directory = new DirectoryInfo(BraneDorConfiguration.GetBraneDorPath());

                        baseTypes = GetTypes(filter, type, directory, isInterface);
                    }
                }
            }

            if (baseTypes == null || !baseTypes.Any())
            {
                // The message holds the searched type, the application base and the install path,
                // so a failed lookup can be traced.
                throw new Exception(type + " base-" + AppDomain.CurrentDomain.BaseDirectory + " path-" + BraneDorConfiguration.GetBraneDorPath());
            }

            return baseTypes;
        }

        /// <summary>
        /// Загрузка модуля
        /// </summary>
        /// <param name="filter">Фильтр</param>
        /// <param name="type">Тип</param>
        protected static IEnumerable<Type> LoadModule(string filter, string type, DirectoryInfo baseDirectory, bool isInterface = false)
        {
            if (!type.IsNullOrEmpty())
            {
                return GetTypes(filter, type, baseDirectory, isInterface);
            }

            // An empty type yields null, not an empty sequence.
            return null;
        }

        /// <summary>
        /// Получить типы из файлов
        /// </summary>
        /// <param name="filter">Фильтр файлов</param>
        /// <param name="type">Имя типа</param>
        /// <param name="directory">Директория</param>
        /// <param name="isInterface">Признак что тип - интерфейс</param>
        /// <returns>Типы</returns>
        internal static List<Type> GetTypes(string filter, string type, DirectoryInfo directory, bool isInterface = false)
        {
            List<Type> types = new List<Type>();

            Logger.WriteInfo("Start " + filter + " " + type + " " + directory.FullName + " " + isInterface);

            // A missing folder is not an error; the result is simply empty.
            if (!directory.Exists)
            {
                return types;
            }

            // The snapshot is taken once per call. Dynamic assemblies are left out because they
            // have no file location to compare.
            var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies()
                            .Where(o => !o.IsDynamic).ToList();

            // filter is a file search pattern. Each matching file is handled on its own, and any
            // failure is logged and that file skipped so the scan goes on.
            foreach (var file in directory.GetFiles(filter))
            {
                try
                {
                    // An assembly already loaded from a file with the same name, ignoring case, is
                    // reused instead of being loaded again. Among several, the one with the
                    // longest Location wins.
                    var l = loadedAssembly.Where(o => string.Compare(Path.GetFileName(o.Location), file.Name, StringComparison.OrdinalIgnoreCase) == 0).ToList();
                    var loaded = l.OrderByDescending(o => o.Location.Length).FirstOrDefault();

                    if (loaded == null)
                    {
                        // The file is loaded by path first only to read its name. Types are then
                        // taken from the assembly that AppDomain.Load returns for that name.
                        var la = Assembly.LoadFile(file.FullName);
                        loaded = AppDomain.CurrentDomain.Load(la.GetName());
                    }

                    var t = loaded.GetTypes()
                        .Where(o => !o.IsAbstract
                        && o.IsClass);

                    // With isInterface, a class qualifies if it implements an interface named
                    // type. Otherwise its simple name must equal type exactly, including case.
                    types.AddRange(isInterface ? t.Where(o => o.GetInterface(type) != null)
                        : t.Where(o => o.Name == type));
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // A type-load failure drops the whole file, and each loader exception is
                    // appended so the log shows why.
                    StringBuilder sb = new StringBuilder();

                    if (ex.LoaderExceptions != null)
                    {
                        foreach (Exception exSub in ex.LoaderExceptions)
                        {
                            sb.AppendLine(exSub.ToString());
                        }
                    }

                    Logger.WriteFatal(ex + Environment.NewLine + sb);
                }
                catch (Exception ex)
                {
                    Logger.WriteFatal(ex.ToString());
                }
            }

            Logger.WriteInfo("Finish " + filter);

            return types;
        }

        /// <summary>
        /// Загрузка секции конфигурации
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="sectionName">Имя секции</param>
        protected static System.Configuration.ConfigurationSection LoadConfiguratonSection(string fileName, string sectionName)
        {
            // Uses the same folder search as BraneDorConfiguration.LoadConfiguraton, including its
            // FileNotFoundException.
            var config = BraneDorConfiguration.LoadConfiguraton(fileName);

            return config.GetSection(sectionName);
        }
    }
}
