/*
 * Adds a "BrisaNex" submenu with a single certificate-preview entry to the right-click menu shown
 * on a folder's empty background, except on the Desktop. The install directory is read once from
 * the registry in the static constructor. The click handler checks it for null, then starts
 * BrisaNex.exe with the "-rc" switch and no paths. Failures are caught and logged through Error,
 * which reports the innermost exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using BrisaNex.SharpShell.Properties;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

namespace BrisaNex.SharpShell
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.Class, "Directory\\Background")]
    public class PreviewCertificatesMenu : SharpContextMenu
    {
        private const string MenuDisplayName = "BrisaNex";
        private const string PreviewCertificatesDisplayName = "Перегляд сертифікатів";

        /// <summary>
        /// Null when the key or its InstallDir value is missing; the click handler then logs and
        /// does nothing.
        /// </summary>
        private static readonly string InstallPath;

        static PreviewCertificatesMenu()
        {
            // This reads a different registry key from BrisaNexMenu, so the two menus can
            // disagree on whether the application is installed.
            InstallPath = (string)Microsoft.Win32.Registry.GetValue(
                @"HKEY_CURRENT_USER\SOFTWARE\MelvoLia\BrisaNex", "InstallDir", null);
        }
        
        /// <summary>
        /// FolderPath is the folder whose background was clicked; it is compared by plain string
        /// equality against the current user's Desktop path, and the menu is hidden only on a
        /// match.
        /// </summary>
        protected override bool CanShowMenu()
        {
            return this.FolderPath != Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        protected override System.Windows.Forms.ContextMenuStrip CreateMenu()
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            var menuItem = CreateToolStripMenuItem(MenuDisplayName, Resources._08_02_logo_icon_16x16);
            menu.Items.Add(menuItem);

            var previewItem = CreateToolStripMenuItem(PreviewCertificatesDisplayName, Resources._04_05_certifacate_16x16);
            previewItem.Click += (sender, args) => PreviewCertificates();

            menuItem.DropDownItems.AddRange(new[] { previewItem });
            return menu;
        }

        /// <summary>
        /// The try/catch keeps a launch failure from propagating into Explorer and sends it to
        /// Error.
        /// </summary>
        private void PreviewCertificates()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }
                SendCommandLineArgs(Path.Combine(InstallPath, "BrisaNex.exe"), "-rc");
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        private System.Windows.Forms.ToolStripMenuItem CreateToolStripMenuItem(string displayName,
            System.Drawing.Image image = null, string tooltip = null)
        {
            var menuItem = new System.Windows.Forms.ToolStripMenuItem
            {
                Text = displayName,
                Image = image,
                ToolTipText = tooltip,
            };

            return menuItem;
        }

        /// <summary>
        /// Unlike the same-named method in BrisaNexMenu, no selected paths are appended, so the
        /// argument string is just the switch, for example "-rc". Disposing the Process right after
        /// Start releases its handle without waiting for or ending the program.
        /// </summary>
        private void SendCommandLineArgs(string exeFileName, string operationType)
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = exeFileName;
                var arguments = new List<string>
                {
                    operationType
                };
                process.StartInfo.Arguments = string.Join(" ", arguments);

                process.Start();
                Log($"Sended arguments: {process.StartInfo.Arguments}");
            }
        }

        /// <summary>
        /// Unwraps to the innermost exception and logs its message, then, for a
        /// ReflectionTypeLoadException, logs each loader exception with its exception object.
        /// </summary>
        private void Error(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            this.LogError(ex.Message);

            if (!(ex is SystemException))
            {
                return;
            }

            var ex2 = ex as ReflectionTypeLoadException;
            if (ex2 == null)
            {
                return;
            }

            foreach (var exSub in ex2.LoaderExceptions)
            {
                LogError(exSub.Message, exSub);
            }
        }
    }
}
