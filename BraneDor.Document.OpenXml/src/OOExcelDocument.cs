/*
 * Wraps an .xlsx workbook, opened through the Open XML SDK, as a signable document. NewInstance
 * checks the file first, then Init opens the package and optionally sets up the crypto service.
 * Init also reads the final flag and packet mode, then the stored policy, config and signatures.
 * Most overrides forward to extension methods on the SpreadsheetDocument held in _parent. Label
 * work builds an ExcelLabelsImage over that package and then calls Open again. Open records the
 * full path in _fileName and clears File, so later reads of File are rebuilt from that path.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using BraneDor.Configuration;
using BraneDor.Core;
using BraneDor.Crypto;
using BraneDor.Document.Enum;
using BraneDor.Encription;
using BraneDor.Signature;
using BraneDor.SignaturePolicy;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

#endregion

namespace BraneDor.Document
{
    /// <summary>
    /// The Excel (.xlsx) document, member by member as OOWordDocument: the package work goes
    /// through the shared Open XML helpers, the labels through ExcelLabelsImage.
    /// </summary>
    public class OOExcelDocument : OODocumentBase
    {
        #region Fields

        /// <summary>
        /// Compared with the lowercased extension, so "Book.XLSX" matches as well.
        /// </summary>
        private const string Extension = ".xlsx";

        /// <summary>
        /// The watermark is the centre section of the sheets' header, in grey.
        /// </summary>
        private const string WaterMarkHeader = "&C&K7F7F7F";

        /// <summary>
        /// Set by Open; IsOpened is true whenever this is non-null.
        /// </summary>
        private SpreadsheetDocument _parent;

        private FileInfo _file;

        private string _fileName;

        #endregion

        #region PublicProperty

        public override EDocumentType DocumentType
        {
            get { return EDocumentType.Excel; }
        }

        public override object Parent
        {
            get { return _parent; }
        }

        public override bool IsOpened
        {
            get { return _parent != null; }
            // Assignments are ignored; the open state follows _parent alone.
            set { }
        }

        public override bool IsModified { get; set; }

        public override FileInfo File
        {
            // Open clears _file once it has stored the path, so after opening, each read builds a
            // fresh FileInfo from _fileName.
            get { return _file ?? new FileInfo(_fileName); }
            protected set { _file = value; }
        }

        #endregion

        #region Init

        /// <summary>
        /// File must be set before Open, because Open with no name reads it. If any later step
        /// throws, the package is closed before the exception is rethrown, so a failed Init leaves
        /// no open handle.
        /// </summary>
        private void Init(FileInfo file, bool paralel, bool withOutCryptoService)
        {
            File = file;
            Open();
            try
            {
                if (!withOutCryptoService)
                {
                    InitCryptoService();
                }
                LegalStatus = EDocumentLegalStatus.Default;
                IsFinal = _parent.Final();
                SetPacketMode(paralel);
                InitCollections();
            }
            catch (Exception)
            {
                if (_parent != null)
                {
                    Close();
                }
                throw;
            }
        }

        /// <summary>
        /// The crypto service is released in the finally block even when loading fails. The policy
        /// is set with a null reference, which GetManifest fills in later. Config falls back to an
        /// empty Config when the package stores none. The manifest is cleared so that it is rebuilt
        /// from scratch.
        /// </summary>
        private void InitCollections()
        {
            ICryptoService service = null;
            try
            {
                service = GetCryptoService();
                base.SetSignaturePolicy(new KeyValuePair<ISignaturePolicy, IReference>(_parent.GetSignaturePolicy(), null));
                IsEncryption = _parent.IsEncryption();
                Configuration = _parent.GetConfig() ?? new Config();
                SignatureDictionary = _parent.GetSignatureCollection(service, Configuration, false);
                Manifest.ClearReferences();
            }
            finally
            {
                FreeCryptoService(service);
            }
        }

        /// <summary>
        /// Only a non-empty .xlsx file is accepted; anything else gives null.
        /// </summary>
        public override IDocument NewInstance(object value, bool paralel = false, bool withOutCryptoService = false)
        {
            var file = value as FileInfo;
            // For example, a zero-byte report.xlsx or a data.xls file gives null, and no package
            // is opened.
            if (file == null || file.Extension.ToLower() != Extension || file.Length == 0)
            {
                return null;
            }
            var doc = new OOExcelDocument();
            doc.Init(file, paralel, withOutCryptoService);
            return doc;
        }

        #endregion

        #region Manifest and checks

        /// <summary>
        /// Without oldHash, it adds the policy reference only if none is set yet. It then adds the
        /// package references, leaving out label background images, and a custom manifest over the
        /// policy's signer ids. With oldHash, it computes the same three items in old-hash mode and
        /// passes them to SetOldHashObjects instead of the manifest.
        /// </summary>
        protected override void GetManifest(ICryptoService service, bool oldHash = false)
        {
            if (!oldHash)
            {
                if (GetSignaturePolicyReference() == null)
                {
                    base.SetSignaturePolicy(new KeyValuePair<ISignaturePolicy, IReference>(SignaturePolicy ?? _parent.GetSignaturePolicy(),
                                                                                        _parent.GetSignaturePolicyReference(service, false)));
                }
                Manifest.AddRangeReference(_parent.GetManifest(service, GetExcludeBackgroundImageElementName(), false).References, true);
                // Reads SignaturePolicy.SignerCollection, so a policy must be set at this point.
                Manifest.AddRangeReference(_parent.GetCustomManifest(service, SignaturePolicy.SignerCollection.Select(o => o.Id).ToList()).References, false);
            }
            else
            {
                var manifests = _parent.GetManifest(service, GetExcludeBackgroundImageElementName(), true).References.ToList();
                var signReferences = _parent.GetSignatureCollection(service, Configuration, true);
                var policyReferences = new KeyValuePair<ISignaturePolicy, IReference>(SignaturePolicy, _parent.GetSignaturePolicyReference(service, true));
                SetOldHashObjects(policyReferences, manifests, signReferences);
            }
        }

        protected override IEnumerable<IReference> GetBaseReferenceCollection(ICryptoService service)
        {
            return _parent.GetManifest(service, GetExcludeBackgroundImageElementName(), false).References;
        }

        protected override bool CheckTextLabel(ICryptoService service)
        {
            return CheckTextLabel(_parent.GetLabelList(), service);
        }

        protected override Dictionary<Uri, XmlDocument> GetSignaturesXml()
        {
            return _parent.GetSignaturesXml();
        }

        protected override void SetLabelsBackgroundImageHash(ICryptoService service, Dictionary<string, byte[]> items)
        {
            _parent.SetLabelsBackgroundImageHash(service, items);
        }

        /// <summary>
        /// Every .xlsx is an Excel 2007 or later workbook.
        /// </summary>
        protected override bool CheckCompatibilityMode()
        {
            return true;
        }

        #endregion

        #region Open, close, save

        /// <summary>
        /// The existence check comes before the extension check. A missing file throws
        /// FileNotFoundException carrying its path, or an empty message when File is null. The
        /// package is opened for editing.
        /// </summary>
        public override void Open(string fileName = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    File = new FileInfo(fileName);
                }
                // With an empty fileName, this uses the File set earlier, or the FileInfo rebuilt
                // from _fileName.
                if (File == null || !File.Exists)
                {
                    throw new FileNotFoundException(File == null ? string.Empty : File.FullName);
                }
                if (File.Extension.ToLower() != Extension)
                {
                    throw new Exception(string.Format("Invalid file type {0}", File.FullName));
                }
                _fileName = File.FullName;
                _parent = SpreadsheetDocument.Open(File.FullName, true);
            }
            finally
            {
                // Runs on success and on failure, so File is cleared on both paths.
                File = null;
            }
        }

        public override void Close()
        {
            _parent.Close();
        }

        public override void Save()
        {
            // The package is flushed before the workbook part is saved.
            _parent.Package.Flush();
            _parent.WorkbookPart.Workbook.Save();
        }

        public override void AppendChanges()
        {
            // Commits by closing the package; the package is not reopened here.
            _parent.Close();
        }

        public override void MarkAsFinal(bool final)
        {
            // IsFinal takes the value the package returns, but which event fires depends on the
            // requested value, not on that result.
            IsFinal = _parent.MarkAsFinal(final);
            if (final)
            {
                FinalizedEvent(new DocumentEventArgs());
            }
            else
            {
                UnfinalizedEvent(new DocumentEventArgs());
            }
        }

        #endregion

        #region Watermark

        private IEnumerable<Worksheet> Worksheets
        {
            // Evaluated again on every use, so it always reflects the current worksheet parts.
            get { return _parent.WorkbookPart.WorksheetParts.Select(o => o.Worksheet); }
        }

        /// <summary>
        /// The text goes into the centre of each sheet's header, unless a watermark is there.
        /// </summary>
        protected override void AddWaterMarkInDocument(string text)
        {
            foreach (Worksheet sheet in Worksheets)
            {
                HeaderFooter headerFooter = sheet.GetFirstChild<HeaderFooter>();
                if (headerFooter == null)
                {
                    headerFooter = new HeaderFooter();
                    // The header goes where the schema orders it: after the page margins and page
                    // setup, before the breaks, drawings, tables and extensions.
                    sheet.AddChild(headerFooter);
                }
                // A header that already starts with the prefix is left alone, so a second call
                // does not stack watermarks. Other header text is replaced: "&LPage" becomes
                // "&C&K7F7F7F" followed by the text.
                if (headerFooter.OddHeader != null && headerFooter.OddHeader.Text.StartsWith(WaterMarkHeader))
                {
                    continue;
                }
                headerFooter.OddHeader = new OddHeader(WaterMarkHeader + text);
                sheet.Save();
            }
            // The package is saved once, after every sheet has been handled.
            Save();
        }

        protected override void DeleteWaterMarkFromDocument()
        {
            foreach (Worksheet sheet in Worksheets)
            {
                HeaderFooter headerFooter = sheet.GetFirstChild<HeaderFooter>();
                // Only headers carrying the watermark prefix are removed; all other headers stay.
                if (headerFooter == null || headerFooter.OddHeader == null || !headerFooter.OddHeader.Text.StartsWith(WaterMarkHeader))
                {
                    continue;
                }
                headerFooter.OddHeader.Remove();
                // The HeaderFooter element is dropped only when the odd header was its last child,
                // so any other headers or footers survive.
                if (!headerFooter.HasChildren)
                {
                    headerFooter.Remove();
                }
                sheet.Save();
            }
            Save();
        }

        #endregion

        #region Policy, config, signatures

        protected override void SetConfig(Config config)
        {
            _parent.AddConfig(config);
        }

        protected override void RemoveConfig()
        {
            _parent.RemoveConfig();
        }

        protected override void AddCustomXmlPart(string xml)
        {
            _parent.AddSignerList(xml);
        }

        protected override IReference SetSignaturePolicy(ISignaturePolicy signaturePolicy, ICryptoService service)
        {
            _parent.AddSignaturePolicy(signaturePolicy);
            return _parent.GetSignaturePolicyReference(service, false);
        }

        protected override void RemoveSignaturePolicy()
        {
            _parent.RemoveSignaturePolicy();
            SetSignaturePolicy(new KeyValuePair<ISignaturePolicy, IReference>(null, null));
        }

        protected override int GetSignaturePolicyFileCount()
        {
            return _parent.GetSignaturePolicyFileCount();
        }

        protected override void AddSignature(ISignature signature, ICryptoService service)
        {
            SignatureDictionary.Add(signature, _parent.AddSignature(signature, service));
        }

        protected override void RemoveSignature(ISignature signature, ISigner signer)
        {
            // The package part is removed using the stored URI, which is looked up before the
            // dictionary entry is dropped. Labels are blanked next. Removing the last signature
            // unmarks the document as final.
            _parent.RemoveSignature(SignatureDictionary.FirstOrDefault(o => o.Key == signature).Value.GetUri(), signer.Id);
            RemoveSignatureLabels(signer);
            SignatureDictionary.Remove(signature);
            if (SignatureDictionary.IsNullOrEmpty())
            {
                MarkAsFinal(false);
            }
        }

        public override void MoveOldSignature()
        {
            if (!ContainsOldSignature)
            {
                return;
            }
            ICryptoService service = null;
            try
            {
                service = GetCryptoService();
                // ToList takes a snapshot, so the Add calls inside the loop do not change the
                // sequence being enumerated. Only signatures whose UriSign starts with
                // "/BraneDorSign" are moved.
                foreach (var signature in SignatureDictionary.Where(o => o.Key.UriSign.StartsWith("/BraneDorSign")).ToList())
                {
                    BeforeMoveOldSignature(signature.Key);
                    SignatureDictionary.Add(signature.Key, _parent.MoveSignature(signature.Key, signature.Value.GetUri(), service));
                }
            }
            finally
            {
                FreeCryptoService(service);
            }
        }

        public override void ClearSignatureCollection()
        {
            // Does nothing when there are no signatures.
            if (SignatureCollection.IsNullOrEmpty())
            {
                return;
            }
            // Package parts are removed by their stored URIs before the labels and the base
            // cleanup.
            _parent.ClearSignatureCollection(SignatureDictionary.Select(o => o.Value.GetUri()), Configuration);
            RemoveSignatureLabels(null);
            AfterClearSignatureCollection();
        }

        #endregion

        #region Labels

        /// <summary>
        /// Blanks the signer's label images, or every label of the policy when signer is null,
        /// and opens the document again.
        /// </summary>
        private void RemoveSignatureLabels(ISigner signer)
        {
            // The finally block closes the helper and reopens the package on every path, including
            // the early returns inside the try.
            if (SignaturePolicy == null)
            {
                return;
            }
            ExcelLabelsImage helper = null;
            try
            {
                helper = new ExcelLabelsImage(_parent, File, false);
                if (!helper.IsLabelsPresent)
                {
                    return;
                }
                if (signer == null)
                {
                    helper.RemoveLabels(SignaturePolicy);
                    return;
                }
                var labels = helper.GetSignatureLabels(signer);
                if (labels.Any())
                {
                    helper.RemoveLabels(signer, labels, SignaturePolicy);
                }
            }
            finally
            {
                if (helper != null)
                {
                    helper.Close();
                }
                Open();
            }
        }

        protected override void InsertLabels()
        {
            // A missing policy, or a policy without labels, inserts nothing.
            if (SignaturePolicy == null || !SignaturePolicy.LabelCollection.Any())
            {
                return;
            }
            // The label images are created first; the signer list is then built from the same
            // policy.
            new ExcelLabelsImage(_parent, File, true).CreateLabels(SignaturePolicy);
            _parent.CreateSignerList(SignaturePolicy);
        }

        /// <summary>
        /// Fills the signer's label texts in the stored list, then draws the signer's stamps.
        /// </summary>
        protected override void AddLabels(Certificate.ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment, string comment, byte[] backGroundImage = null)
        {
            // A signer with no labels gets neither text nor stamps. In the stored SignerList, each
            // matching element receives its filled template. The body is filled only when its
            // template is non-blank, and null line templates fill as empty. Names missing from the
            // list are skipped.
            if (signer == null || signer.LabelCollection.IsNullOrEmpty())
            {
                return;
            }
            CustomXmlPart part = _parent.GetCustomXmlPart("SignerList");
            if (part != null)
            {
                XDocument xDoc = part.Xml();
                foreach (ISignatureLabel label in signer.LabelCollection)
                {
                    var bodies = new List<Tuple<string, string>>();
                    if (label.Body != null && !label.Body.Template.IsNullOrWhiteSpace())
                    {
                        bodies.Add(new Tuple<string, string>(label.GetListName(signer.Id), label.Body.Template));
                    }
                    bodies.AddRange(label.Lines.Select(o => new Tuple<string, string>(label.GetListName(signer.Id, o.Name), o.Template ?? string.Empty)));
                    foreach (var body in bodies.Where(o => xDoc.Root.Element(o.Item1) != null))
                    {
                        xDoc.Root.Element(body.Item1).Value = FillTemplate(body.Item2, certificateInfo, signer, commitment, comment);
                    }
                }
                // XDocument.ToString omits the declaration, so it is written out and prepended
                // explicitly.
                _parent.AddSignerList(new XDeclaration("1.0", "utf-8", null) + xDoc.ToString(SaveOptions.DisableFormatting));
            }

            Exception exc = null;
            try
            {
                // The stamps use a fresh SignerList built from line texts only, with no body. It
                // is passed together with the issuer serial number and the optional background
                // image.
                var helper = new ExcelLabelsImage(_parent, File, false);
                var labels = helper.GetSignatureLabels(signer);
                var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("SignerList"));
                foreach (ISignatureLabel label in labels)
                {
                    doc.Root.Add(label.Lines.Select(o => new XElement(label.GetListName(signer.Id, o.Name),
                        FillTemplate(o.Template ?? string.Empty, certificateInfo, signer, commitment, comment))));
                }
                helper.AddLabels(signer, labels, doc, certificateInfo.IssuerSerialNumber, backGroundImage);
            }
            catch (Exception exc1)
            {
                // Logged and then rethrown.
                Logger.WriteFatalException("DocumentProvider.Sign", exc1);
                exc = exc1;
                throw;
            }
            finally
            {
                // Reopening is always attempted. If it fails, an exception from drawing the stamps
                // is thrown in its place; otherwise the reopening error propagates.
                try
                {
                    Open();
                }
                catch (Exception)
                {
                    if (exc != null) throw exc;
                    throw;
                }
            }
        }

        /// <summary>
        /// The original label backgrounds kept at signing: each picture's image part, the stored
        /// digest and the image.
        /// </summary>
        protected override IEnumerable<Tuple<Uri, string, byte[]>> GetOriginalBackgroundLabelList()
        {
            var result = new List<Tuple<Uri, string, byte[]>>();
            CustomXmlPart part = _parent.GetCustomXmlPart("LabelBackgroundList");
            if (part == null)
            {
                // An empty list when the workbook holds no LabelBackgroundList part.
                return result;
            }
            foreach (XElement element in part.Xml().Root.Elements())
            {
                // Each child's local name selects images under /xl. Its hash attribute and its
                // base64 content are paired with every matched image URI, so one element can yield
                // several tuples.
                result.AddRange(_parent.Package.GetBackGroundImagesUri(new[] { "/xl" }, new[] { element.Name.LocalName })
                    .Select(o => new Tuple<Uri, string, byte[]>(new Uri(o, UriKind.Relative), element.GetAttrValue("hash"), element.Value.FromBase64String())));
            }
            return result;
        }

        protected override void RemoveLabels(ISignaturePolicy policy)
        {
            var helper = new ExcelLabelsImage(_parent, File, true);
            if (helper.IsLabelsPresent)
            {
                helper.DeleteLabels();
            }
            foreach (var root in new[] { "LabelImageList", "LabelBackgroundList", "SignerList" })
            {
                CustomXmlPart part;
                // Repeats until no part with that root remains, so duplicates are removed too; two
                // SignerList parts mean two deletions.
                while ((part = _parent.GetCustomXmlPart(root)) != null)
                {
                    _parent.WorkbookPart.DeletePart(part);
                }
            }
        }

        #endregion

        #region Protection

        public override Encryption GetEncryption()
        {
            return _parent.GetEncryption();
        }

        protected override void Protect(string password)
        {
            // Password protection, like the checks around it, is forwarded to the package's
            // extension methods.
            _parent.Protect(password);
        }

        protected override bool UnProtect(string password)
        {
            return _parent.UnProtect(password);
        }

        protected override bool IsProtect()
        {
            return _parent.IsProtected();
        }

        #endregion
    }
}
