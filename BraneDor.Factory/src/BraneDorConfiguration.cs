/*
 * Locates the add-in's install folder and its configuration files. Registry keys for the Word and
 * Excel add-ins are yielded lazily in a fixed order, and each key's Manifest value is cut down to
 * a folder path. GetBraneDorPath takes the first folder that qualifies, or falls back to the bin
 * folder under the application base. Configuration loading goes through
 * LoadExeConfigurationFileMap, which probes several folders in turn and builds a file map for
 * ConfigurationManager. Every public loader therefore shares the same search order and throws
 * FileNotFoundException when the file is found nowhere.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Microsoft.Win32;

namespace BraneDor.Factory
{
    public static class BraneDorConfiguration
    {
        /// <summary>
        /// Yields each add-in key that exists, in this fixed order: the Wow6432Node HKLM Word keys,
        /// then HKLM and HKCU pairs for each Word version, then the same pattern for Excel. Because
        /// this is an iterator, a key is opened only when enumeration reaches it, so a caller that
        /// stops early never opens the later ones. Missing keys are skipped, and when none exist
        /// the sequence is empty.
        /// </summary>
        private static IEnumerable<RegistryKey> BraneDorRegistryKeysCollection()
        {
            var key =
                                Registry.LocalMachine.OpenSubKey(
                                    @"SOFTWARE\Wow6432Node\Microsoft\Office\Word\Addins\BraneDor.Word2007");

            if (key != null)
            {
                yield return key;
            }

            key = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Wow6432Node\Microsoft\Office\Word\Addins\BraneDor.Word2010");

            if (key != null)
            {
                yield return key;
            }

            key = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Wow6432Node\Microsoft\Office\Word\Addins\BraneDor.Word2013");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Word\Addins\BraneDor.Word2007");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Office\Word\Addins\BraneDor.Word2007");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Word\Addins\BraneDor.Word2010");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Office\Word\Addins\BraneDor.Word2010");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Word\Addins\BraneDor.Word2013");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Office\Word\Addins\BraneDor.Word2013");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\Addins\BraneDor.Excel2007");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\Addins\BraneDor.Excel2010");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\Addins\BraneDor.Excel2013");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Excel\Addins\BraneDor.Excel2007");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Office\Excel\Addins\BraneDor.Excel2007");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Excel\Addins\BraneDor.Excel2010");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Office\Excel\Addins\BraneDor.Excel2010");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Office\Excel\Addins\BraneDor.Excel2013");

            if (key != null)
            {
                yield return key;
            }

            key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Office\Excel\Addins\BraneDor.Excel2013");

            if (key != null)
            {
                yield return key;
            }
        }

        private static string GetBraneDorPathFromRegistryKey(RegistryKey key)
        {
            // Throws if the key has no Manifest value. The path is everything before the last
            // "BraneDor." in it. For example, "C:\\App\\BraneDor.Word.vsto|vstolocal" gives
            // "C:\\App\\".
            string manifest = key.GetValue("Manifest").ToString();
            // Throws ArgumentOutOfRangeException if the manifest does not contain "BraneDor.".
            string path = manifest.Remove(manifest.LastIndexOf("BraneDor.", StringComparison.Ordinal));

            if (manifest.StartsWith("file", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(8);
            }

            return path;
        }

        /// <summary>
        /// Путь установки BraneDor
        /// </summary>
        /// <returns>Путь</returns>
        public static string GetBraneDorPath(string fileName = null)
        {
            // Keys are tried in the order BraneDorRegistryKeysCollection yields them. When
            // fileName.IsNullOrEmpty() holds, the first existing key wins outright; otherwise a
            // key counts only if fileName exists in its folder. A key whose Manifest value is
            // missing or lacks "BraneDor." throws here rather than being skipped.
            foreach (var key in BraneDorRegistryKeysCollection())
            {
                if (fileName.IsNullOrEmpty())
                {
                    return GetBraneDorPathFromRegistryKey(key);
                }
                else
                {
                    var path = GetBraneDorPathFromRegistryKey(key);
                    var newFileName = Path.Combine(path, fileName);

                    if (File.Exists(newFileName))
                    {
                        return path;
                    }
                }
            }

            // Reached when no key exists or none holds fileName; this folder is returned without
            // checking that it exists.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
        }

        public static System.Configuration.Configuration LoadConfiguraton(string fileName)
        {
            // ConfigurationUserLevel.None maps only the exe-level file chosen by
            // LoadExeConfigurationFileMap. That call throws FileNotFoundException before anything
            // is opened if the file is not found.
            return ConfigurationManager.OpenMappedExeConfiguration(LoadExeConfigurationFileMap(fileName), ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Probes four folders in order and returns a map pointing at the first one that contains
        /// fileName: the application base, the folder of this assembly, the bin folder under the
        /// base, then GetBraneDorPath(fileName). If fileName is rooted, Path.Combine returns it
        /// unchanged, so the first probe tests that path directly.
        /// </summary>
        public static ExeConfigurationFileMap LoadExeConfigurationFileMap(string fileName)
        {
            var fileMap = new ExeConfigurationFileMap();
            var configFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            // pathLog collects every folder probed and becomes the FileNotFoundException message,
            // for example "C:\App\ location-C:\App\lib bin-C:\App\bin braneDorPath-C:\App\bin".
            var pathLog = AppDomain.CurrentDomain.BaseDirectory;

            if (File.Exists(configFileName))
            {
                fileMap.ExeConfigFilename = configFileName;
                return fileMap;
            }
            else
            {
                var localPath = Path.GetDirectoryName(typeof(BraneDorConfiguration).Assembly.Location);

                pathLog += " location-" + localPath;
                configFileName = Path.Combine(localPath, fileName);

                if (File.Exists(configFileName))
                {
                    fileMap.ExeConfigFilename = configFileName;
                    return fileMap;
                }
                else
                {
                    var dirFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");

                    pathLog += " bin-" + dirFile;
                    configFileName = Path.Combine(dirFile, fileName);

                    if (File.Exists(configFileName))
                    {
                        fileMap.ExeConfigFilename = configFileName;
                        return fileMap;
                    }
                    else
                    {
                        // GetBraneDorPath returns a registry folder only when fileName exists
                        // there. Otherwise it returns the same bin folder already probed above, so
                        // the check below then fails.
                        var braneDorPath = GetBraneDorPath(fileName);

                        pathLog += " braneDorPath-" + braneDorPath;
                        configFileName = Path.Combine(braneDorPath, fileName);

                        if (!File.Exists(configFileName))
                        {
                            throw new FileNotFoundException(pathLog, fileName);
                        }

                        fileMap.ExeConfigFilename = configFileName;
                    }
                }
            }

            return fileMap;
        }

        /// <summary>
        /// Настройки
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public static AppSettingsSection LoadAppSettings(string fileName)
        {
            var config = LoadConfiguraton(fileName);
            // Returns the appSettings section of the mapped file; the folder search and its
            // FileNotFoundException come from LoadConfiguraton.
            return config.AppSettings;
        }

        /// <summary>
        /// Загрузка секции конфигурации
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="sectionName">Имя секции</param>
        public static ConfigurationSection LoadConfiguratonSection(string fileName, string sectionName)
        {
            var config = LoadConfiguraton(fileName);
            return config.GetSection(sectionName);
        }

        /// <summary>
        /// Загрузка секции конфигурации
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="sectionName">Имя секции</param>
        public static T LoadConfiguratonSection<T>(string fileName, string sectionName) where T : class
        {
            // The section is read from the configuration loaded from fileName, and the result is
            // null when the section is absent there.
            var config = LoadConfiguraton(fileName);
            // The double cast compiles for any class T. A section of another type throws
            // InvalidCastException, while null passes through unchanged.
            return (T)(object)config.GetSection(sectionName);
        }
    }
}
