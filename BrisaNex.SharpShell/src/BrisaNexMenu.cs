/*
 * Adds a "BrisaNex+" submenu to Explorer's right-click menu for files and folders, with six
 * entries that each start BrisaNex.exe from an install directory read from the current user's
 * registry. The install path is read once in the static constructor and shared by every instance.
 * Each click handler checks that path for null and logs instead of launching when it is missing.
 * Most handlers pass an operation switch plus the quoted selected paths through
 * SendCommandLineArgs, while certificate preview builds its own process with only its switch. Any
 * exception in a handler goes to Error, which logs the innermost cause.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BrisaNex.SharpShell.Properties;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

namespace BrisaNex.SharpShell
{
    /// <summary>
    /// Explorer extension for every file and folder; each submenu entry launches BrisaNex.exe with
    /// an operation switch followed by the quoted selected paths.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    [COMServerAssociation(AssociationType.Directory)]
    public class BrisaNexMenu : SharpContextMenu
    {
        private const string MenuDisplayName = "BrisaNex+";
        private const string EncrypDisplayName = "Зашифрувати";
        private const string SignDisplayName = "Підписати";
        private const string DecryptDisplayName = "Розшифрувати";
        private const string VerifySignDisplayName = "Перевірити підпис";
        private const string PreviewCertificatesDisplayName = "Перегляд сертифікатів";
        private const string AddtoStorageDisplayName = "Додати у сховище";

        /// <summary>
        /// Null when the registry key or its InstallDir value is absent, which each handler treats
        /// as a reason to log and return rather than throw.
        /// </summary>
        private static readonly string InstallPath;

        /// <summary>
        /// Runs once per type before first use, so a registry change made after that is not seen
        /// until the extension is loaded again.
        /// </summary>
        static BrisaNexMenu()
        {
            InstallPath =
                (string)
                    Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\BrisaNex", "InstallDir", null);
        }

        /// <summary>
        /// Always true, so the submenu appears for any selection the COM associations cover,
        /// however many items are picked.
        /// </summary>
        protected override bool CanShowMenu()
        {
            return true;
        }

        /// <summary>
        /// Builds one top-level item whose dropdown holds the six actions; the handlers are
        /// lambdas, so each click reads SelectedItemPaths at click time rather than when the menu
        /// was built.
        /// </summary>
        protected override System.Windows.Forms.ContextMenuStrip CreateMenu()
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            var menuItem = CreateToolStripMenuItem(MenuDisplayName, Resources._08_02_logo_icon_16x16);
            menu.Items.Add(menuItem);

            var encrypItem = CreateToolStripMenuItem(EncrypDisplayName, Resources._01_13_encrypt_16x16);
            encrypItem.Click += (sender, args) => Encrypt();

            var signItem = CreateToolStripMenuItem(SignDisplayName, Resources._03_11_not_signed_or_not_checked_16x16);
            signItem.Click += (sender, args) => Sign();

            var decryptItem = CreateToolStripMenuItem(DecryptDisplayName, Resources._01_14_decrypt_16x16);
            decryptItem.Click += (sender, args) => Decrypt();

            var verifyItem = CreateToolStripMenuItem(VerifySignDisplayName, Resources._03_14_check_signed_files_16x16);
            verifyItem.Click += (sender, args) => VerifySign();

            var addCertificateItem = CreateToolStripMenuItem(AddtoStorageDisplayName,
                Resources._04_09_certifacate_into_storage_16x16);
            addCertificateItem.Click += (sender, args) => AddCertificate();

            var previewItem = CreateToolStripMenuItem(PreviewCertificatesDisplayName, Resources._04_05_certifacate_16x16);
            previewItem.Click += (sender, args) => PreviewCertificates();

            // The order in this array is the order shown in the dropdown.
            menuItem.DropDownItems.AddRange(new[] { encrypItem, signItem, decryptItem, verifyItem, addCertificateItem, previewItem });
            return menu;
        }

        /// <summary>
        /// The try/catch keeps a launch failure, such as a missing BrisaNex.exe, from propagating
        /// into Explorer and routes it to Error for logging; the other handlers follow the same
        /// pattern with their own switch.
        /// </summary>
        private void Encrypt()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }
                SendCommandLineArgs(Path.Combine(InstallPath, "BrisaNex.exe"), "-e");
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        private void Sign()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }
                SendCommandLineArgs(Path.Combine(InstallPath, "BrisaNex.exe"), "-s");
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        private void VerifySign()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }
                SendCommandLineArgs(Path.Combine(InstallPath, "BrisaNex.exe"), "-dv");
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        private void Decrypt()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }
                SendCommandLineArgs(Path.Combine(InstallPath, "BrisaNex.exe"), "-dv");
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        private void PreviewCertificates()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }

                // This handler builds the process directly and passes only its switch, so the
                // current selection is not handed to BrisaNex.exe.
                using (var process = new Process())
                {
                    process.StartInfo.FileName = Path.Combine(InstallPath, "BrisaNex.exe");
                    // Joining a one-element list yields just "-rc".
                    process.StartInfo.Arguments = string.Join(" ", new List<string> { "-rc" });

                    process.Start();
                    Log($"Sended arguments: {process.StartInfo.Arguments}");
                }
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        private void AddCertificate()
        {
            try
            {
                if (InstallPath == null)
                {
                    Log(@"Registry key of BrisaNex location is lull");
                    return;
                }
                SendCommandLineArgs(Path.Combine(InstallPath, "BrisaNex.exe"), "-c");
            }
            catch (Exception exception)
            {
                Error(exception);
            }
        }

        /// <summary>
        /// Every call here leaves tooltip unset, so no item shows a tooltip.
        /// </summary>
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
        /// Builds the argument string as the switch followed by each selected path wrapped in
        /// double quotes, so paths with spaces arrive as single arguments; for "-e" with C:\My
        /// Docs\a.txt and C:\b.txt the line is -e "C:\My Docs\a.txt" "C:\b.txt". Disposing the
        /// Process object only releases its handle; the launched program keeps running and is not
        /// awaited.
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
                arguments.AddRange(SelectedItemPaths.Select(item => string.Concat(@"""", item, @"""")));
                process.StartInfo.Arguments = string.Join(" ", arguments);

                process.Start();
                // Logged after Start, so this message is written only when the launch did not
                // throw.
                Log($"Sended arguments: {process.StartInfo.Arguments}");
            }
        }

        /// <summary>
        /// Walks InnerException down to the innermost cause and logs only its message, so outer
        /// wrapper exceptions do not appear in the log.
        /// </summary>
        private void Error(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            this.LogError(ex.Message);

            // ReflectionTypeLoadException derives from SystemException, so this early return only
            // skips exceptions that cannot be one; the cast below makes the real decision.
            if (!(ex is SystemException))
            {
                return;
            }

            var ex2 = ex as ReflectionTypeLoadException;
            if (ex2 == null)
            {
                return;
            }

            // Each loader exception describes one type that failed to load, and each is logged
            // with its exception object passed along with the message.
            foreach (var exSub in ex2.LoaderExceptions)
            {
                LogError(exSub.Message, exSub);
            }
        }
    }
}
