using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ASiC.Xsd;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using PelleNia;

namespace BrisaNex.Infrastructure.Asic
{
    /// <summary>
    /// ASiC containers (ETSI TS 102 918) and XAdES signatures, signed and checked through CryptoCore.
    /// Both containers are ZIPs that begin with the stored entry mimetype. ASiC-S holds one data file
    /// and META-INF/signature.p7s, the file's detached CMS signature; ASiC-E holds the data files,
    /// META-INF/ASiCManifest.xml with a GOST 34.311 digest of each, and META-INF/signature.p7s, the
    /// manifest's detached CMS signature. A XAdES signature is enveloped in the document's root.
    /// </summary>
    public static class AsicHelper
    {
        public const string AsicsMimeType = "application/vnd.etsi.asic-s+zip";
        public const string AsiceMimeType = "application/vnd.etsi.asic-e+zip";

        private const string MimeTypePath = "mimetype";
        private const string SignaturePath = "META-INF/signature.p7s";
        private const string ManifestPath = "META-INF/ASiCManifest.xml";
        private const string DsNamespace = "http://www.w3.org/2000/09/xmldsig#";
        private const string XadesNamespace = "http://uri.etsi.org/01903/v1.3.2#";

        /// <summary>
        /// GOST 34.311, named by its OID (RFC 3061), as the manifest and the XML signature name it.
        /// </summary>
        private const string Gost34311 = "urn:oid:1.2.804.2.1.1.1.1.2.1";

        /// <summary>
        /// The signature this helper writes: SignedInfo, canonicalised by exclusive C14N, is signed
        /// with DSTU 4145 over GOST 34.311 (OID 1.2.804.2.1.1.1.1.3.1.1); it references the document
        /// without the signature ({1}, the digest) and the signed properties ({0} is the Id).
        /// </summary>
        private const string SignatureTemplate =
            "<ds:Signature xmlns:ds=\"" + DsNamespace + "\" Id=\"{0}\"><ds:SignedInfo>" +
            "<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>" +
            "<ds:SignatureMethod Algorithm=\"urn:oid:1.2.804.2.1.1.1.1.3.1.1\"/>" +
            "<ds:Reference URI=\"\"><ds:Transforms><ds:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/>" +
            "<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/></ds:Transforms>" +
            "<ds:DigestMethod Algorithm=\"" + Gost34311 + "\"/><ds:DigestValue>{1}</ds:DigestValue></ds:Reference>" +
            "<ds:Reference Type=\"http://uri.etsi.org/01903#SignedProperties\" URI=\"#{0}-SignedProperties\"><ds:Transforms>" +
            "<ds:Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/></ds:Transforms>" +
            "<ds:DigestMethod Algorithm=\"" + Gost34311 + "\"/><ds:DigestValue/></ds:Reference></ds:SignedInfo><ds:SignatureValue/>" +
            "<ds:KeyInfo><ds:X509Data><ds:X509Certificate>{2}</ds:X509Certificate></ds:X509Data></ds:KeyInfo>" +
            "<ds:Object><xades:QualifyingProperties xmlns:xades=\"" + XadesNamespace + "\" Target=\"#{0}\">" +
            "<xades:SignedProperties Id=\"{0}-SignedProperties\"><xades:SignedSignatureProperties><xades:SigningTime>{3}</xades:SigningTime>" +
            "</xades:SignedSignatureProperties></xades:SignedProperties></xades:QualifyingProperties></ds:Object></ds:Signature>";

        private static CryptoCore Core
        {
            get { return CryptoCore.Instance; }
        }

        #region Signing

        /// <summary>
        /// An ASiC-S container of the file, signed with the key.
        /// </summary>
        public static OperationResult<byte[]> SignAsics(string path, CPrivateKey key)
        {
            return CryptoCore.Run(() =>
            {
                var data = File.ReadAllBytes(path);
                return Zip(AsicsMimeType, new Dictionary<string, byte[]>
                {
                    { Path.GetFileName(path), data },
                    { SignaturePath, Core.SignExternal(data, key).Check() }
                });
            });
        }

        /// <summary>
        /// An ASiC-E container of the files (under their names), signed with the key.
        /// </summary>
        public static OperationResult<byte[]> SignAsice(IEnumerable<string> paths, CPrivateKey key)
        {
            return CryptoCore.Run(() =>
            {
                var entries = paths.ToDictionary(Path.GetFileName, File.ReadAllBytes);
                var manifest = new ASiCManifestType
                {
                    SigReference = new SigReferenceType { URI = SignaturePath, MimeType = "application/pkcs7-signature" },
                    DataObjectReference = entries.Select(o => new DataObjectReferenceType
                    {
                        URI = o.Key,
                        MimeType = "application/octet-stream",
                        DigestMethod = new DigestMethodType { Algorithm = Gost34311 },
                        DigestValue = Core.GetHash(o.Value, key).Check()
                    }).ToArray()
                };
                var stream = new MemoryStream();
                new XmlSerializer(typeof(ASiCManifestType)).Serialize(stream, manifest);
                entries.Add(ManifestPath, stream.ToArray());
                entries.Add(SignaturePath, Core.SignExternal(entries[ManifestPath], key).Check());
                return Zip(AsiceMimeType, entries);
            });
        }

        /// <summary>
        /// The XML document with a XAdES signature enveloped in its root: the signer's certificate in
        /// KeyInfo, the signing time in the signed properties.
        /// </summary>
        public static OperationResult<byte[]> SignXml(string path, CPrivateKey key)
        {
            return CryptoCore.Run(() =>
            {
                if (key == null || !key.IsSignCertPresent())
                    throw new OblaNoException(OblaNoErrorCode.CertSignConformPrivateKeyNotFound);

                var document = Load(File.ReadAllBytes(path));
                var template = Load(Encoding.UTF8.GetBytes(string.Format(SignatureTemplate, "Signature-" + Guid.NewGuid().ToString("N"),
                    Convert.ToBase64String(Core.GetHash(Canonicalize(document), key).Check()),
                    Convert.ToBase64String(key.SignCertificate.GetEncoded()),
                    XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc))));
                var signature = (XmlElement)document.DocumentElement.AppendChild(document.ImportNode(template.DocumentElement, true));

                var names = Names(document);
                signature.SelectSingleNode("ds:SignedInfo/ds:Reference[2]/ds:DigestValue", names).InnerText =
                    Convert.ToBase64String(Core.GetHash(Canonicalize(signature.SelectSingleNode("ds:Object/*/xades:SignedProperties", names)), key).Check());
                signature.SelectSingleNode("ds:SignatureValue", names).InnerText =
                    Convert.ToBase64String(Core.SignValue(Canonicalize(signature.SelectSingleNode("ds:SignedInfo", names)), key).Check());
                return Save(document);
            });
        }

        #endregion

        #region Verification

        /// <summary>
        /// Checks an ASiC-S or ASiC-E container: one row per data file, Valid with the signer and the
        /// signing time when its signature (and in ASiC-E its manifest digest) matches, the file then
        /// extracted into the folder; Invalid otherwise. A file that is no such container gives one
        /// row in the Error state.
        /// </summary>
        public static IList<VerifySignedFileModel> VerifyAsic(SignedFileModel item, byte[] fileData, string folder, ILog logger)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(fileData), ZipArchiveMode.Read))
                {
                    var mimeType = Read(zip, MimeTypePath);
                    var signature = Read(zip, SignaturePath);
                    if (mimeType == null || signature == null)
                        throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);

                    switch (Encoding.ASCII.GetString(mimeType))
                    {
                        case AsicsMimeType:
                            var file = zip.Entries.Single(o => o.FullName != MimeTypePath && !o.FullName.StartsWith("META-INF/"));
                            var data = Read(zip, file.FullName);
                            return new List<VerifySignedFileModel> { Result(item, file.FullName, Signer(Core.VerifyExternalSignature(data, signature, false, false), data), folder, logger) };
                        case AsiceMimeType:
                            var manifestData = Read(zip, ManifestPath);
                            if (manifestData == null)
                                throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
                            var manifest = (ASiCManifestType)new XmlSerializer(typeof(ASiCManifestType)).Deserialize(new MemoryStream(manifestData));
                            var signers = Core.VerifyExternalSignature(manifestData, signature, false, false);
                            return manifest.DataObjectReference.Select(o =>
                            {
                                var content = Read(zip, o.URI);
                                var intact = signers.Value == null || content != null && Core.GetHashOnCertificate(content, signers.Value.First().Certificate).Check().SequenceEqual(o.DigestValue);
                                return Result(item, o.URI, intact ? Signer(signers, content) : Failure(OblaNoErrorCode.ECE_SignatureVerificationFailed), folder, logger);
                            }).ToList();
                        default:
                            throw new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
                    }
                }
            }
            catch (Exception ex)
            {
                return new List<VerifySignedFileModel> { Error(item, ex, logger) };
            }
        }

        /// <summary>
        /// Checks the XAdES signature enveloped in the document's root, with the certificate given or
        /// else the one in KeyInfo: Valid when the signature value and both digests match, the
        /// document without its signature then saved in the folder; Invalid otherwise; Error when the
        /// document is no XML or holds no signature.
        /// </summary>
        public static VerifySignedFileModel VerifyXml(SignedFileModel item, byte[] fileData, CCertificate certificate, string folder, ILog logger)
        {
            try
            {
                var document = Load(fileData);
                var names = Names(document);
                var signature = (XmlElement)document.DocumentElement.SelectSingleNode("ds:Signature", names);
                if (signature == null)
                    throw new OblaNoException(OblaNoErrorCode.ECE_DataNotSigned);
                if (certificate == null)
                    certificate = Core.GetCertificateFromBinary(Convert.FromBase64String(signature.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", names).InnerText)).Check();
                var signingTime = new CTimeStamp();
                var time = signature.SelectSingleNode("ds:Object/*/xades:SignedProperties/*/xades:SigningTime", names);
                if (time != null)
                    signingTime.SetStampTime(XmlConvert.ToDateTime(time.InnerText, XmlDateTimeSerializationMode.Utc));

                var signedInfo = signature.SelectSingleNode("ds:SignedInfo", names);
                var value = Core.VerifyValue(Canonicalize(signedInfo), Convert.FromBase64String(signature.SelectSingleNode("ds:SignatureValue", names).InnerText), certificate);
                document.DocumentElement.RemoveChild(signature);
                var intact = signedInfo.SelectNodes("ds:Reference", names).Cast<XmlElement>().All(reference =>
                {
                    var uri = reference.GetAttribute("URI");
                    var referenced = uri.Length == 0 ? (XmlNode)document : signature.SelectNodes(".//*[@Id]").Cast<XmlElement>().First(o => "#" + o.GetAttribute("Id") == uri);
                    return Core.GetHashOnCertificate(Canonicalize(referenced), certificate).Check()
                        .SequenceEqual(Convert.FromBase64String(reference.SelectSingleNode("ds:DigestValue", names).InnerText));
                });

                var result = !string.IsNullOrEmpty(value.ErrKey) ? new OperationResult<CryptoOperationResult>(null, value.ErrKey, value.ErrMessage)
                    : intact ? new OperationResult<CryptoOperationResult>(new CryptoOperationResult(certificate, Save(document), signingTime), null, null)
                    : Failure(OblaNoErrorCode.ECE_SignatureVerificationFailed);
                return Result(item, null, result, folder, logger);
            }
            catch (Exception ex)
            {
                return Error(item, ex, logger);
            }
        }

        /// <summary>
        /// A row for a data file (name; null for the file itself): the signed data is saved in the
        /// folder under the file's name, unless that would overwrite the file checked.
        /// </summary>
        private static VerifySignedFileModel Result(SignedFileModel item, string name, OperationResult<CryptoOperationResult> result, string folder, ILog logger)
        {
            var model = new VerifySignedFileModel(new FileModelBase(name == null ? item.Path : Path.Combine(item.Path, name)), result, logger, null);
            if (result.Value == null || string.IsNullOrWhiteSpace(folder))
                return model;

            var target = Path.Combine(folder, Path.GetFileName(name ?? item.Path));
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(item.Path), StringComparison.OrdinalIgnoreCase))
                return model;
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(target, result.Value.Data);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                model.ErrorMessage = ex.Message;
            }
            return model;
        }

        private static VerifySignedFileModel Error(SignedFileModel item, Exception ex, ILog logger)
        {
            logger.Error(ex);
            return new VerifySignedFileModel { Path = item.Path, ErrorMessage = ex.Message, State = FileState.Error };
        }

        /// <summary>
        /// The first signer of a checked signature with the data it signed, or the check's error.
        /// </summary>
        private static OperationResult<CryptoOperationResult> Signer(OperationResult<IEnumerable<CryptoOperationResult>> signers, byte[] data)
        {
            if (!string.IsNullOrEmpty(signers.ErrKey))
                return new OperationResult<CryptoOperationResult>(null, signers.ErrKey, signers.ErrMessage);
            var signer = signers.Value.First();
            return new OperationResult<CryptoOperationResult>(new CryptoOperationResult(signer.Certificate, data, signer.TimeStamp), null, null);
        }

        private static OperationResult<CryptoOperationResult> Failure(OblaNoErrorCode code)
        {
            return new OperationResult<CryptoOperationResult>(null, code.ToString(), new OblaNoException(code).Message);
        }

        #endregion

        #region ZIP and XML

        /// <summary>
        /// The container: mimetype first and stored, then the entries. System.IO.Compression deflates
        /// every entry it writes, so the ZIP of the mimetype alone is written here; an archive opened
        /// for update copies an entry it did not open as it stands.
        /// </summary>
        private static byte[] Zip(string mimeType, IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            Action<int[]> shorts = values => Array.ForEach(values, o => writer.Write((short)o));
            var name = Encoding.ASCII.GetBytes(MimeTypePath);
            var content = Encoding.ASCII.GetBytes(mimeType);
            var crc = Crc32(content);
            // Local header: version 1.0, no flags, stored, 1980-01-01 00:00, CRC and sizes, the name
            // and no extra field; then the content.
            writer.Write(0x04034b50);
            shorts(new[] { 10, 0, 0, 0, 0x21 });
            writer.Write(crc);
            writer.Write(content.Length);
            writer.Write(content.Length);
            shorts(new[] { name.Length, 0 });
            writer.Write(name);
            writer.Write(content);
            // The central directory's entry for it (made by and needing 1.0, at offset 0), then the
            // end record of a directory of one entry.
            var directory = (int)stream.Position;
            writer.Write(0x02014b50);
            shorts(new[] { 10, 10, 0, 0, 0, 0x21 });
            writer.Write(crc);
            writer.Write(content.Length);
            writer.Write(content.Length);
            shorts(new[] { name.Length, 0, 0, 0, 0 });
            writer.Write(0);
            writer.Write(0);
            writer.Write(name);
            var end = (int)stream.Position;
            writer.Write(0x06054b50);
            shorts(new[] { 0, 0, 1, 1 });
            writer.Write(end - directory);
            writer.Write(directory);
            shorts(new[] { 0 });
            writer.Flush();

            using (var zip = new ZipArchive(stream, ZipArchiveMode.Update, true))
            {
                foreach (var entry in entries)
                    using (var output = zip.CreateEntry(entry.Key).Open())
                        output.Write(entry.Value, 0, entry.Value.Length);
            }
            return stream.ToArray();
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }

        private static byte[] Read(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name);
            if (entry == null)
                return null;
            using (var input = entry.Open())
            {
                var output = new MemoryStream();
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        private static XmlDocument Load(byte[] data)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(new MemoryStream(data));
            return document;
        }

        private static byte[] Save(XmlDocument document)
        {
            var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        private static XmlNamespaceManager Names(XmlDocument document)
        {
            var names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("ds", DsNamespace);
            names.AddNamespace("xades", XadesNamespace);
            return names;
        }

        /// <summary>
        /// Exclusive C14N of a document, or of an element on its own (its text carries the
        /// namespaces it uses).
        /// </summary>
        private static byte[] Canonicalize(XmlNode node)
        {
            var transform = new XmlDsigExcC14NTransform();
            transform.LoadInput(node as XmlDocument ?? Load(Encoding.UTF8.GetBytes(node.OuterXml)));
            var output = new MemoryStream();
            ((Stream)transform.GetOutput(typeof(Stream))).CopyTo(output);
            return output.ToArray();
        }

        #endregion
    }
}
