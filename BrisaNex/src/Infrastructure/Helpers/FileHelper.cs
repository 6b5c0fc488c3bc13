using System.IO;

namespace BrisaNex.Infrastructure.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// The path itself when no file has it, else the first free "name (n).ext" beside it, so an
        /// earlier file is not overwritten.
        /// </summary>
        public static string TryGetName(string path)
        {
            var folder = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var candidate = path;
            for (var i = 1; File.Exists(candidate); i++)
                candidate = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
            return candidate;
        }
    }
}
