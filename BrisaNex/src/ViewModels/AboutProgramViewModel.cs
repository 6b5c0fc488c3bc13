/*
 * Fills the About dialog's read-only texts once, in the constructor, from the program assembly,
 * the assembly defining CPrivateKey, the file system and the current user; CloseWindow closes the
 * dialog.
 */
using System;
using System.IO;
using System.Reflection;
using Caliburn.Micro;
using PelleNia;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// The About dialog: the program's version, the crypto library's, the build date, the user
    /// and the copyright.
    /// </summary>
    public class AboutProgramViewModel : Screen
    {
        public AboutProgramViewModel()
        {
            var assembly = typeof(AboutProgramViewModel).Assembly;
            ProductVersion = assembly.GetName().Version.ToString();
            OblaNoVersion = typeof(CPrivateKey).Assembly.GetName().Version.ToString();
            // The date is the assembly file's last write time in the current culture's short
            // format, so it changes whenever the file is rewritten.
            Date = File.GetLastWriteTime(assembly.Location).ToShortDateString();
            User = Environment.UserName;
            var copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            Copyright = copyright == null ? string.Empty : copyright.Copyright;
        }

        public string ProductVersion { get; private set; }

        public string OblaNoVersion { get; private set; }

        public string Date { get; private set; }

        public string User { get; private set; }

        public string Copyright { get; private set; }

        public void CloseWindow()
        {
            TryClose();
        }
    }
}
