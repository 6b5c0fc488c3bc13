/*
 * Wraps a .docx file, opened through the Open XML SDK, as a signable document. NewInstance filters
 * candidate files and calls Init, which opens the package, sets up the crypto service and loads
 * policy, configuration and signatures into the base class state. Every member shares the single
 * _parent package, and most delegate to helpers on it. Label work goes through WordLabelsImage,
 * and several of those paths reopen the file afterwards from the path kept in _fileName. Manifest,
 * policy, signature and label changes keep SignatureDictionary and the cached policy in step with
 * what is written to the package. A watermark is kept as a tagged content control in the default
 * header of the body's section properties.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using BraneDor.Configuration;
using BraneDor.Core;
using BraneDor.Crypto;
using BraneDor.Encription;
using BraneDor.Signature;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Collection;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Vml.Wordprocessing;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Vml.Office;
using BraneDor.Document.Enum;

#endregion

namespace BraneDor.Document
{
    /// <summary>
    /// Класс для создания электронного документа
    /// </summary>
    public class OOWordDocument : OODocumentBase
    {
        #region Fields

        /// <summary>
        /// Compared against the lowercased file extension, so Report.DOCX and report.docx both pass
        /// in NewInstance and Open.
        /// </summary>
        private const string Extension = ".docx";

        /// <summary>
        /// Открытый документ, если пусто документ закрыт
        /// </summary>
        private WordprocessingDocument _parent;

        /// <summary>
        /// Путь к файлу
        /// </summary>
        private FileInfo _file;

        /// <summary>
        /// Full path recorded by Open. File falls back to it because Open always resets _file to
        /// null, so a later call to Open() with no argument finds the same file again.
        /// </summary>
        private string _fileName;

        #endregion

        #region PublicProperty

        /// <summary>
        /// Тип документа
        /// </summary>
        public override EDocumentType DocumentType
        {
            get { return EDocumentType.Word; }
        }

        /// <summary>
        /// Exposes the WordprocessingDocument held in _parent as a plain object.
        /// </summary>
        public override object Parent
        {
            get { return _parent; }
        }

        public override bool IsOpened
        {
            // Derived only from whether _parent holds a reference; the setter discards any value
            // given to it.
            get { return _parent != null; }
            set { }
        }

        public override bool IsModified { get; set; }

        #endregion

        #region res

        #region Private Method

        /// <summary>
        /// Общая инициализация класса
        /// </summary>
        /// <param name="file">Файл с документом</param>
        /// <param name="paralel">Использовать для обработки несколько сертификатов</param>
        /// <param name="withOutCryptoService">Не использовать CryptoService</param>
        private void Init(FileInfo file, bool paralel = false, bool withOutCryptoService = false)
        {
            // Stores the file in _file so that Open below validates and opens it; Open then clears
            // _file and keeps the path in _fileName.
            File = file;

            Open();

            // Everything after a successful open runs under this guard, so a failure while reading
            // crypto, policy or signature data closes the package before the exception propagates.
            try
            {
                // When withOutCryptoService is set, no service is initialised here, although
                // InitCollections still calls GetCryptoService.
                if (!withOutCryptoService)
                {
                    InitCryptoService();
                }

                LegalStatus = EDocumentLegalStatus.Default;
                // The finalization state is read from the package rather than assumed.
                IsFinal = _parent.Final();

                // paralel is passed to the base to choose the packet mode used when several
                // certificates are processed.
                SetPacketMode(paralel);

                // Collections are loaded last, after the crypto service and packet mode are in
                // place, because InitCollections reads signatures through the service.
                InitCollections();
            }
            catch (Exception)
            {
                if (_parent != null)
                {
                    // Closes the package opened above so that a failed initialisation does not
                    // leave the file held open; the bare throw keeps the original stack trace.
                    Close();
                }

                throw;
            }
        }

        /// <summary>
        /// Инит коллекций
        /// </summary>
        private void InitCollections()
        {
            // Declared outside the try so the finally block can release whatever service was
            // obtained, even if a later step throws.
            ICryptoService service = null;

            try
            {
                service = GetCryptoService();

                //Инит полиси
                var pp = new KeyValuePair<ISignaturePolicy, IReference>(_parent.GetSignaturePolicy(), null);
                // The policy is cached with a null reference; GetManifest fills in the reference
                // the next time a manifest is built and finds none cached.
                base.SetSignaturePolicy(pp);

                IsEncryption = _parent.IsEncryption();
                // A document without stored configuration gets a default Config, so Configuration
                // is not null after this step.
                Configuration = _parent.GetConfig() ?? new Config();

                //Инит подписей
                base.SignatureDictionary = _parent.GetSignatureCollection(service, Configuration, false);

                // Manifest references are cleared after loading, so the next GetManifest starts
                // from an empty set.
                Manifest.ClearReferences();
            }
            finally
            {
                // Runs on success and on failure, so the service obtained above is always handed
                // back.
                FreeCryptoService(service);
            }
        }

        #endregion

        #region Override Method

        #endregion

        #region IDocument Members

        /// <summary>
        /// Создает новый экземпляр классп
        /// </summary>
        /// <param name="value">Путь к файлу</param>
        /// <param name="paralel">Использовать для обработки несколько сертификатов</param>
        /// <param name="withOutCryptoService">Не использовать CryptoService</param>
        /// <returns></returns>
        public override IDocument NewInstance(object value, bool paralel = false, bool withOutCryptoService = false)
        {
            // Only a FileInfo whose extension is .docx, in any letter case, is accepted; any other
            // value returns null rather than throwing.
            if (!(value is FileInfo) || (value as FileInfo).Extension.ToLower() != Extension)
            {
                return null;
            }

            var file = (FileInfo) value;

            // An empty file also yields null, so no open is attempted on it.
            if (file.Length == 0)
            {
                return null;
            }

            var doc = new OOWordDocument();

            // Any exception from Init reaches the caller, and no instance is returned in that
            // case.
            doc.Init(file, paralel, withOutCryptoService);

            return doc;
        }

        /// <summary>
        /// Получить из документа содержимое для подписи
        /// </summary>
        /// <returns></returns>
        protected override void GetManifest(ICryptoService service, bool oldHash = false)
        {
            // oldHash picks between two paths. Each passes the same flag on as the last argument
            // of the package helpers: false in this branch, true in the else branch.
            if (!oldHash)
            {
                //Добавить все объекты которые лежат в кастомных выражениях
                if (GetSignaturePolicyReference() == null)
                {
                    // Runs only when no policy reference is cached. It keeps the cached policy if
                    // there is one, otherwise reads the policy from the package, and pairs it with
                    // a freshly computed reference.
                    var signPolicy = new KeyValuePair<ISignaturePolicy, IReference>(SignaturePolicy ?? _parent.GetSignaturePolicy(),
                                                                                    _parent.GetSignaturePolicyReference(service, false));
                    base.SetSignaturePolicy(signPolicy);
                }

                //Добавить манифест
                Manifest.AddRangeReference(_parent.GetManifest(service, GetExcludeBackgroundImageElementName(), false).References, true);

                // Ids of the policy's signers decide which custom references the package adds
                // next.
                var list = SignaturePolicy.SignerCollection.Select(o => o.Id).ToList();

                //Добавить кастом ссылки
                Manifest.AddRangeReference(_parent.GetCustomManifest(service, list).References, false);
            }
            else
            {
                // Builds the old-hash manifest references, the signature collection and the policy
                // reference together and hands all three to SetOldHashObjects without adding
                // anything to Manifest.
                var manifests = _parent.GetManifest(service, GetExcludeBackgroundImageElementName(), true).References.ToList();
                var signReferences = _parent.GetSignatureCollection(service, Configuration, true);
                var policyReferences = new KeyValuePair<ISignaturePolicy, IReference>(SignaturePolicy,
                                                                                      _parent.GetSignaturePolicyReference(service, true));

                SetOldHashObjects(policyReferences, manifests, signReferences);
            }
        }

        /// <summary>
        /// Returns the same package manifest that the normal GetManifest path adds. It is not added
        /// to Manifest and not combined with policy or custom references.
        /// </summary>
        protected override IEnumerable<IReference> GetBaseReferenceCollection(ICryptoService service)
        {
            return _parent.GetManifest(service, GetExcludeBackgroundImageElementName(), false).References;
        }

        /// <summary>
        /// Проверить подпись текстовой метки документа
        /// </summary>
        /// <param name="service">Cryptoservice</param>
        /// <returns></returns>
        protected override bool CheckTextLabel(ICryptoService service)
        {
            // The label list read from the package is checked by the base overload with the given
            // service.
            return CheckTextLabel(_parent.GetLabelList(), service);
        }

        /// <summary>
        /// Получить список XML подписей
        /// </summary>
        /// <returns>Список XmlDocument подписей, ключ - URI</returns>
        protected override Dictionary<Uri, XmlDocument> GetSignaturesXml()
        {
            // Signature XML documents come straight from the package, keyed by their part URI.
            return _parent.GetSignaturesXml();
        }

        protected override void SetLabelsBackgroundImageHash(ICryptoService service, Dictionary<String, Byte[]> items)
        {
            // Writes the given hashes into the package's label background images.
            _parent.SetLabelsBackgroundImageHash(service, items);
        }

        #endregion

        #endregion

        #region Опен класс

        #region IDocument Members

        /// <summary>
        /// Открыть документ
        /// </summary>
        public override void Open(string fileName = "")
        {
            // The finally block always resets _file, so after this call File resolves through
            // _fileName, whether opening succeeded or not.
            try
            {
                // Without a file name, the current File is reopened; MoveOldSignature and the
                // label helpers rely on this to reopen the same document.
                if (!string.IsNullOrEmpty(fileName))
                {
                    File = new FileInfo(fileName);
                }

                if (File == null || !File.Exists)
                {
                    throw new FileNotFoundException(File == null ? string.Empty : File.FullName);
                }

                // The extension check ignores case; a mismatch throws a plain Exception naming the
                // file.
                if (File.Extension.ToLower() != Extension)
                {
                    throw new Exception(string.Format("Invalid file type {0}", File.FullName));
                }

                // The path is recorded before the package is opened, so File keeps pointing at it
                // even if opening throws.
                _fileName = File.FullName;

                // Opened for editing, because watermarks, labels, policy and signatures are
                // written back into this same package.
                _parent = WordprocessingDocument.Open(File.FullName, true);
            }
            finally
            {
                File = null;
            }
        }

        /// <summary>
        /// Закрыть документ
        /// </summary>
        public override void Close()
        {
            // Closes the package; _parent still refers to the closed package until the next Open
            // replaces it.
            _parent.Close();
        }

        /// <summary>
        /// Путь к документу в файловой системе
        /// </summary>
        public override FileInfo File
        {
            // While _file is null, which is the state after every Open, each read builds a new
            // FileInfo from _fileName.
            get { return _file ?? new FileInfo(_fileName); }
            protected set { _file = value; }
        }

        public override void Save()
        {
            // Flushes the package first, then saves the main document part's XML.
            _parent.Package.Flush();
            _parent.MainDocumentPart.Document.Save();
        }

        /// <summary>
        /// Переместить старые подписи в подкачанной метке вместе с ней в конец списка подписей
        /// </summary>
        public override void MoveOldSignature()
        {
            // When no old signatures exist, nothing is closed or reopened.
            if (!ContainsOldSignature)
            {
                return;
            }

            ICryptoService service = null;

            try
            {
                service = GetCryptoService();

                // The package is closed before the signatures are moved and is opened again
                // afterwards. Every signature URI starting with "/BraneDorSign" is treated as an
                // old signature.
                Close();

                // Snapshotted with ToList, so the loop can assign new values into
                // SignatureDictionary without changing the sequence it enumerates.
                var oldSignatures = SignatureDictionary.Where(o => o.Key.UriSign.StartsWith("/BraneDorSign")).ToList();

                foreach (var signature in oldSignatures)
                {
                    // The base hook runs for each signature before it is moved.
                    BeforeMoveOldSignature(signature.Key);

                    // Each signature's stored URI goes to MoveSignature, and the reference it
                    // returns replaces the old value under the same key.
                    var newUri = _parent.MoveSignature(signature.Key, signature.Value.GetUri(), service);
                    SignatureDictionary[signature.Key] = newUri;
                }

                // Reopens the document from the path kept in _fileName.
                Open();
            }
            finally
            {
                // The service is released even if moving or reopening throws.
                FreeCryptoService(service);
            }
        }

        /// <summary>
        /// Установить/Сбросить метку финализации документа
        /// </summary>
        /// <param name="final">true - документ финализирован</param>
        public override void MarkAsFinal(bool final)
        {
            // IsFinal takes the value the package reports after the change, while the event below
            // follows the requested flag.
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

        public override void AppendChanges()
        {
            // With the Open XML SDK, closing a package opened for editing writes its pending
            // changes to the file.
            _parent.Close();
        }

        /// <summary>
        /// Проверить режим совместимости документа Word2007
        /// </summary>
        /// <returns></returns>
        protected override bool CheckCompatibilityMode()
        {
            // Reads every compatibility setting under the document settings part.
            var list = _parent.MainDocumentPart.DocumentSettingsPart.Settings.Descendants<CompatibilitySetting>().ToList();

            CompatibilitySetting compatibility = list.FirstOrDefault(o => o.Name == CompatSettingNameValues.CompatibilityMode);

            // A document with no compatibilityMode setting, or one without a value, counts as
            // compatible.
            if (compatibility == null || string.IsNullOrEmpty(compatibility.Val))
            {
                return true;
            }

            int value = 0;
            // A value that does not parse leaves 0, which fails the check below.
            int.TryParse(compatibility.Val, out value);

            // Mode 12 or higher passes: 12 or 15 returns true, 11 returns false.
            return value >= 12;
        }

        #endregion

        #endregion

        #region Подпись класс

        #region IDocument Members

        /// <summary>
        /// Добавить ватермарк
        /// </summary>
        /// <param name="text">Текст подписи</param>
        protected override void AddWaterMarkInDocument(string text)
        {
            // The watermark lives in the default header referenced from the body's direct
            // SectionProperties child; that child is created and appended when it is absent.
            var sectPr = _parent.MainDocumentPart.Document.Body.GetFirstChild<SectionProperties>();
            if (sectPr == null)
            {
                sectPr = new SectionProperties();
                _parent.MainDocumentPart.Document.Body.AppendChild(sectPr);
            }

            HeaderPart header = null;

            // An existing default header is reused when one exists; otherwise a new header part is
            // built below.
            var reference = sectPr.Elements<HeaderReference>().FirstOrDefault(o => o.Type == HeaderFooterValues.Default);
            if (reference == null)
            {
                #region Создаем хедер

                // The new relationship id is one more than the highest numeric "rId" suffix among
                // the main part's relationships (parts, hyperlinks and other external targets),
                // compared without regard to case. For example, rId1, rId3 and rId7 give rId8.
                int max = _parent.MainDocumentPart.Parts.Select(o => o.RelationshipId).Concat(_parent.MainDocumentPart.HyperlinkRelationships.Select(o => o.Id))
                    .Concat(_parent.MainDocumentPart.ExternalRelationships.Select(o => o.Id))
                    .Where(o => o.ToLower().StartsWith("rid")).Select(o => o.Substring(3)).Select(o => int.Parse(o)).Max() + 1;
                // The formatted id, for example rId8, becomes the relationship id of the new
                // header part.
                string rel = String.Format("rId{0}", max);

                header = _parent.MainDocumentPart.AddNewPart<HeaderPart>(rel);

                // Marks w14 and wp14 as ignorable, and declares every prefix below so the new
                // header's XML carries those namespaces.
                header.Header = new Header
                {
                    MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 wp14" }
                };
                header.Header.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
                header.Header.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                header.Header.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
                header.Header.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                header.Header.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
                header.Header.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
                header.Header.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
                header.Header.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
                header.Header.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
                header.Header.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                header.Header.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
                header.Header.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
                header.Header.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
                header.Header.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
                header.Header.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

                // Points the section at the new part through the relationship id the package
                // assigned. The reference is inserted first among the section properties.
                reference = new HeaderReference()
                                {
                                    Type = HeaderFooterValues.Default,
                                    Id = _parent.MainDocumentPart.GetIdOfPart(header)
                                };
                sectPr.InsertAt(reference, 0);

                #endregion
            }
            else
            {
                // The existing header part is looked up through the reference's relationship id.
                header = (HeaderPart)_parent.MainDocumentPart.GetPartById(reference.Id);
            }

            // A watermark is found by its doc part gallery name "BraneDorWatermark". Finding one
            // returns early, so calling this method again does not add a second watermark.
            if (header.Header.Descendants<SdtBlock>().Where(o => o != null)
                   .Select(o => o.SdtProperties)
                   .Where(o => o != null)
                   .Select(o => o.GetFirstChild<SdtContentDocPartObject>())
                   .Where(o => o != null)
                   .Select(o => o.DocPartGallery)
                   .Any(o => o != null && o.Val == "BraneDorWatermark")
                )
            {
                return;
            }

            //создаем sdt
            var headerBlock = new SdtBlock(
                new SdtProperties(
                    new SdtId
                        {
                            Val = 1512645511
                        },
                    new SdtContentDocPartObject(
                        new DocPartGallery
                            {
                                Val = "BraneDorWatermark"
                            },
                        new DocPartUnique())),
                new SdtEndCharProperties(),
                new SdtContentBlock(
                    new Paragraph(
                        new ParagraphProperties(),
                        new Run(
                            new RunProperties(
                                new NoProof()),
                            new Picture(
                                new Shapetype(
                                    new Formulas(
                                        new Formula { Equation = "sum #0 0 10800" },
                                        new Formula { Equation = "prod #0 2 1" },
                                        new Formula { Equation = "sum 21600 0 @1" },
                                        new Formula { Equation = "sum 0 0 @2" },
                                        new Formula { Equation = "sum 21600 0 @3" },
                                        new Formula { Equation = "if @0 @3 0" },
                                        new Formula { Equation = "if @0 21600 @1" },
                                        new Formula { Equation = "if @0 0 @2" },
                                        new Formula { Equation = "if @0 @4 21600" },
                                        new Formula { Equation = "mid @5 @6" },
                                        new Formula { Equation = "mid @8 @5" },
                                        new Formula { Equation = "mid @7 @8" },
                                        new Formula { Equation = "mid @6 @7" },
                                        new Formula { Equation = "sum @6 0 @5" }),
                                    new DocumentFormat.OpenXml.Vml.Path
                                        {
                                            AllowTextPath = true,
                                            ConnectionPointType = ConnectValues.Custom,
                                            ConnectionPoints = "@9,0;@10,10800;@11,21600;@12,10800",
                                            ConnectAngles = "270,180,90,0"
                                        },
                                    new TextPath
                                        {
                                            On = true,
                                            FitShape = true
                                        },
                                    new ShapeHandles(
                                        new ShapeHandle
                                            {
                                                Position = "#0,bottomRight",
                                                XRange = "6629,14971"
                                            }),
                                    new DocumentFormat.OpenXml.Vml.Office.Lock
                                        {
                                            Extension = ExtensionHandlingBehaviorValues.Edit,
                                            TextLock = true,
                                            ShapeType = true
                                        })
                                    {
                                        // The shape below refers to this shapetype through its
                                        // Type, which is this Id with a leading #.
                                        Id = "_x0000_t136",
                                        CoordinateSize = "21600,21600",
                                        OptionalNumber = 136,
                                        Adjustment = "10800",
                                        EdgePath = "m@7,l@8,m@5,21600l@6,21600e"
                                    },
                                new Shape(
                                    new DocumentFormat.OpenXml.Vml.Fill
                                        {
                                            Opacity = ".5"
                                        },
                                    new TextPath
                                        {
                                            Style = "font-family:\"Calibri\";font-size:1pt",
                                            String = text
                                        },
                                    new TextWrap
                                        {
                                            AnchorX = DocumentFormat.OpenXml.Vml.Wordprocessing.HorizontalAnchorValues.Margin,
                                            AnchorY = DocumentFormat.OpenXml.Vml.Wordprocessing.VerticalAnchorValues.Margin
                                        })
                                    {
                                        // The shape's TextPath carries the watermark text, filled
                                        // grey at half opacity; its style positions it absolutely,
                                        // centred horizontally and vertically relative to the
                                        // margin.
                                        Id = "BraneDorWaterMarkObject",
                                        Style = "position:absolute;margin-left:0;margin-top:0;width:536.65pt;height:146.35pt;rotation:-315;z-index:-251653120;mso-position-horizontal:center;mso-position-horizontal-relative:margin;mso-position-vertical:center;mso-position-vertical-relative:margin",
                                        OptionalString = "_x0000_s2049",
                                        AllowInCell = false,
                                        FillColor = "#7f7f7f",
                                        Stroked = false,
                                        Type = "#_x0000_t136"
                                    })))
                        {
                            RsidParagraphAddition = "00A5458A",
                            RsidRunAdditionDefault = "00E717A7"
                        }));

            // The header is appended to and saved separately from the main part; Save then flushes
            // the package and saves the main document.
            header.Header.Append(headerBlock);
            header.Header.Save();

            Save();
        }

        /// <summary>
        /// Удалить ватермарк
        /// </summary>
        protected override void DeleteWaterMarkFromDocument()
        {
            // Returns without change when there are no section properties, no default header
            // reference or no tagged watermark.
            var sectPr = _parent.MainDocumentPart.Document.Body.GetFirstChild<SectionProperties>();
            if (sectPr == null)
            {
                return;
            }

            var reference = sectPr.Elements<HeaderReference>().FirstOrDefault(o => o.Type == HeaderFooterValues.Default);
            if (reference == null)
            {
                return;
            }

            // The header part is resolved through the default reference's relationship id, as in
            // AddWaterMarkInDocument.
            var header = (HeaderPart)_parent.MainDocumentPart.GetPartById(reference.Id);

            //Если в хэдере нет ватермарка - выходим
            if (header.Header.Descendants<SdtBlock>()
                   .Select(o => o.SdtProperties)
                   .Where(o => o != null)
                   .Select(o => o.GetFirstChild<SdtContentDocPartObject>())
                   .Where(o => o != null)
                   .Select(o => o.DocPartGallery)
                   .Where(o => o != null)
                   .All(o => o.Val != "BraneDorWatermark"))
            {
                // All is true for an empty sequence, so a header with no gallery-tagged content
                // controls also exits here.
                return;
            }

            //Фаза 1: Удалить ватермарк
            SdtBlock sdtBlock = header.Header
                .Descendants<SdtBlock>()
                .FirstOrDefault(b => b.Any(p => p is SdtProperties &&
                                                                    p.Any(o => o is SdtContentDocPartObject &&
                                                                               o.Any(g => g is DocPartGallery && ((DocPartGallery)g).Val == "BraneDorWatermark"))));
            // Finds the first SdtBlock whose direct SdtProperties child holds a
            // SdtContentDocPartObject with the watermark gallery value, and removes that block.
            sdtBlock.Remove();

            // If other content remains, only the header is saved. An emptied header is dropped
            // entirely: first its reference, then its part, then the document is saved.
            if (header.Header.Any())
            {
                header.Header.Save();
            }
            else
            {
                //Если метка последняя удаляем
                reference.Remove();
                _parent.MainDocumentPart.DeletePart(header);
                Save();
            }
        }

        /// <summary>
        /// Добавить XML доументу
        /// </summary>
        /// <param name="config">XML файл c данными</param>
        protected override void SetConfig(Config config)
        {
            // Writes the configuration into the package.
            _parent.AddConfig(config);
        }

        /// <summary>
        /// Удалить XML документа
        /// </summary>
        protected override void RemoveConfig()
        {
            // Removes the stored configuration from the package.
            _parent.RemoveConfig();
        }

        /// <summary>
        /// Заполнить XML части документа
        /// </summary>
        /// <param name="xml">XML с данными</param>
        protected override void AddCustomXmlPart(string xml)
        {
            // The XML is written through the package's signer-list helper.
            _parent.AddSignerList(xml);
        }

        /// <summary>
        /// Добавить политику подписи в документ
        /// </summary>
        /// <param name="signaturePolicy">Политика подписи</param>
        /// <param name="service">Сервис подписи</param>
        /// <returns></returns>
        protected override IReference SetSignaturePolicy(ISignaturePolicy signaturePolicy, ICryptoService service)
        {
            // The reference is computed after the policy is written, in the normal (false) hash
            // mode, so it covers the policy just stored.
            _parent.AddSignaturePolicy(signaturePolicy);
            return _parent.GetSignaturePolicyReference(service, false);
        }

        /// <summary>
        /// Удалить политику подписи
        /// </summary>
        protected override void RemoveSignaturePolicy()
        {
            // After removal from the package, the cached policy and its reference are both reset
            // to null through the inherited KeyValuePair overload.
            _parent.RemoveSignaturePolicy();
            SetSignaturePolicy(new KeyValuePair<ISignaturePolicy, IReference>(null, null));
        }

        /// <summary>
        /// Получить количество файлов политики подписи документа
        /// </summary>
        /// <returns></returns>
        protected override int GetSignaturePolicyFileCount()
        {
            return _parent.GetSignaturePolicyFileCount();
        }

        /// <summary>
        /// Добавить подпись в документ
        /// </summary>
        /// <param name="signature">Новая подпись</param>
        /// <param name="service">Сервис подписи</param>
        protected override void AddSignature(ISignature signature, ICryptoService service)
        {
            // The signature is written first, and the reference it returns is then recorded, so
            // SignatureDictionary matches the package.
            var reference = _parent.AddSignature(signature, service);
            SignatureDictionary.Add(signature, reference);
        }

        /// <summary>
        /// Удалить подпись из метки
        /// </summary>
        /// <param name="signature">Подпись</param>
        /// <param name="signer">Подпись</param>
        protected override void RemoveSignature(ISignature signature, ISigner signer)
        {
            // The stored reference's URI locates the signature in the package; the signer id is
            // passed along with it.
            _parent.RemoveSignature(SignatureDictionary.FirstOrDefault(o => o.Key == signature).Value.GetUri(), signer.Id);
            // The signer's labels are removed after the signature itself, before the dictionary
            // entry is dropped.
            RemoveSignatureLabels(signer);

            SignatureDictionary.Remove(signature);

            // Removing the last signature also clears finalization, which raises the unfinalized
            // event through MarkAsFinal.
            if (SignatureDictionary.IsNullOrEmpty())
            {
                MarkAsFinal(false);
            }
        }

        /// <summary>
        /// Removes the signer's image and background labels through WordLabelsImage. The finally
        /// block closes the helper and reopens the document from its kept path in every case,
        /// including the early return when the signer has no labels.
        /// </summary>
        private void RemoveSignatureLabels(ISigner signer)
        {
            WordLabelsImage helper = null;

            try
            {
                helper = new WordLabelsImage(_parent, File, false);

                ///Удалим блок меток
                IEnumerable<ISignatureLabel> imageLabels = helper.GetSignatureImageLabels(signer);
                var BackgroundLabels = helper.GetSignatureBackgroundLabels(signer);

                if (!imageLabels.Any() && !BackgroundLabels.Any())
                {
                    return;
                }

                helper.RemoveLabels(signer, imageLabels, BackgroundLabels);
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

        /// <summary>
        /// Removes every label described by the current policy; like the signer overload, it closes
        /// the helper and reopens the document even when removal throws.
        /// </summary>
        private void RemoveSignatureLabels()
        {
            WordLabelsImage helper = null;

            try
            {
                helper = new WordLabelsImage(_parent, File, false);

                ///Удалим блок меток
                helper.RemoveLabels(SignaturePolicy);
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

        /// <summary>
        /// Очистить список подписей
        /// </summary>
        public override void ClearSignatureCollection()
        {
            // An empty collection returns before anything in the package is touched.
            if (SignatureCollection.IsNullOrEmpty())
            {
                return;
            }

            // Every signature URI held in SignatureDictionary is passed to the package together
            // with Configuration.
            _parent.ClearSignatureCollection(SignatureDictionary.Select(o => o.Value.GetUri()), Configuration);
            RemoveSignatureLabels();

            // The base hook runs last, after the package and the labels have been cleared.
            base.AfterClearSignatureCollection();
        }

        /// <summary>
        /// Вставить блок меток
        /// </summary>
        protected override void InsertLabels()
        {
            //Проверить есть ли текстовые метки
            if (SignaturePolicy == null || !SignaturePolicy.LabelCollection.Any())
            {
                // With no policy or no labels in it, nothing is created.
                return;
            }

            // Created with true, as in RemoveLabels, and neither closed nor followed by a reopen,
            // unlike the helpers created with false.
            var helper = new WordLabelsImage(_parent, File, true);
            helper.CreateLabels(SignaturePolicy);
        }

        /// <summary>
        /// Добавить метки в документ
        /// </summary>
        /// <param name="certificateInfo">Информация о подписанте</param>
        /// <param name="signer">Подпись</param>
        /// <param name="commitment">Тип подписи</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="backGroundImage">Картинка водяного знака</param>
        protected override void AddLabels(Certificate.ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment, string comment, byte[] backGroundImage = null)
        {
            // A null signer, or one without labels, adds nothing.
            if (signer == null || signer.LabelCollection.IsNullOrEmpty())
            {
                return;
            }

            #region Подготовить XML в документе для новой текстовой метки

            // Phase one: when the package has a SignerList custom XML part, its existing elements
            // are filled for this signer. xmlPart stays null when there is no such part.
            CustomXmlPart part = _parent.GetCustomXmlPart("SignerList");

            Tuple<Uri, XDocument, bool> xmlPart = null;

            if (part != null)
            {
                XDocument xDoc = part.Xml();

                // An XML 1.0 UTF-8 declaration is added when the part has none.
                if (xDoc.Declaration == null)
                {
                    xDoc.Declaration = new XDeclaration("1.0", "utf-8", null);
                }

                bool change = false;

                LabelCollection labelCollection = signer.LabelCollection;

                foreach (var signatureLabel in labelCollection)
                {
                    // Collects pairs of element name and template: the body template when it is
                    // not blank, then one pair per line, with an empty template for blank ones. A
                    // label with a body and two lines gives three pairs.
                    List<Tuple<string, string>> bodies = new List<Tuple<string, string>>();

                    if (signatureLabel.Body != null && !signatureLabel.Body.Template.IsNullOrWhiteSpace())
                    {
                        bodies.Add(new Tuple<string, string>(signatureLabel.GetListName(signer.Id), signatureLabel.Body.Template));
                    }

                    signatureLabel.Lines.ToList().ForEach(o => bodies.Add(new Tuple<string, string>(signatureLabel.GetListName(signer.Id, o.Name), !o.Template.IsNullOrEmpty() ? o.Template : string.Empty)));

                    bodies.ForEach(o =>
                    {
                        // Only elements already present under the root are filled; names without a
                        // matching element are skipped and do not set change.
                        XElement element = xDoc.Root.Element(o.Item1);

                        if (element == null)
                        {
                            return;
                        }

                        element.Value = DocumentCore.FillTemplate(o.Item2, certificateInfo, signer, commitment, comment);
                        change = true;
                    });
                }

                // Carries the part URI, the edited XML and whether any element changed on to the
                // helper.
                xmlPart = new Tuple<Uri, XDocument, bool>(part.Uri, xDoc, change);
            }

            #endregion

            // Holds the failure from the signing step so that it takes precedence over a reopen
            // failure in finally.
            Exception exc = null;
            try
            {
                WordLabelsImage helper = new WordLabelsImage(_parent, File, false);

                var labels = helper.GetSignatureImageLabels(signer);
                // Phase two builds a fresh SignerList document with one element per line of each
                // image label; body templates are not included here.
                var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("SignerList"));

                foreach (var signatureLabel in labels)
                {
                    List<Tuple<string, string>> bodies = new List<Tuple<string, string>>();

                    signatureLabel.Lines.ToList().ForEach(o => bodies.Add(new Tuple<string, string>(signatureLabel.GetListName(signer.Id, o.Name), !o.Template.IsNullOrEmpty() ? o.Template : string.Empty)));

                    bodies.ForEach(o =>
                    {
                        var element = new XElement(o.Item1,
                                                   DocumentCore.FillTemplate(o.Item2, certificateInfo, signer, commitment, comment));

                        doc.Root.Add(element);
                    });
                }

                //Добавим блок меток
                helper.AddLabels(signer, labels, doc, certificateInfo.IssuerSerialNumber, xmlPart, backGroundImage);
            }
            catch (Exception exc1)
            {
                // The failure is logged under the signing operation's name and rethrown with its
                // stack trace.
                Logger.WriteFatalException("DocumentProvider.Sign", exc1);
                exc = exc1;
                throw;
            }
            finally
            {
                try
                {
                    // The document is reopened whether labelling succeeded or not. If reopening
                    // fails, the earlier signing exception is thrown when there was one, otherwise
                    // the reopen error.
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
        /// Получить список оригинальных файлов метки
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<Tuple<Uri, string, byte[]>> GetOriginalBackgroundLabelList()
        {
            // Returns an empty list unless the policy has a visible Pdf label and some label, not
            // necessarily the same one, has an image background with a non-blank value.
            if (SignaturePolicy == null || !SignaturePolicy.LabelCollection.Any(o => o.Type == ESignatureLabelType.Pdf && o.Visible))
            {
                return new List<Tuple<Uri, string, byte[]>>();
            }

            if (!SignaturePolicy.LabelCollection.Any(o => o.Background != null && o.Background.Type == ESignatureLabelBackground.Image && !o.Background.Value.IsNullOrWhiteSpace()))
            {
                return new List<Tuple<Uri, string, byte[]>>();
            }

            WordLabelsImage helper = null;

            try
            {
                helper = new WordLabelsImage(_parent, File, false);
                // The list is read from the helper before the finally block closes it and reopens
                // the document.
                return helper.GetOriginalBackgroundLabelList();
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

        /// <summary>
        /// Удалить блок меток из документа
        /// </summary>
        /// <param name="policy">Политика подписи в которой содержится информация о блоке меток</param>
        protected override void RemoveLabels(ISignaturePolicy policy)
        {
            // Deletes the labels through a helper created with true and DeleteLabels(false); no
            // reopen follows.
            WordLabelsImage helper = new WordLabelsImage(_parent, File, true);
            helper.DeleteLabels(false);
        }

        /// <summary>
        /// Получить информацию об используемом алгоритме шифрования
        /// </summary>
        /// <returns></returns>
        public override Encryption GetEncryption()
        {
            // Encryption details come straight from the package.
            return _parent.GetEncryption();
        }

        /// <summary>
        /// Шифрование
        /// </summary>
        /// <param name="password"></param>
        protected override void Protect(String password)
        {
            // Encrypts the package with the given password.
            _parent.Protect(password);
        }

        /// <summary>
        /// Снятие шифрования
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        protected override bool UnProtect(String password)
        {
            // Returns the package helper's result of removing protection with the given password.
            return _parent.UnProtect(password);
        }

        /// <summary>
        /// Проверить, что документ зашифрован
        /// </summary>
        /// <returns></returns>
        protected override bool IsProtect()
        {
            // Reports the package's own protected state.
            return _parent.IsProtected();
        }

        #endregion

        #endregion
    }
}
