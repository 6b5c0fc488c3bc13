/*
 * Keeps a repository root folder on disk and maps a timestamp to a nested per-second folder
 * beneath it, creating folders as needed.
 */
using System;
using System.Globalization;
using System.IO;
using BraneDor.Repository.Database;

namespace BraneDor.Repository.FileStorage
{
    public class FileStorage
    {
        private readonly DirectoryInfo _repositoryRoot;
        private readonly IDatabase _database;

        public DirectoryInfo RepositoryRoot { get { return _repositoryRoot; } }

        public FileStorage(DirectoryInfo root, string connectionString)
        {
            _repositoryRoot = root;
            // The root is created when the object is constructed, so folders built under it later
            // have a parent to hang from.
            if (!_repositoryRoot.Exists)
                _repositoryRoot.Create();
            _database = null;
        }

        private DirectoryInfo GetDirectory(DateTime time)
        {
            // Single-digit values get a leading zero, so names stay two characters wide: hour 7
            // becomes "07" and 12 stays "12". The year is not padded.
            var month = (time.Month < 10) ? "0" + time.Month : time.Month.ToString(CultureInfo.InvariantCulture);
            var day = (time.Day < 10) ? "0" + time.Day : time.Day.ToString(CultureInfo.InvariantCulture);
            var hour = (time.Hour < 10) ? "0" + time.Hour : time.Hour.ToString(CultureInfo.InvariantCulture);
            var minute = (time.Minute < 10) ? "0" + time.Minute : time.Minute.ToString(CultureInfo.InvariantCulture);
            var second = (time.Second < 10) ? "0" + time.Second : time.Second.ToString(CultureInfo.InvariantCulture);

            // Gives root\year\month\day\hour\minute\second, so all times within the same second
            // share one folder.
            var location = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}", _repositoryRoot.FullName, time.Year, month, day, hour, minute, second);
            var result = new DirectoryInfo(location);
            // Create also builds any missing parent levels.
            if (!result.Exists)
                result.Create();

            return result;
        }
    }
}
