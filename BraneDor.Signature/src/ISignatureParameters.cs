/*
 * Contract for the optional settings passed to ISignature.Feel: time format, environment versions,
 * display details, provider id and details, manifest hash and signature type. Most of these mirror
 * ISignatureInfo fields.
 */
namespace BraneDor.Signature
{
    public interface ISignatureParameters
    {
        string SignatureTimeFormat { get; set; }
        string WindowsVersion { get; set; }
        string OfficeVersion { get; set; }
        string ApplicationVersion { get; set; }
        int Monitors { get; set; }
        int HorizontalResolution { get; set; }
        int VerticalResolution { get; set; }
        int ColorDepth { get; set; }
        string SignatureProviderId { get; set; }
        int SignatureProviderDetails { get; set; }
        string HashManifest { get; set; }
        string SignatureType { get; set; }
    }
}
