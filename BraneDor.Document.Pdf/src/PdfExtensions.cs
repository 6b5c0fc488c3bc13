/*
 * Extension helpers that turn iText PDF objects into byte arrays, strings, and this solution's
 * signature, policy and encryption objects. Also provides a version parser for PdfSignature.
 */
using System;
using BraneDor.Document.Pdf;
using iTextSharp.text.pdf;

public static class PdfExtensions
{
    /// <summary>
    /// Expects a stream object and reads its content through PdfReader.GetStreamBytes. A null input
    /// gives null, as in the next three conversions.
    /// </summary>
    public static byte[] ToBytes(this PdfObject value)
    {
        if (value == null) return null;
        return PdfReader.GetStreamBytes((PrStream)value);
    }

    public static BraneDor.SignaturePolicy.ISignaturePolicy ToSignaturePolicy(this PdfObject value)
    {
        if (value == null) return null;
        return BraneDor.SignaturePolicy.Factory.SignaturePolicyFactory.NewInstance(value.ToBytes());
    }

    public static BraneDor.Signature.ISignature ToSignature(this PdfObject value)
    {
        if (value == null) return null;
        return BraneDor.Signature.Factory.SignatureFactory.NewInstance(value.ToOriginalString());
    }

    public static BraneDor.Encription.Encryption ToEncryption(this PdfObject value)
    {
        if (value == null) return null;
        return new BraneDor.Encription.Encryption().NewInstance(value.ToBytes());
    }

    /// <summary>
    /// When the argument is typed as PdfString, this overload is chosen over the stream version and
    /// returns the string's original bytes.
    /// </summary>
    public static byte[] ToBytes(this PdfString value)
    {
        return value.GetOriginalBytes();
    }

    public static string ToOriginalString(this PdfObject value)
    {
        var pdfString = value as PdfString;
        return pdfString.ToUnicodeString();
    }

    /// <summary>
    /// Takes the text before the first dot: "1.0" gives 1 and "3" gives 3. An empty or null Version
    /// gives 1.
    /// </summary>
    public static int GetSignatureVersion(this BraneDor.Document.Pdf.PdfSignature value)
    {
        if (string.IsNullOrEmpty(value.Version)) return 1;
        var dot = value.Version.IndexOf('.');
        var version = dot < 0 ? value.Version : value.Version.Remove(dot);
        return Int32.Parse(version);
    }
}
