using BrisaNex.Infrastructure;

namespace BrisaNex.Models.Common
{
    /// <summary>
    /// A file in a page's list: its path and its name.
    /// </summary>
    public class FileModelBase : ObservableItem
    {
        public FileModelBase()
        {
        }

        public FileModelBase(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public string FileName
        {
            get { return string.IsNullOrEmpty(Path) ? string.Empty : System.IO.Path.GetFileName(Path); }
        }
    }
}
