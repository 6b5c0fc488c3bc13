using System;
using Microsoft.Win32;

namespace BraneDor.Core.Utilities.Info {
    /// <summary>
    /// The operating system this process runs on: name, edition, service pack, version and the
    /// bitness of the processor, the system and this program.
    /// </summary>
    public class OSVersionInfo {

        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public OSVersionInfo() {
            var os = Environment.OSVersion;
            Name = ReadCurrentVersion("ProductName") ?? os.Platform.ToString();
            Edition = ReadCurrentVersion("EditionID") ?? string.Empty;
            ServicePack = os.ServicePack ?? string.Empty;
            VersionString = os.Version.ToString();
            ProgramBits = Environment.Is64BitProcess ? 64 : 32;
            OSBits = Environment.Is64BitOperatingSystem ? 64 : 32;
            var architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            ProcessorBits = architecture != null && architecture.Contains("64") ? 64 : OSBits;
        }

        public string Name { get; private set; }

        public string Edition { get; private set; }

        public string ServicePack { get; private set; }

        public string VersionString { get; private set; }

        public int ProcessorBits { get; private set; }

        public int OSBits { get; private set; }

        public int ProgramBits { get; private set; }

        /// <summary>
        /// A value of the Windows version key; null where there is no such key (other systems).
        /// </summary>
        private static string ReadCurrentVersion(string name) {
            try {
                using (var key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey)) {
                    return key == null ? null : key.GetValue(name) as string;
                }
            } catch (Exception) {
                return null;
            }
        }
    }
}
