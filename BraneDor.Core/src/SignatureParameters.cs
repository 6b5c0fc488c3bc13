/*
 * Gathers environment details and fixed signing settings for a signature. The static properties
 * read host values once and cache them in static fields: the OS version, the host process's file
 * version, this library's assembly version, the screen count, and the primary screen's size and
 * color depth. The constructor copies every static value into the matching settable instance
 * property. Each new object therefore starts from the same snapshot and can then be changed
 * without touching the cache.
 */
using BraneDor.Signature;
using System;
using System.Linq;
using System.Windows.Forms;

namespace BraneDor.Core
{
    public class SignatureParameters : ISignatureParameters
    {
        /// <summary>
        /// Kept as literal pattern text for consumers; nothing here uses it to format a time.
        /// </summary>
        private static string signatureTimeFormat { get { return "YYYY-MM-DDThh:mm:ssTZD"; } }
        /// <summary>
        /// Major and minor only, e.g. OS version 6.1.7601 yields "6.1"; the null-coalescing
        /// assignment computes it on the first read.
        /// </summary>
        public static string windowsVersion { get { return _windowsVersion ?? (_windowsVersion = string.Format("{0}.{1}", System.Environment.OSVersion.Version.Major, System.Environment.OSVersion.Version.Minor)); } }
        public static string officeVersion
        {
            get
            {
                // Uses the file version of the current process's main executable, not of this
                // library; e.g. file version 16.0.5000.1 gives "16.0".
                if (_officeVersion.IsNullOrEmpty())
                {
                    var thisProcess = System.Diagnostics.Process.GetCurrentProcess();
                    var module = thisProcess.MainModule;
                    _officeVersion = String.Concat(module.FileVersionInfo.FileMajorPart, ".", module.FileVersionInfo.FileMinorPart);
                }
                return _officeVersion;
            }
        }
        /// <summary>
        /// Full four-part version of the BraneDor.Core assembly, taken from the assembly name found
        /// at its file location.
        /// </summary>
        public static string applicationVersion { get { return _applicationVersion ?? (_applicationVersion = System.Reflection.AssemblyName.GetAssemblyName(System.Reflection.Assembly.Load("BraneDor.Core").Location).Version.ToString()); } }
        /// <summary>
        /// Zero marks these integer caches as not yet computed, so a query that truly returns zero
        /// is repeated on each read.
        /// </summary>
        public static int monitors  { get { if (_monitors == 0) return _monitors = Screen.AllScreens.Count(); else return _monitors; } }
        public static int horizontalResolution  { get { if (_horizontalResolution == 0) return _horizontalResolution = Screen.PrimaryScreen.Bounds.Width; else return _horizontalResolution; } }
        public static int verticalResolution  { get { if (_verticalResolution == 0) return _verticalResolution = Screen.PrimaryScreen.Bounds.Height; else return _verticalResolution; } }
        public static int colorDepth  { get { if (_colorDepth == 0) return _colorDepth = Screen.PrimaryScreen.BitsPerPixel; else return _colorDepth; } }
        public static string signatureProviderId  { get { return "{000CD6A3-0000-0000-C000-000000000046}"; } }
        public static int signatureProviderDetails  { get { return 9; } }
        public static string hashManifest  { get { return "http://www.w3.org/2001/04/xmldsig-more#gost34311"; } }
        public static string signatureType { get { return "auto"; } }
        public string SignatureTimeFormat { get; set; }
        public string WindowsVersion { get; set; }
        public string OfficeVersion { get; set; }
        public string ApplicationVersion { get; set; }
        public int Monitors { get; set; }
        public int HorizontalResolution { get; set; }
        public int VerticalResolution { get; set; }
        public int ColorDepth { get; set; }
        public string SignatureProviderId { get; set; }
        public int SignatureProviderDetails { get; set; }
        public string HashManifest { get; set; }
        public string SignatureType { get; set; }
        private static string _windowsVersion;
        private static string _officeVersion;
        private static string _applicationVersion;
        private static int _horizontalResolution = 0;
        private static int _verticalResolution = 0;
        private static int _colorDepth = 0;
        private static int _monitors = 0;
        public SignatureParameters() {
            SignatureTimeFormat = signatureTimeFormat;
            WindowsVersion = windowsVersion;
            OfficeVersion = officeVersion;
            ApplicationVersion = applicationVersion;
            Monitors = monitors;
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
            ColorDepth = colorDepth;
            SignatureProviderId = signatureProviderId;
            SignatureProviderDetails = signatureProviderDetails;
            HashManifest = hashManifest;
            SignatureType = signatureType;
        }
    }
}
