/*
 * Builds diagnostic text for display. Two methods read the operating system and the main module of
 * the running process, and return each value as a row of an HTML table. A third method returns the
 * version of an assembly that it loads by name. The methods share no state and can be called in
 * any order; each one fills its own StringBuilder and returns the finished string.
 */
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;

namespace BraneDor.Core.Utilities.Info {
    /// <summary>
    /// Information УИ
    /// </summary>
    public static class Information {

        /// <summary>
        /// Puts each OSVersionInfo value in its own single-cell row, so the returned markup can be
        /// placed directly into an HTML page.
        /// </summary>
        public static string GetOsInformation() {

            OSVersionInfo osInfo = new OSVersionInfo();

            StringBuilder os = new StringBuilder();
            // The table is opened before the first row. Each separator line after that closes one
            // row and opens the next, which keeps the rows and cells balanced.
            os.AppendLine("<table>");
            os.AppendLine("<tr><td>");
            os.AppendLine(string.Format("Name = {0}", osInfo.Name));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("Edition = {0}", osInfo.Edition));
            os.AppendLine("</td></tr><tr><td>");
            // An empty service-pack string is written as "None", so the cell never shows the label
            // alone.
            os.AppendLine(osInfo.ServicePack != string.Empty ? string.Format("Service Pack = {0}", osInfo.ServicePack) : "Service Pack = None");
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("Version = {0}", osInfo.VersionString));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("ProcessorBits = {0}", osInfo.ProcessorBits));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("OSBits = {0}", osInfo.OSBits));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("ProgramBits = {0}", osInfo.ProgramBits));
            os.AppendLine("</td></tr>");
            os.AppendLine("</table>");
            return os.ToString();
        }

        /// <summary>
        /// GetProcesInformation УИ
        /// </summary>
        public static string GetProcesInformation() {
   
            StringBuilder os = new StringBuilder();
            os.AppendLine("<table>");
            os.AppendLine("<tr><td>");
            // The main module of the current process supplies the file-version resource that every
            // following row reads from.
            Process proc = Process.GetCurrentProcess();
            ProcessModule module = proc.MainModule;
            os.AppendLine(string.Format("ModuleMemorySize = {0}", module.ModuleMemorySize));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("FileName = {0}", module.FileVersionInfo.FileName));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("InternalName = {0}", module.FileVersionInfo.InternalName));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("OriginalFilename = {0}", module.FileVersionInfo.OriginalFilename));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("FileDescription = {0}", module.FileVersionInfo.FileDescription));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("FileVersion = {0}", module.FileVersionInfo.FileVersion));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("ProductName = {0}", module.FileVersionInfo.ProductName));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("ProductVersion = {0}", module.FileVersionInfo.ProductVersion));
            os.AppendLine("</td></tr><tr><td>");
            // The four boolean flags below are written through ToString, so their cells read True
            // or False.
            os.AppendLine(string.Format("Patches = {0}", module.FileVersionInfo.IsPatched.ToString()));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("PreRelease = {0}", module.FileVersionInfo.IsPreRelease.ToString()));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("PrivateBuild = {0}", module.FileVersionInfo.IsPrivateBuild.ToString()));
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(string.Format("SpecialBuild = {0}", module.FileVersionInfo.IsSpecialBuild.ToString()));
            os.AppendLine("</td></tr><tr><td>");
            // SpecialBuild and Language are appended without a label, so these two cells hold only
            // the raw value.
            os.AppendLine(module.FileVersionInfo.SpecialBuild);
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine(module.FileVersionInfo.Language);
            os.AppendLine("</td></tr><tr><td>");
            os.AppendLine("</td></tr></table>");
            return os.ToString();
        }

        /// <summary>
        /// GetVersion УИ
        /// </summary>
        public static string GetVersion() {
            // Loads the assembly by its simple name, then reads the assembly name back from the
            // file at its location. Version.ToString gives four dotted parts, for example 1.2.0.0.
            // If the assembly cannot be found, Assembly.Load throws and no version is returned.
            AssemblyName assemblyName = AssemblyName.GetAssemblyName(Assembly.Load("BraneDor.Core").Location);
            return assemblyName.Version.ToString();

        }
    }

}
