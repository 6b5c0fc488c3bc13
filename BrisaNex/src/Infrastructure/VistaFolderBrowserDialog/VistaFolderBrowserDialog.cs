using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;

namespace BrisaNex.Infrastructure.VistaFolderBrowserDialog
{
    /// <summary>
    /// The folder picker, with the members the pages set, over Windows Forms' folder dialog. On
    /// .NET Framework that dialog has no title of its own and always shows the description above
    /// its folder tree, whatever UseDescriptionForTitle says.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        public bool UseDescriptionForTitle { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public string Description { get; set; }

        public string SelectedPath { get; set; }

        /// <summary>
        /// True when the user chose a folder (SelectedPath), false when the dialog was cancelled.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new FolderBrowserDialog
            {
                Description = Description,
                ShowNewFolderButton = ShowNewFolderButton,
                SelectedPath = SelectedPath ?? string.Empty
            })
            {
                var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerWindow(owner));
                if (result != DialogResult.OK)
                    return false;

                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private sealed class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            public OwnerWindow(Window window)
            {
                Handle = new WindowInteropHelper(window).Handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
