/*
 * Round-trips Word and Excel packages through the document layer. Each test builds a small .docx
 * or .xlsx with the Open XML SDK in a folder of its own, opens it through OOWordDocument or
 * OOExcelDocument, changes it, and usually closes and reopens it, so the assertions read what
 * reached disk rather than what is held in memory. Several tests finish by running the Office 2013
 * validator over the package to show that inserted settings, watermark or label elements keep
 * schema order. The signing test builds a signature by hand through the crypto provider and the
 * package helpers, then validates before and after one part is edited on disk. Dispose removes the
 * folder with every file in it.
 */
using System;
using System.IO;
using System.Linq;
using BraneDor.Core;
using BraneDor.Core.Service.Interface;
using BraneDor.Core.Service.License;
using BraneDor.Core.Utilities;
using BraneDor.Crypto.Factory;
using BraneDor.Document;
using BraneDor.Document.Enum;
using BraneDor.Document.Factory;
using BraneDor.Licensing;
using BraneDor.Signature.Factory;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Factory;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Word and Excel documents (BraneDor.Document.OpenXml): each job on a document the test
    /// builds, opened as BrisaNex opens it.
    /// </summary>
    public class OpenXmlDocumentTests : IDisposable
    {
        /// <summary>
        /// Created when the instance is constructed, under the temp path and named by a fresh GUID
        /// without hyphens, so each test instance writes its files apart from every other instance.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // Recursive delete takes every document a test made; on Windows a file still held open
            // makes it throw, so a test has to close each document it opened before it returns.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes a minimal package and returns its FileInfo; any extension other than .docx yields
        /// a workbook. The Word file holds one paragraph and an empty settings part, and the Excel
        /// file holds one sheet with inline text in A1 and the number 1250 in B1.
        /// ValidateReportsTheSignerAndFailsOnceAPartChanges replaces these texts to break a
        /// signature.
        /// </summary>
        private FileInfo NewFile(string extension)
        {
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + extension);
            if (extension == ".docx")
            {
                using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                {
                    // The word "поставки" in this run is the text the tamper step later replaces
                    // with "позики" inside /word/document.xml.
                    doc.AddMainDocumentPart().Document = new Document(new Body(new DocumentFormat.OpenXml.Wordprocessing.Paragraph(
                        new DocumentFormat.OpenXml.Wordprocessing.Run(new DocumentFormat.OpenXml.Wordprocessing.Text("Договір поставки")))));
                    // The settings part takes rId1. WordWatermarkHeaderTakesAnIdNoLinkHolds then
                    // adds rId2, so the watermark header has to choose a relationship id that is
                    // still free.
                    doc.MainDocumentPart.AddNewPart<DocumentSettingsPart>("rId1").Settings = new Settings();
                }
            }
            else
            {
                using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
                {
                    var book = doc.AddWorkbookPart();
                    var sheet = book.AddNewPart<WorksheetPart>();
                    // B1 has no DataType, so 1250 is stored as a plain cell value; the tamper step
                    // rewrites it to 9250 in /xl/worksheets/sheet1.xml. A1 holds its text inline,
                    // so no shared string part exists.
                    sheet.Worksheet = new Worksheet(new SheetData(
                        new Row(new Cell { CellReference = "A1", DataType = CellValues.InlineString, InlineString = new InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text("Сума")) },
                                new Cell { CellReference = "B1", CellValue = new CellValue("1250") }) { RowIndex = 1 }));
                    // The workbook is assigned only after the worksheet part exists, because its
                    // Sheet entry needs the relationship id that GetIdOfPart returns for that
                    // part.
                    book.Workbook = new Workbook(new Sheets(new Sheet { Name = "Аркуш1", SheetId = 1, Id = book.GetIdOfPart(sheet) }));
                }
            }
            // Both using blocks have disposed the SDK package by now, so the file is complete and
            // closed when the document layer opens it.
            return new FileInfo(path);
        }

        /// <summary>
        /// Chooses the Word or Excel class by extension alone, matching NewFile, and builds it
        /// through NewInstance with both flags false. The cast gives the tests the base-class
        /// members they call.
        /// </summary>
        private static DocumentCore Open(FileInfo file)
        {
            return (DocumentCore)(file.Extension == ".docx"
                ? new OOWordDocument().NewInstance(file, false, false)
                : new OOExcelDocument().NewInstance(file, false, false));
        }

        /// <summary>
        /// The FileInfo is read before Close, and the caller's variable is replaced by the new
        /// instance, so later steps see only what was written to the file.
        /// </summary>
        private static DocumentCore Reopen(DocumentCore document)
        {
            FileInfo file = document.File;
            document.Close();
            return Open(file);
        }

        /// <summary>
        /// One signer; with a label, a visible image label at the bottom with the signer's name.
        /// </summary>
        private static ISignaturePolicy Policy(bool withLabel)
        {
            // A fresh Guid for each call keeps policies from different tests distinct; tests
            // compare this Id after a reopen.
            var policy = SignaturePolicyFactory.NewInstance();
            policy.Id = Guid.NewGuid();
            policy.Name = "Акт";
            var signer = SignerFactory.NewInstance();
            // SignerP1 is the slot id that the tests pass to Feel, GetCustomManifest and
            // SignBefore, and label text elements are named from it.
            signer.Id = "SignerP1";
            // A mandatory slot left unsigned turns validation into NoSignature for the slot and
            // Fail for the document, as LabelsMadeFromThePolicyAreFoundAgain asserts.
            signer.Mandatory = true;
            signer.SignType = BraneDor.SignaturePolicy.Enum.ESignType.Personal;
            var commitment = CommitmentFactory.NewInstance();
            // This commitment text is passed again to Feel when the signature is built by hand, so
            // it matches the policy.
            commitment.Text = "ЗАТВЕРДЖУЮ";
            signer.CommitmentCollection.Add(commitment);
            if (withLabel)
            {
                var label = SignatureLabelFactory.NewInstance();
                label.Id = "1";
                label.Type = ESignatureLabelType.Pdf;
                label.Visible = true;
                label.Position = ESignatureLabelPosition.Buttom;
                label.Background.Type = ESignatureLabelBackground.Color;
                label.Background.Value = "White";
                // The label rectangle runs from (20,20) to (90,45), which is 70 units wide and 25
                // high.
                label.Location.LeftLowX = 20;
                label.Location.LeftLowY = 20;
                label.Location.RightUpperX = 90;
                label.Location.RightUpperY = 45;
                // The only line is the common name token. After AddLabels runs, the label text
                // equals the signing certificate's common name, and after RemoveSignature it is
                // empty.
                label.AddNewLine().Template = "%%CommonName%%";
                // The same label object goes into both the policy's and the signer's collections,
                // which ties label 1 to SignerP1.
                policy.LabelCollection.Add(label);
                signer.LabelCollection.Add(label);
            }
            policy.SignerCollection.Add(signer);
            return policy;
        }

        [Theory]
        [InlineData(".docx")]
        [InlineData(".xlsx")]
        public void PolicyAndConfigAreKeptInTheFileAndThePolicyIsRemoved(string extension)
        {
            var policy = Policy(false);
            var document = Open(NewFile(extension));
            document.SignaturePolicy = policy;
            // Save writes the policy into the package; the reopen then proves it was persisted and
            // not only set in memory.
            document.Save();

            document = Reopen(document);
            Assert.Equal(policy.Id, document.SignaturePolicy.Id);
            // Alongside the policy the package holds a config whose SignaturePolicyId equals the
            // key of the current policy store.
            Assert.Equal(SignaturePolicyFactory.CurrentSignaturePolicy.Key, ((OpenXmlPackage)document.Parent).GetConfig().SignaturePolicyId);
            // Setting null and saving removes both the policy and the config, so after a reopen
            // both read back as null.
            document.SignaturePolicy = null;
            document.Save();

            document = Reopen(document);
            Assert.Null(document.SignaturePolicy);
            Assert.Null(((OpenXmlPackage)document.Parent).GetConfig());
            document.Close();
        }

        [Theory]
        [InlineData(".docx")]
        [InlineData(".xlsx")]
        public void FinalMarkWatermarkAndProtectionComeBackAndGo(string extension)
        {
            var document = Open(NewFile(extension));
            // No Save follows these two calls, yet both the final mark and the watermark are
            // present after Reopen.
            document.MarkAsFinal(true);
            document.AddWaterMark("ЧЕРНЕТКА");
            document = Reopen(document);
            Assert.True(document.IsFinal);
            // Parts gives header XML for Word and worksheet XML for Excel, so the watermark text
            // is found wherever it was written.
            Assert.Contains("ЧЕРНЕТКА", Parts(document));

            document.DeleteWaterMark();
            // Protect with no password returns true. After the reopen the document is no longer
            // final, so protecting cleared the final mark.
            Assert.True(document.Protect());
            document = Reopen(document);
            Assert.DoesNotContain("ЧЕРНЕТКА", Parts(document));
            Assert.False(document.IsFinal);
            Assert.Equal(EProtectStatus.Protect, document.IsProtected);
            // The package-level UnProtect with a wrong password returns false and leaves
            // protection in place.
            Assert.False(((OpenXmlPackage)document.Parent).UnProtect("не той пароль"));
            Assert.Equal(EProtectStatus.Protect, document.IsProtected);

            // The document-level UnProtect takes no password and succeeds; the reopen shows the
            // None status was saved.
            Assert.True(document.UnProtect());
            document = Reopen(document);
            Assert.Equal(EProtectStatus.None, document.IsProtected);
            document.Close();
        }

        [Fact]
        public void WordProtectionKeepsTheSettingsInSchemaOrder()
        {
            FileInfo file = NewFile(".docx");
            using (var doc = WordprocessingDocument.Open(file.FullName, true))
            {
                // Zoom and DefaultTabStop are appended after what the settings already hold, so
                // whatever Protect writes has to go into its schema position among them rather
                // than at the end.
                doc.MainDocumentPart.DocumentSettingsPart.Settings.Append(new Zoom { Percent = "100" }, new DefaultTabStop { Val = 720 });
            }
            var document = Open(file);
            Assert.True(document.Protect());
            // An empty validator result is the whole check: any misplaced element in settings
            // would be reported here.
            Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator(FileFormatVersions.Office2013).Validate((OpenXmlPackage)document.Parent));
            document.Close();
        }

        [Fact]
        public void WordWatermarkHeaderTakesAnIdNoLinkHolds()
        {
            FileInfo file = NewFile(".docx");
            using (var doc = WordprocessingDocument.Open(file.FullName, true))
            {
                // The hyperlink takes rId2 while the settings part holds rId1, so a header part
                // added under either id would clash.
                doc.MainDocumentPart.AddHyperlinkRelationship(new Uri("https://bank.example/"), true, "rId2");
            }
            var document = Open(file);
            document.AddWaterMark("ЧЕРНЕТКА");
            Assert.Contains("ЧЕРНЕТКА", Parts(document));
            document.Close();
        }

        [Fact]
        public void ExcelWatermarkKeepsTheSheetInSchemaOrder()
        {
            FileInfo file = NewFile(".xlsx");
            using (var book = SpreadsheetDocument.Open(file.FullName, true))
            {
                // IgnoredErrors is placed as the sheet's last child, so any watermark element
                // appended after it would break schema order and fail the validation below.
                book.WorkbookPart.WorksheetParts.First().Worksheet.Append(new IgnoredErrors(new IgnoredError { NumberStoredAsText = true, SequenceOfReferences = new ListValue<StringValue> { InnerText = "B1" } }));
            }
            var document = Open(file);
            document.AddWaterMark("ЧЕРНЕТКА");
            Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator(FileFormatVersions.Office2013).Validate((OpenXmlPackage)document.Parent));
            document.Close();
        }

        [Fact]
        public void ExcelLabelsKeepTheSheetInSchemaOrder()
        {
            FileInfo file = NewFile(".xlsx");
            using (var book = SpreadsheetDocument.Open(file.FullName, true))
            {
                // PageSetup and TableParts sit late in the worksheet's child order, so label
                // elements have to be inserted before or between them, not appended.
                book.WorkbookPart.WorksheetParts.First().Worksheet.Append(new PageSetup { PaperSize = 9 }, new TableParts { Count = 0 });
            }
            var document = Open(file);
            // The policy carries a visible label. No Save is called; the reopen alone brings the
            // labelled sheet back for validation.
            document.SignaturePolicy = Policy(true);
            document = Reopen(document);
            Assert.Empty(new DocumentFormat.OpenXml.Validation.OpenXmlValidator(FileFormatVersions.Office2013).Validate((OpenXmlPackage)document.Parent));
            document.Close();
        }

        /// <summary>
        /// Concatenates the XML of every header part for Word or every worksheet for Excel, the
        /// places the tests search for watermark text.
        /// </summary>
        private static string Parts(DocumentCore document)
        {
            var package = (OpenXmlPackage)document.Parent;
            return package is WordprocessingDocument
                ? string.Concat(((WordprocessingDocument)package).MainDocumentPart.HeaderParts.Select(o => o.Header.OuterXml))
                : string.Concat(((SpreadsheetDocument)package).WorkbookPart.WorksheetParts.Select(o => o.Worksheet.OuterXml));
        }

        [Theory]
        [InlineData(".docx")]
        [InlineData(".xlsx")]
        public void LabelsMadeFromThePolicyAreFoundAgain(string extension)
        {
            var policy = Policy(true);
            var signer = policy.SignerCollection[0];
            var document = Open(NewFile(extension));
            document.SignaturePolicy = policy;
            FileInfo file = document.File;
            // The document is closed so the label readers below can open the file directly.
            document.Close();

            if (extension == ".docx")
            {
                // The Word reader takes an open read-only package plus the file, and the Excel
                // reader opens from the file. Each must find exactly one label for SignerP1, with
                // id "1".
                var labels = new WordLabelsImage(WordprocessingDocument.Open(file.FullName, false), file, false);
                Assert.Equal("1", labels.GetSignatureImageLabels(signer).Single().Id);
                labels.Close();
            }
            else
            {
                var labels = new ExcelLabelsImage(file, false);
                Assert.True(labels.IsLabelsPresent);
                Assert.Equal("1", labels.GetSignatureLabels(signer).Single().Id);
                labels.Close();
            }
            document = Open(file);
            var texts = ((OpenXmlPackage)document.Parent).GetLabelList().Single();
            // Through the package, the label list holds one XML text whose root has a single child
            // named SignerP1_1_1.
            Assert.Equal("SignerP1_1_1", texts.Root.Elements().Single().Name.LocalName);
            // An unsigned document reports the empty mandatory slot.
            var result = document.Validate();
            Assert.Equal(ESignatureStatus.NoSignature, result.SignatureVerifyCollection.Single().SignatureStatus);
            // One missing mandatory signature is enough for the whole document to fail.
            Assert.Equal(EDocumentLegalStatus.Fail, result.DocumentStatus);
            document.Close();
        }

        /// <summary>
        /// The document as a licensed signer's copy arrives: the signature over the document's
        /// manifest made through the crypto provider and added with the helper layer, then the
        /// signer's label drawn as Sign draws it.
        /// </summary>
        [Theory]
        [InlineData(".docx")]
        [InlineData(".xlsx")]
        public void ValidateReportsTheSignerAndFailsOnceAPartChanges(string extension)
        {
            var policy = Policy(true);
            var document = Open(NewFile(extension));
            document.SignaturePolicy = policy;
            // Saving and reopening first means the manifest and policy digest are computed over
            // the stored package.
            document.Save();
            document = Reopen(document);

            var service = CryptoFactory.NewInstance();
            // The signing key sits in a temp folder as a device, and its common name is what the
            // label and the verification result report.
            var device = SigningCoreTests.Device(CryptoCoreTests.KeyWithCertificate("Підписувач Документа"));
            var package = (OpenXmlPackage)document.Parent;
            // The manifest covers the package parts; the references from GetCustomManifest for
            // SignerP1 are added, so the one signature binds both.
            var manifest = package.GetManifest(service, null, false);
            manifest.AddRangeReference(package.GetCustomManifest(service, new System.Collections.Generic.List<string> { "SignerP1" }).References, false);
            var signature = SignatureFactory.NewInstance();
            // Feel takes the certificate, slot id, policy id, the digest of the stored policy
            // reference, the manifest and the commitment text.
            signature.Feel(service.GetCertificate(device), "SignerP1", policy.Id.ToString(),
                package.GetSignaturePolicyReference(service, false).DigestValue, manifest, "ЗАТВЕРДЖУЮ", null);
            // The value starts empty: the signed-info digests are filled next, and XmlToSign is
            // produced from them before the real value replaces this one.
            signature.SignatureValue = new byte[0];
            // Each signed-info entry is hashed by the provider and written back as its digest
            // value, so XmlToSign below includes every digest.
            signature.SignedInfoAddDigestValue(signature.GetSignedInfoXmlCollection().ToDictionary(o => o.Key, o => service.HashData(o.Value, false, null)));
            signature.SignatureValue = service.SignExternal(device, signature.XmlToSign());
            package.AddSignature(signature, service);
            var signer = policy.SignerCollection[0];
            // AddLabels is protected, so reflection calls it with the certificate, the signer, its
            // first commitment, and a null comment and background image.
            typeof(DocumentCore).GetMethod("AddLabels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(document, new object[] { service.GetCertificate(device), signer, signer.CommitmentCollection[0], null, null });
            document = Reopen(document);
            // The label's one line uses the common name token, so its text is now the
            // certificate's common name.
            Assert.Equal("Підписувач Документа", ((OpenXmlPackage)document.Parent).GetLabelList().Single().Root.Value);

            var result = document.Validate();
            var verified = result.SignatureVerifyCollection.Single();
            // If the status is not Ok, the message argument shows DocumentStateException.
            Assert.True(verified.SignatureStatus == ESignatureStatus.Ok, result.DocumentStateException);
            Assert.Equal("Підписувач Документа", verified.CertificateResult.CommonName);
            Assert.Equal(EDocumentLegalStatus.Valid, result.DocumentStatus);

            // A final mark taken off a signed document without protection of its own keeps the signature.
            document.MarkAsFinal(true);
            Assert.True(document.UnProtect());
            document = Reopen(document);
            Assert.Equal(ESignatureStatus.Ok, document.Validate().SignatureVerifyCollection.Single().SignatureStatus);

            FileInfo file = document.File;
            document.Close();
            // With the document closed, System.IO.Packaging edits one part in place, replacing the
            // word or turning 1250 into 9250 without going through the document layer.
            using (var changed = System.IO.Packaging.Package.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite))
            {
                var part = changed.GetPart(new Uri(extension == ".docx" ? "/word/document.xml" : "/xl/worksheets/sheet1.xml", UriKind.Relative));
                part.WriteString(part.ReadString().Replace(extension == ".docx" ? "поставки" : "1250", extension == ".docx" ? "позики" : "9250"));
            }
            document = Open(file);
            result = document.Validate();
            Assert.NotEqual(ESignatureStatus.Ok, result.SignatureVerifyCollection.Single().SignatureStatus);
            Assert.NotEqual(EDocumentLegalStatus.Valid, result.DocumentStatus);
            // The failure text names the URI of the changed part.
            Assert.Contains(extension == ".docx" ? "/word/document.xml" : "/xl/worksheets/sheet1.xml", result.DocumentStateException);

            // A slot that the holders of the signer's codes may clear refuses a key with other codes.
            signer.Deleted = BraneDor.SignaturePolicy.Enum.ESignPolicyDeleted.DrfoEdrpouOrgUnit;
            // This second key's certificate carries only a first code, 2222222222, and no second
            // code.
            var other = SigningCoreTests.Device(CryptoCoreTests.KeyWithCertificate("Інший Підписувач", extend: SigningCoreTests.Codes("2222222222", null)));
            // The callback hands RemoveSignature the other device, so the call throws and the one
            // signature stays.
            Assert.Throws<Exception>(() => document.RemoveSignature(signer, _ => other));
            Assert.Single(document.SignatureCollection);

            // Its signer removes the signature: its part goes and its label text is emptied.
            document.RemoveSignature(signer, _ => device);
            document = Reopen(document);
            Assert.Empty(document.SignatureCollection);
            Assert.Equal(string.Empty, ((OpenXmlPackage)document.Parent).GetLabelList().Single().Root.Value);
            document.Close();
        }

        /// <summary>
        /// A link target lives only in a relationship part, so the manifest digests relationships.
        /// </summary>
        [Fact]
        public void ManifestChangesWithALinkTarget()
        {
            var document = Open(NewFile(".docx"));
            var package = (WordprocessingDocument)document.Parent;
            var service = CryptoFactory.NewInstance();
            // The delegate rebuilds the manifest on each call and picks the reference for the main
            // part's relationship part.
            Func<string> digest = () => package.GetManifest(service, null, false).References.Single(o => o.Uri.StartsWith("/word/_rels/document.xml.rels")).DigestValue;
            package.MainDocumentPart.AddHyperlinkRelationship(new Uri("https://bank.example/pay"), true, "rIdLink");
            // The second call keeps the same id with another target, so only the relationship
            // part's content differs, and its digest has to differ too.
            string signed = digest();
            package.MainDocumentPart.DeleteReferenceRelationship("rIdLink");
            package.MainDocumentPart.AddHyperlinkRelationship(new Uri("https://other.example/pay"), true, "rIdLink");
            Assert.NotEqual(signed, digest());
            document.Close();
        }

        [Theory]
        [InlineData(".docx")]
        [InlineData(".xlsx")]
        public void SigningStopsAtTheLicenceCheck(string extension)
        {
            var licences = Directory.CreateDirectory(Path.Combine(_folder, "licences"));
            // The licence proxy is pointed at a freshly created, empty folder, so no licence is
            // available for the signer.
            Factory<ILicenseProxy>.Instance(new LicenseConfiguration(new LicensingTests.TestConfiguration { LicenseDirectory = licences.FullName }));
            var document = Open(NewFile(extension));
            document.SignaturePolicy = Policy(true);
            var key = CryptoCoreTests.KeyWithCertificate("Підписувач Без Ліцензії");

            string xmlToSign, signXml;
            byte[] hash;
            DateTime date;
            // SignBefore hands back the XML to sign, the signature XML, a hash and a date for this
            // certificate and slot.
            document.SignBefore(key.SignCertificate.GetEncoded(), "SignerP1", null, null, null, out xmlToSign, out signXml, out hash, out date);
            var signed = CryptoFactory.NewInstance().SignExternal(SigningCoreTests.Device(key), xmlToSign);
            // The external signature is genuine, yet SignAfter throws LicenseException and adds
            // nothing to SignatureCollection.
            Assert.Throws<LicenseException>(() => document.SignAfter(signXml, xmlToSign, hash, signed, null, out date));
            Assert.Empty(document.SignatureCollection);
            document.Close();
        }

        [Fact]
        public void DocumentFactoryFindsTheWordAndExcelClasses()
        {
            var word = DocumentFactory.NewInstance(NewFile(".docx"));
            var excel = DocumentFactory.NewInstance(NewFile(".xlsx"));
            Assert.IsType<OOWordDocument>(word);
            Assert.IsType<OOExcelDocument>(excel);
            word.Close();
            excel.Close();

            var text = new FileInfo(Path.Combine(_folder, "note.txt"));
            File.WriteAllText(text.FullName, "текст");
            // A text file is not a package, and the factory returns null for it instead of
            // throwing.
            Assert.Null(DocumentFactory.NewInstance(text));
        }
    }
}
