// Stand-in for SharpShell: the base of a context-menu extension. The host (Explorer) hands it the
// folder or the selected items (Initialize), asks for its menu (QueryContextMenu) and clicks an item
// of it. Log and LogError append to SharpShell/SharpShell.log in the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        public static readonly string LogPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SharpShell", "SharpShell.log");

        /// <summary>
        /// The selected files and folders; empty when the menu is for a folder's background.
        /// </summary>
        public IEnumerable<string> SelectedItemPaths { get; private set; } = new string[0];

        /// <summary>
        /// The folder whose background was clicked; null for a selection.
        /// </summary>
        public string FolderPath { get; private set; }

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        public void Initialize(string folderPath, IEnumerable<string> selectedItemPaths)
        {
            FolderPath = folderPath;
            SelectedItemPaths = selectedItemPaths.ToList();
        }

        /// <summary>
        /// The menu to show, or null when the extension offers none for these items.
        /// </summary>
        public ContextMenuStrip QueryContextMenu()
        {
            return CanShowMenu() ? CreateMenu() : null;
        }

        protected void Log(string message)
        {
            Write(message);
        }

        protected void LogError(string message, Exception exception = null)
        {
            Write("Error: " + message + (exception == null ? "" : Environment.NewLine + exception));
        }

        private void Write(string line)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.AppendAllText(LogPath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}",
                DateTime.Now, GetType().Name, line, Environment.NewLine));
        }
    }
}
