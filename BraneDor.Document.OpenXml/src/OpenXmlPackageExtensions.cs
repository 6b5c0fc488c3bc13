/*
 * Stores the signing data of a Word or Excel package in customXml parts related to the main part,
 * finds them by the name of their root element, and builds the manifests whose digests a signature
 * covers. Parts are first matched by root name among the package's "/customXml/item" parts, then
 * paired by URI with the SDK's CustomXmlPart objects of the main part, so a part must pass both
 * checks to be found. SetCustomXml overwrites the first part with the same root or adds one, while
 * AddSignature adds a new part for every signature. GetManifest saves a writable package before
 * hashing its parts in ordinal name order, and GetCustomManifest adds a separate reference for
 * each signer's label texts. The final mark and the password protection edit the custom properties
 * part, the Word settings or the workbook directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using BraneDor.Configuration;
using BraneDor.Crypto;
using BraneDor.Encription;
using BraneDor.Signature;
using BraneDor.Signature.Factory;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Factory;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BraneDor.Document
{
    /// <summary>
    /// The Open XML side of a document that Word and Excel share: the policy, config, signatures
    /// and label lists kept as customXml parts of the main part, the final mark (custom property
    /// "_MarkAsFinal"), the password protection and the digests of the parts.
    /// </summary>
    public static class OpenXmlPackageExtensions
    {
        /// <summary>
        /// Digest method URI written into every reference that GetReference builds; the digest
        /// value itself comes from ICryptoService.HashData.
        /// </summary>
        private const string DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gost34311";
        /// <summary>
        /// Name of the custom property that Final reads and MarkAsFinal writes; it counts as set
        /// only when its VTBool text is exactly "true".
        /// </summary>
        private const string FinalProperty = "_MarkAsFinal";
        /// <summary>
        /// Format id given to the property that MarkAsFinal appends.
        /// </summary>
        private const string PropertiesFormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";
        /// <summary>
        /// Iteration count for new protection only; UnProtect verifies with the spin count stored
        /// in the document, so a document protected with another count still checks correctly.
        /// </summary>
        private const int SpinCount = 100000;
        /// <summary>
        /// Root of a signature part in the "{namespace}name" form that GetCustomXmlParts matches:
        /// the XML-DSig Signature element.
        /// </summary>
        private const string SignatureRoot = "{http://www.w3.org/2000/09/xmldsig#}Signature";

        #region customXml parts

        /// <summary>
        /// Precondition: the package is Word or Excel, because anything that is not a
        /// WordprocessingDocument is cast to SpreadsheetDocument.
        /// </summary>
        private static OpenXmlPart MainPart(this OpenXmlPackage package)
        {
            return package is WordprocessingDocument
                ? (OpenXmlPart)((WordprocessingDocument)package).MainDocumentPart
                : ((SpreadsheetDocument)package).WorkbookPart;
        }

        /// <summary>
        /// The stream is opened read-only and disposed before returning, so edits to the returned
        /// XDocument are not written back to the part.
        /// </summary>
        public static XDocument Xml(this CustomXmlPart part)
        {
            using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// The customXml parts whose root element has the given name ("{namespace}name" for one in
        /// a namespace).
        /// </summary>
        private static IEnumerable<CustomXmlPart> GetCustomXmlParts(this OpenXmlPackage package, string rootName)
        {
            // The package-level lookup returns a dictionary keyed by the matching parts; only
            // their names are kept, to compare with the SDK part objects below.
            var uris = package.Package.GetPartsDocument(new[] { "/customXml/item" }, rootName).Keys.Select(o => o.Uri.OriginalString).ToList();
            // A matching item that is not related to the main part is dropped. Names are compared
            // by OriginalString, so the match is case-sensitive.
            return package.MainPart().GetPartsOfType<CustomXmlPart>().Where(o => uris.Contains(o.Uri.OriginalString)).ToList();
        }

        public static CustomXmlPart GetCustomXmlPart(this OpenXmlPackage package, string rootName)
        {
            // First match in the main part's relationship order, or null when none matches.
            return package.GetCustomXmlParts(rootName).FirstOrDefault();
        }

        /// <summary>
        /// FeedData replaces the whole content of the part. Encoding.UTF8.GetBytes writes no
        /// byte-order mark, and any XML declaration in the text is kept as written.
        /// </summary>
        private static void Write(this OpenXmlPart part, string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                part.FeedData(stream);
            }
        }

        /// <summary>
        /// Writes the XML into the customXml part with the same root, or into a new one.
        /// </summary>
        private static CustomXmlPart SetCustomXml(this OpenXmlPackage package, string xml)
        {
            // The root name is read from the text itself, so the XML must parse. For example, XML
            // with root SignaturePolicy overwrites the first SignaturePolicy part.
            string rootName = xml.ParseToXDocument().Root.Name.ToString();
            // A null id lets the SDK choose the relationship id of the new part.
            CustomXmlPart part = package.GetCustomXmlPart(rootName) ?? package.MainPart().AddNewPart<CustomXmlPart>("application/xml", null);
            part.Write(xml);
            return part;
        }

        private static void RemoveCustomXml(this OpenXmlPackage package, string rootName)
        {
            // Every part with that root is deleted, not only the first one that GetCustomXmlPart
            // would return.
            foreach (CustomXmlPart part in package.GetCustomXmlParts(rootName).ToList())
            {
                package.MainPart().DeletePart(part);
            }
        }

        /// <summary>
        /// Goes through SetCustomXml, so this replaces the part whose root matches the XML's root
        /// instead of adding a second one.
        /// </summary>
        public static void AddSignerList(this OpenXmlPackage package, string xml)
        {
            package.SetCustomXml(xml);
        }

        /// <summary>
        /// Null when the package has no LabelImageList part.
        /// </summary>
        public static XDocument GetLabelImageList(this OpenXmlPackage package)
        {
            CustomXmlPart part = package.GetCustomXmlPart("LabelImageList");
            return part != null ? part.Xml() : null;
        }

        public static void AddLabelImageList(this OpenXmlPackage package, string xml)
        {
            package.SetCustomXml(xml);
        }

        /// <summary>
        /// The stored label texts that DocumentCore.CheckTextLabel compares with the signatures.
        /// </summary>
        public static List<XDocument> GetLabelList(this OpenXmlPackage package)
        {
            // Read straight from the package by root SignerList, so unlike GetCustomXmlParts this
            // includes items that are not related to the main part; empty when there are none.
            return package.Package.GetPartsDocument(new[] { "/customXml/item" }, "SignerList").Values.ToList();
        }

        /// <summary>
        /// Adds to the label list an empty element for each line of each visible image label of
        /// each signer (for a label without lines, one for the label), named as
        /// DocumentCore.GetLabelCollection names them.
        /// </summary>
        internal static void CreateSignerList(this OpenXmlPackage package, ISignaturePolicy policy)
        {
            // Only the first list is reused, so the elements it already holds, and their values,
            // are kept.
            List<XDocument> lists = package.GetLabelList();
            XDocument xDoc = lists.FirstOrDefault() ?? new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("SignerList"));
            foreach (ISigner signer in policy.SignerCollection)
            {
                // Only visible labels of type Pdf get elements; every other label is skipped.
                foreach (ISignatureLabel label in signer.LabelCollection.Where(o => o.Type == ESignatureLabelType.Pdf && o.Visible))
                {
                    // For example, a label with the lines "Name" and "Date" gives two names, one
                    // for each line, while a label without lines gives a single name for the
                    // label.
                    IEnumerable<string> names = label.Lines.Any()
                        ? label.Lines.Select(o => label.GetListName(signer.Id, o.Name))
                        : new[] { label.GetListName(signer.Id) };
                    // Names already present under the root are skipped, so calling this again for
                    // the same policy adds no duplicates.
                    xDoc.Root.Add(names.Where(o => xDoc.Root.Element(o) == null).Select(o => new XElement(o)));
                }
            }
            // When no signer has a visible Pdf label and no list existed before, nothing is
            // written, so no empty SignerList part is created.
            if (xDoc.Root.HasElements)
            {
                package.AddSignerList(xDoc.Declaration + xDoc.ToString(SaveOptions.DisableFormatting));
            }
        }

        #endregion

        #region Final mark

        /// <summary>
        /// False when the custom properties part, its Properties root, the property or its VTBool
        /// value is missing.
        /// </summary>
        public static bool Final(this OpenXmlPackage package)
        {
            CustomFilePropertiesPart part = package.GetPartsOfType<CustomFilePropertiesPart>().FirstOrDefault();
            CustomDocumentProperty property = part == null || part.Properties == null
                ? null
                : part.Properties.Elements<CustomDocumentProperty>().FirstOrDefault(o => o.Name == FinalProperty);
            return property != null && property.VTBool != null && property.VTBool.Text == "true";
        }

        /// <summary>
        /// Sets or removes the custom property that Office reads as "marked as final".
        /// </summary>
        public static bool MarkAsFinal(this OpenXmlPackage package, bool final)
        {
            // Only the first custom properties part is read and edited.
            CustomFilePropertiesPart part = package.GetPartsOfType<CustomFilePropertiesPart>().FirstOrDefault();
            if (part == null)
            {
                // Clearing the mark when there are no custom properties changes nothing and
                // returns false, so no empty part is added.
                if (!final)
                {
                    return false;
                }
                part = package.AddNewPart<CustomFilePropertiesPart>();
                part.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
            }
            // An existing part can lack a Properties root; one is created so that the removal and
            // the append below have a parent.
            if (part.Properties == null)
            {
                part.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
            }
            // Every property with this name is removed first, so marking again leaves exactly one
            // and unmarking removes every copy.
            part.Properties.Elements<CustomDocumentProperty>().Where(o => o.Name == FinalProperty).ToList().ForEach(o => o.Remove());
            if (final)
            {
                // The new id is one more than the highest remaining PropertyId, and 2 when none
                // remains (DefaultIfEmpty(1) plus 1). For example, remaining ids 2, 3 and 5 give
                // 6.
                int id = part.Properties.Elements<CustomDocumentProperty>().Select(o => (int)o.PropertyId.Value).DefaultIfEmpty(1).Max() + 1;
                part.Properties.AppendChild(new CustomDocumentProperty(new VTBool("true"))
                {
                    FormatId = PropertiesFormatId,
                    PropertyId = id,
                    Name = FinalProperty
                });
            }
            // Writes the Properties root into its part; the package itself is not saved here.
            part.Properties.Save();
            // The result is read back from the part, so it reports what the document now holds:
            // true after marking and false after unmarking.
            return package.Final();
        }

        #endregion

        #region Policy, config, encryption

        /// <summary>
        /// Null without a policy part. The policy is parsed from XDocument.ToString, which drops
        /// the XML declaration and the original formatting.
        /// </summary>
        public static ISignaturePolicy GetSignaturePolicy(this OpenXmlPackage package)
        {
            CustomXmlPart part = package.GetCustomXmlPart("SignaturePolicy");
            return part != null ? SignaturePolicyFactory.NewInstance(part.Xml().ToString()) : null;
        }

        /// <summary>
        /// Replaces the first SignaturePolicy part, or adds one if none exists.
        /// </summary>
        public static void AddSignaturePolicy(this OpenXmlPackage package, ISignaturePolicy policy)
        {
            package.SetCustomXml(policy.ToXml());
        }

        /// <summary>
        /// Deletes every SignaturePolicy part related to the main part.
        /// </summary>
        public static void RemoveSignaturePolicy(this OpenXmlPackage package)
        {
            package.RemoveCustomXml("SignaturePolicy");
        }

        /// <summary>
        /// Counts every policy part related to the main part, which lets a caller detect more than
        /// one.
        /// </summary>
        public static int GetSignaturePolicyFileCount(this OpenXmlPackage package)
        {
            return package.GetCustomXmlParts("SignaturePolicy").Count();
        }

        /// <summary>
        /// The manifest reference of the policy part, or null without a policy; oldHash asks the
        /// provider for its old hash mode.
        /// </summary>
        public static IReference GetSignaturePolicyReference(this OpenXmlPackage package, ICryptoService service, bool oldHash)
        {
            CustomXmlPart part = package.GetCustomXmlPart("SignaturePolicy");
            // The digest covers the part's stored bytes, including declaration and whitespace, not
            // a re-serialized form. GetReference disposes the stream.
            return part != null ? GetReference(part.Uri, part.ContentType, part.GetStream(FileMode.Open, FileAccess.Read), service, oldHash) : null;
        }

        public static Config GetConfig(this OpenXmlPackage package)
        {
            CustomXmlPart part = package.GetCustomXmlPart("Config");
            // The re-serialized XML is encoded as UTF-8 bytes, the same form that AddConfig
            // decodes from Config.ToBytes.
            return part != null ? Config.NewInstance(Encoding.UTF8.GetBytes(part.Xml().ToString())) : null;
        }

        /// <summary>
        /// The bytes are decoded as UTF-8 to get the XML text, and the root of that text decides
        /// which part is replaced.
        /// </summary>
        public static void AddConfig(this OpenXmlPackage package, Config config)
        {
            package.SetCustomXml(Encoding.UTF8.GetString(config.ToBytes()));
        }

        public static void RemoveConfig(this OpenXmlPackage package)
        {
            package.RemoveCustomXml("Config");
        }

        /// <summary>
        /// An encrypted envelope kept in the document: the Base64 text of an "Encryption" part.
        /// </summary>
        public static bool IsEncryption(this OpenXmlPackage package)
        {
            // True when any part with root Encryption is related to the main part, whatever its
            // content.
            return package.GetCustomXmlPart("Encryption") != null;
        }

        public static Encryption GetEncryption(this OpenXmlPackage package)
        {
            CustomXmlPart part = package.GetCustomXmlPart("Encryption");
            // Root.Value joins all the text under the root; that text is Base64-decoded and handed
            // to Encryption.NewInstance.
            return part != null ? new Encryption().NewInstance(part.Xml().Root.Value.FromBase64String()) : null;
        }

        #endregion

        #region Protection

        /// <summary>
        /// Word's read-only document protection, or Excel's workbook structure protection, under a
        /// password hashed with SHA-512, a random salt and a spin count, as Office writes it.
        /// </summary>
        public static void Protect(this OpenXmlPackage package, string password)
        {
            // A fresh 16-byte salt from the cryptographic generator on each call, so protecting
            // twice with the same password stores different hashes.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            // Hashed with the default SpinCount, which is also the count written into the
            // protection element.
            string hash = PasswordHash(password, salt);
            var word = package as WordprocessingDocument;
            if (word != null)
            {
                // Requires the document to have a DocumentSettingsPart.
                Settings settings = word.MainDocumentPart.DocumentSettingsPart.Settings;
                // Any earlier protection is removed, so only the new element holds.
                settings.Elements<DocumentProtection>().ToList().ForEach(o => o.Remove());
                settings.AddChild(new DocumentProtection
                {
                    Edit = DocumentProtectionValues.ReadOnly,
                    Enforcement = OnOffValue.FromBoolean(true),
                    AlgorithmName = "SHA-512",
                    HashValue = hash,
                    SaltValue = salt.ToBase64String(),
                    SpinCount = SpinCount
                });
                // Saves the settings root into its part so the change is in the package.
                settings.Save();
                return;
            }
            // Any package that is not Word is handled as Excel.
            Workbook workbook = ((SpreadsheetDocument)package).WorkbookPart.Workbook;
            workbook.Elements<WorkbookProtection>().ToList().ForEach(o => o.Remove());
            var protection = new WorkbookProtection
            {
                LockStructure = true,
                WorkbookAlgorithmName = "SHA-512",
                WorkbookHashValue = hash,
                WorkbookSaltValue = salt.ToBase64String(),
                WorkbookSpinCount = SpinCount
            };
            // The spreadsheet schema places workbookProtection before bookViews and sheets, so the
            // element goes before the first bookViews or, if there is none, before sheets.
            OpenXmlElement before = workbook.GetFirstChild<BookViews>() ?? (OpenXmlElement)workbook.GetFirstChild<Sheets>();
            workbook.InsertBefore(protection, before);
            workbook.Save();
        }

        /// <summary>
        /// Removes the protection when the password matches; false when it does not.
        /// </summary>
        public static bool UnProtect(this OpenXmlPackage package, string password)
        {
            var word = package as WordprocessingDocument;
            if (word != null)
            {
                Settings settings = word.MainDocumentPart.DocumentSettingsPart.Settings;
                // Only the first protection element is checked and removed.
                DocumentProtection protection = settings.Elements<DocumentProtection>().FirstOrDefault();
                if (protection == null)
                {
                    // No protection counts as already unprotected: the result is true and nothing
                    // is saved.
                    return true;
                }
                // The hash is recomputed with the stored salt and spin count and compared as
                // Base64 text; on a mismatch the element stays and false is returned.
                if (PasswordHash(password, protection.SaltValue.Value.FromBase64String(), (int)protection.SpinCount.Value) != protection.HashValue.Value)
                {
                    return false;
                }
                protection.Remove();
                settings.Save();
                return true;
            }
            Workbook workbook = ((SpreadsheetDocument)package).WorkbookPart.Workbook;
            // Only the first workbookProtection is checked and removed.
            WorkbookProtection book = workbook.Elements<WorkbookProtection>().FirstOrDefault();
            if (book == null)
            {
                // No protection counts as already unprotected and returns true without saving.
                return true;
            }
            // The stored salt and spin count are used, so a workbook protected with another count
            // still verifies.
            if (PasswordHash(password, book.WorkbookSaltValue.Value.FromBase64String(), (int)book.WorkbookSpinCount.Value) != book.WorkbookHashValue.Value)
            {
                return false;
            }
            book.Remove();
            workbook.Save();
            return true;
        }

        public static bool IsProtected(this OpenXmlPackage package)
        {
            var word = package as WordprocessingDocument;
            if (word != null)
            {
                DocumentSettingsPart part = word.MainDocumentPart.DocumentSettingsPart;
                // A Word document without a settings part reads as unprotected, and only an
                // element whose Enforcement is present and true counts.
                return part != null && part.Settings.Elements<DocumentProtection>().Any(o => o.Enforcement != null && o.Enforcement.Value);
            }
            // For Excel, any workbookProtection element counts, whatever its attributes.
            return ((SpreadsheetDocument)package).WorkbookPart.Workbook.Elements<WorkbookProtection>().Any();
        }

        /// <summary>
        /// H(salt + password in UTF-16), then spinCount times H(hash + iteration as 4 bytes).
        /// </summary>
        private static string PasswordHash(string password, byte[] salt, int spinCount = SpinCount)
        {
            using (var sha = SHA512.Create())
            {
                // The password is encoded as UTF-16LE (Encoding.Unicode) and appended after the
                // salt.
                byte[] hash = sha.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(password)).ToArray());
                // With the default count this makes 100001 SHA-512 computations in all, one for
                // the initial hash and one per iteration.
                for (int i = 0; i < spinCount; i++)
                {
                    // BitConverter gives the 4 bytes of i in the machine's byte order, which is
                    // little-endian on x86 and x64.
                    hash = sha.ComputeHash(hash.Concat(BitConverter.GetBytes(i)).ToArray());
                }
                // The 64-byte SHA-512 result is returned as Base64, the same form that HashValue
                // stores.
                return hash.ToBase64String();
            }
        }

        #endregion

        #region Signatures and manifest

        private static IReference GetReference(Uri uri, string contentType, Stream data, ICryptoService service, bool oldHash)
        {
            IReference reference = ReferenceFactory.NewInstance();
            // For example: "/customXml/item1.xml?ContentType=application/xml". The content type is
            // part of the URI, so changing it changes the reference.
            reference.Uri = string.Format("{0}?ContentType={1}", uri.OriginalString, contentType);
            reference.DigestMethod = DigestMethod;
            // The stream passed in is owned and disposed here, so every caller must pass a fresh
            // stream.
            using (data)
            {
                reference.DigestValue = service.HashData(data, oldHash).ToBase64String();
            }
            return reference;
        }

        public static Dictionary<ISignature, IReference> GetSignatureCollection(this OpenXmlPackage package, ICryptoService service, Config config, bool oldHash)
        {
            var result = new Dictionary<ISignature, IReference>();
            foreach (CustomXmlPart part in package.GetCustomXmlParts(SignatureRoot))
            {
                // Parsed from the part's XML re-serialized without formatting, while the reference
                // below digests the stored bytes.
                ISignature signature = SignatureFactory.NewInstance(part.Xml().ToString(SaveOptions.DisableFormatting));
                signature.UriSign = part.Uri.OriginalString;
                // Each signature part gives one entry: the parsed signature, with UriSign set to
                // its part name, paired with a reference over that part.
                result.Add(signature, GetReference(part.Uri, part.ContentType, part.GetStream(FileMode.Open, FileAccess.Read), service, oldHash));
            }
            return result;
        }

        public static Dictionary<Uri, XmlDocument> GetSignaturesXml(this OpenXmlPackage package)
        {
            var result = new Dictionary<Uri, XmlDocument>();
            foreach (CustomXmlPart part in package.GetCustomXmlParts(SignatureRoot))
            {
                // PreserveWhitespace keeps the text exactly as stored, which XML signature
                // processing needs; unlike GetSignatureCollection, the XML is not re-serialized.
                var xml = new XmlDocument { PreserveWhitespace = true };
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    xml.Load(stream);
                }
                result.Add(part.Uri, xml);
            }
            return result;
        }

        /// <summary>
        /// Writes the signature into a new customXml part related to the main part and returns
        /// its reference.
        /// </summary>
        public static IReference AddSignature(this OpenXmlPackage package, ISignature signature, ICryptoService service)
        {
            // Always a new part rather than a SetCustomXml replacement, so several signatures can
            // coexist.
            var part = package.MainPart().AddNewPart<CustomXmlPart>("application/xml", null);
            part.Write(signature.ToXml());
            // UriSign is set after the XML is written, to the name of the new part.
            signature.UriSign = part.Uri.OriginalString;
            // Digests the bytes just written with oldHash false, so a new signature part is always
            // hashed in the current mode.
            return GetReference(part.Uri, part.ContentType, part.GetStream(FileMode.Open, FileAccess.Read), service, false);
        }

        /// <summary>
        /// Deletes the signature part and empties the signer's label texts.
        /// </summary>
        public static void RemoveSignature(this OpenXmlPackage package, Uri uri, string signerId)
        {
            package.DeleteParts(new[] { uri });
            package.Package.ClearLabel(signerId);
        }

        /// <summary>
        /// Moves a signature from its old part into a new customXml part.
        /// </summary>
        public static IReference MoveSignature(this OpenXmlPackage package, ISignature signature, Uri uri, ICryptoService service)
        {
            package.DeleteParts(new[] { uri });
            // The new part gets a new name, so the returned reference and signature.UriSign point
            // there and no longer at uri.
            return package.AddSignature(signature, service);
        }

        /// <summary>
        /// Deletes the signature parts and empties every label text.
        /// </summary>
        public static void ClearSignatureCollection(this OpenXmlPackage package, IEnumerable<Uri> parts, Config config)
        {
            package.DeleteParts(parts);
            package.Package.ClearLabelCollection();
        }

        /// <summary>
        /// Parts are deleted through the parts that relate to them, so their relationships go too.
        /// </summary>
        private static void DeleteParts(this OpenXmlPackage package, IEnumerable<Uri> uris)
        {
            // Null URIs are skipped, and names are compared case-sensitively by OriginalString.
            var names = uris.Where(o => o != null).Select(o => o.OriginalString).ToList();
            // Only parts related directly to the main part are found, so any other URI is ignored.
            // The list is copied first because DeletePart changes Parts.
            foreach (IdPartPair pair in package.MainPart().Parts.Where(o => names.Contains(o.OpenXmlPart.Uri.OriginalString)).ToList())
            {
                package.MainPart().DeletePart(pair.OpenXmlPart);
            }
        }

        /// <summary>
        /// A reference for every part of the package except document properties, signatures, the
        /// label texts (GetCustomManifest covers them), the label images and the background images
        /// named in excludeBgImageNames: what signing and labelling change. A relationship part is
        /// digested without the relationships to those parts, which signing adds and removes.
        /// </summary>
        public static IManifest GetManifest(this OpenXmlPackage package, ICryptoService service, IEnumerable<string> excludeBgImageNames, bool oldHash)
        {
            // A writable package is saved first so that the System.IO.Packaging parts hashed below
            // hold the SDK's pending changes; a read-only package is hashed as it was opened.
            if (package.FileOpenAccess != FileAccess.Read)
            {
                package.Save();
            }
            // Main folder of the package, used to root relative names below.
            string root = package is WordprocessingDocument ? "/word" : "/xl";
            var excluded = new List<string>();
            excluded.AddRange(package.GetCustomXmlParts(SignatureRoot).Select(o => o.Uri.OriginalString));
            excluded.AddRange(package.GetCustomXmlParts("SignerList").Select(o => o.Uri.OriginalString));
            excluded.AddRange(package.Package.GetImagesUri(new[] { root }));
            if (!excludeBgImageNames.IsNullOrEmpty())
            {
                excluded.AddRange(package.Package.GetBackGroundImagesUri(new[] { root }, excludeBgImageNames));
            }
            // Relative names are rooted in the main folder and every name is lower-cased, so
            // exclusion is case-insensitive. For example, "media/image1.png" in Word becomes
            // "/word/media/image1.png".
            excluded = excluded.Select(o => o.StartsWith("/") ? o : root + "/" + o).Select(o => o.ToLower()).ToList();

            IManifest manifest = ManifestFactory.NewInstance();
            // Ordinal order of part names fixes the order of the references, so the same content
            // always gives the same manifest whatever the order of the zip entries.
            foreach (PackagePart part in package.Package.GetParts().OrderBy(o => o.Uri.OriginalString, StringComparer.Ordinal))
            {
                string name = part.Uri.OriginalString;
                // Everything under "/docProps/" is skipped. This prefix test is on the original
                // name, while the excluded list is compared in lower case.
                if (name.StartsWith("/docProps/") || excluded.Contains(name.ToLower()))
                {
                    continue;
                }
                // A relationship part is digested as the canonical text from GetRelationshipLines
                // instead of its XML, so adding or removing relationships to excluded parts leaves
                // its digest unchanged.
                Stream data = PackUriHelper.IsRelationshipPartUri(part.Uri)
                    ? new MemoryStream(package.Package.GetRelationshipLines(part.Uri, excluded).Utf8GetBytes())
                    : part.GetStream(FileMode.Open, FileAccess.Read);
                manifest.AddReference(GetReference(part.Uri, part.ContentType, data, service, oldHash));
            }
            return manifest;
        }

        /// <summary>
        /// The relationships of a relationship part, one "id type target mode" line each in order
        /// of id, leaving out those to document properties and to the excluded parts.
        /// </summary>
        private static string GetRelationshipLines(this Package package, Uri uri, List<string> excluded)
        {
            // The source of "/_rels/.rels" is the package root "/", whose relationships belong to
            // the Package itself rather than to a part.
            Uri source = PackUriHelper.GetSourcePartUriFromRelationshipPartUri(uri);
            var relationships = source.OriginalString == "/" ? package.GetRelationships() : package.GetPart(source).GetRelationships();
            // Internal targets are resolved to absolute part names before filtering; external
            // targets are kept as written and never filtered. Each line holds the id, the type
            // URI, the target and Internal or External, separated by spaces, and lines are joined
            // with "\n".
            return string.Join("\n", relationships
                .Select(o => new { o.Id, o.RelationshipType, o.TargetMode, Target = o.TargetMode == TargetMode.External ? o.TargetUri.OriginalString : PackUriHelper.ResolvePartUri(o.SourceUri, o.TargetUri).OriginalString })
                .Where(o => o.TargetMode == TargetMode.External || !o.Target.StartsWith("/docProps/") && !excluded.Contains(o.Target.ToLower()))
                .OrderBy(o => o.Id, StringComparer.Ordinal)
                .Select(o => string.Join(" ", o.Id, o.RelationshipType, o.Target, o.TargetMode)));
        }

        /// <summary>
        /// One reference a signer over the label text part: the digest of the names of the
        /// signer's elements, which signing fills but does not add or remove.
        /// </summary>
        public static IManifest GetCustomManifest(this OpenXmlPackage package, ICryptoService service, List<string> signerIds)
        {
            IManifest manifest = ManifestFactory.NewInstance();
            CustomXmlPart part = package.GetCustomXmlPart("SignerList");
            // Without a SignerList part the manifest is returned empty.
            if (part == null)
            {
                return manifest;
            }
            XDocument xDoc = part.Xml();
            foreach (string signerId in signerIds)
            {
                // Only names are digested, not values, so filling in the texts at signing keeps
                // the digest. The "_" stops signer "S1" from matching "S10_..." elements. For
                // example, S1_L1_Name and S1_L1_Date give "S1_L1_Name;S1_L1_Date", and a signer
                // with no elements digests the empty string.
                string names = string.Join(";", xDoc.Root.Elements().Select(o => o.Name.LocalName).Where(o => o.StartsWith(signerId + "_")));
                IReference reference = GetReference(part.Uri, part.ContentType, new MemoryStream(names.Utf8GetBytes()), service, false);
                // Every reference points at the same part, so "#signerId" gives each signer its
                // own URI.
                reference.Uri += "#" + signerId;
                manifest.AddReference(reference);
            }
            return manifest;
        }

        /// <summary>
        /// Keeps, for each label ("signerId_labelId") whose background is a file, the original
        /// image and its digest in the "LabelBackgroundList" part, beside the label's picture key.
        /// </summary>
        public static void SetLabelsBackgroundImageHash(this OpenXmlPackage package, ICryptoService service, Dictionary<string, byte[]> items)
        {
            XDocument images = package.GetLabelImageList();
            // The list is rebuilt from items alone, and SetCustomXml then replaces the earlier one
            // completely, so labels missing from items are dropped.
            var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("LabelBackgroundList"));
            foreach (KeyValuePair<string, byte[]> item in items)
            {
                // The image list only supplies the extUri; a key without an image entry gets an
                // empty extUri, which FindImage later treats as no picture.
                XElement image = images != null ? images.Root.Element(item.Key) : null;
                xDoc.Root.Add(new XElement(item.Key,
                    new XAttribute("extUri", image != null ? image.GetAttrValue("extUri") : string.Empty),
                    new XAttribute("hash", service.HashData(item.Value).ToBase64String()),
                    item.Value.ToBase64String()));
            }
            package.SetCustomXml(xDoc.Declaration + xDoc.ToString(SaveOptions.DisableFormatting));
        }

        #endregion
    }
}
