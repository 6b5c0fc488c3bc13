/*
 * Contract for descriptive signature data. It covers ids, version, target, displayed text and
 * image, and comments, plus the environment recorded with the signature: OS, office, application,
 * display and provider details.
 */
namespace BraneDor.Signature
{
    public interface ISignatureInfo
    {
        string Id { get; set; }
        /// <summary>
        /// SignatureExtensions.GetSignatureVersion reads the integer before the first dot, so "2.0"
        /// gives 2. A value without a dot makes it throw.
        /// </summary>
        string Version { get; set; }
        string Target { get; set; }
        string SetupID { get; set; }
        string SignatureText { get; set; }
        string SignatureImage { get; set; } 
        string SignatureComments { get; set; }
        string OsType { get; set; }
        string OsVersion { get; set; }
        string WindowsVersion { get; set; }
        string OfficeType { get; set; }
        string OfficeVersion { get; set; }
        string ApplicationVersion { get; set; }
        int Monitors { get; set; }
        int HorizontalResolution { get; set; }
        int VerticalResolution { get; set; }
        int ColorDepth { get; set; }
        string SignatureProviderId { get; set; }
        string SignatureProviderUrl { get; set; }
        int SignatureProviderDetails { get; set; }
        string ManifestHashAlgorithm { get; set; }
        string SignatureType { get; set; }
    }
}
