/*
 * Builds two-page A4 PDFs with iTextSharp, the second page carrying a text anchor, and runs the
 * document class against them. The tests cover policy and config storage in the catalog, watermark
 * layers, password protection, two-step external signing and validation. SignBefore prepares a
 * temporary copy with a signature field and the hash of its byte ranges. SignedCopy signs that
 * hash with a generated key, puts the signature into the copy and moves it to signed.pdf. The
 * constructor registers a licence proxy over the test folder, which holds no licence files, so
 * signing stops at the licence check.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BraneDor.Core.Service.Interface;
using BraneDor.Core.Service.License;
using BraneDor.Core.Service.License.Server;
using BraneDor.Core.Utilities;
using BraneDor.Crypto.Factory;
using BraneDor.Document.Enum;
using BraneDor.Document.Pdf;
using BraneDor.Licensing;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using PdfDocument = BraneDor.Document.PdfDocument;

namespace Security.Tests
{
    /// <summary>
    /// BraneDor.Document.Pdf's PDF document as BrisaNex and a host call it, on PDFs made here: two
    /// pages of text, the second with the anchor of the signer "SignerP1" at (AnchorX, AnchorY).
    /// </summary>
    public class PdfDocumentTests : IDisposable
    {
        /// <summary>
        /// The anchor's coordinates are in PDF points from the lower left corner of page two; the
        /// field-position test compares against them.
        /// </summary>
        private const float AnchorX = 300;
        private const float AnchorY = 400;

        /// <summary>
        /// This folder also serves as the licence folder of the proxy registered in the
        /// constructor.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public PdfDocumentTests()
        {
            // Registered in Factory<ILicenseProxy> before any document is opened; a later test's
            // constructor, or SigningStopsAtTheLicenceCheck, replaces it.
            Factory<ILicenseProxy>.Instance(new LicenseConfiguration(new LicensingTests.TestConfiguration { LicenseDirectory = _folder }));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private FileInfo MakePdf()
        {
            // Each call uses a new GUID name, so a test can make several PDFs in one folder.
            var file = new FileInfo(Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".pdf"));
            using (var stream = file.Create())
            {
                var document = new iTextSharp.text.Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Invoice 17: goods delivered in full."));
                document.NewPage();
                // NewPage comes first, so the anchor text drawn below lands on page two.
                document.Add(new Paragraph("Accepted by the buyer."));
                var content = writer.DirectContent;
                content.BeginText();
                content.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false), 12);
                content.ShowTextAligned(Element.ALIGN_LEFT, "Signature:", 200, AnchorY, 0);
                // The marker for signer SignerP1; SignBefore passes "SignerP1", and the field test
                // expects the stamp where this text starts.
                content.ShowTextAligned(Element.ALIGN_LEFT, "@SignerP1@", AnchorX, AnchorY, 0);
                content.EndText();
                document.Close();
            }
            return file;
        }

        /// <summary>
        /// The sample policy for any signer, its text label placed at the anchor (60 x 20 mm).
        /// </summary>
        private static ISignaturePolicy Policy()
        {
            var policy = SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml);
            policy.SignerCollection[0].CommitmentCollection[0].CommitmentItemCollection.Clear();
            var label = policy.SignerCollection[0].LabelCollection[0];
            label.Type = ESignatureLabelType.Office;
            label.Position = ESignatureLabelPosition.Buttom;
            label.Location.RightUpperX = 60;
            label.Location.RightUpperY = 20;
            return policy;
        }

        private static PdfDocument Open(FileInfo file)
        {
            // NewInstance returns the base type, hence the cast; every test opens with both flags
            // false.
            return (PdfDocument)new PdfDocument().NewInstance(file, false, false);
        }

        /// <summary>
        /// Carries SignBefore's outputs to SignedCopy and to the tests: the untouched source, the
        /// deserialised config with TempFile and Certificate, the XML that SignAfter needs, the
        /// hash and the signing device.
        /// </summary>
        private class Prepared
        {
            public FileInfo Source;
            public BraneDorPdfReader.SignConfig Config;
            public string SignXml;
            public byte[] Hash;
            public BraneDor.Crypto.SignConfig Device;
        }

        /// <summary>
        /// The first step of external signing on a PDF with the policy: SignBefore with the
        /// signer's certificate.
        /// </summary>
        private Prepared SignBefore()
        {
            // A fresh key and certificate on each call, with the common name that Validate later
            // reports.
            var prepared = new Prepared { Source = MakePdf(), Device = SigningCoreTests.Device(CryptoCoreTests.KeyWithCertificate("Підписувач PDF")) };
            var document = Open(prepared.Source);
            document.SignaturePolicy = Policy();
            string xmlToSign;
            DateTime signDate;
            // The comment passed here is the one that ValidateReports… later reads back from
            // SignatureCollection.
            document.SignBefore(CryptoFactory.NewInstance().GetCertificate(prepared.Device).ToBytes(), "SignerP1", "", "коментар", null,
                out xmlToSign, out prepared.SignXml, out prepared.Hash, out signDate);
            // The result goes to the temporary file named in the config, and the source stays
            // unsigned, as the signing test checks.
            document.Close();
            // SignXml is deserialised to find TempFile and the Certificate used for rehashing.
            prepared.Config = prepared.SignXml.Deserialize<BraneDorPdfReader.SignConfig>();
            return prepared;
        }

        /// <summary>
        /// The copy a licensed signer sends back: the signature of the hash in place of the
        /// placeholder.
        /// </summary>
        private FileInfo SignedCopy()
        {
            var prepared = SignBefore();
            // The signature is written into the temporary file, which is then moved under a fixed
            // name.
            BraneDorPdfReader.AddSignature(new FileInfo(prepared.Config.TempFile), prepared.Hash, CryptoFactory.NewInstance().SignHash(prepared.Device, prepared.Hash));
            var signed = new FileInfo(Path.Combine(_folder, "signed.pdf"));
            // The move takes the temporary file away from where SignBefore left it, so nothing is
            // left to delete there.
            File.Move(prepared.Config.TempFile, signed.FullName);
            return signed;
        }

        [Fact]
        public void PolicyAndConfigAreKeptInTheCatalogAndRemoved()
        {
            var file = MakePdf();
            var document = Open(file);
            Assert.Null(document.SignaturePolicy);
            document.SignaturePolicy = Policy();
            document.Close();

            // The config alone goes, the policy stays.
            using (var reader = new BraneDorPdfReader(file, ""))
            using (var copy = new BraneDorPdfReader(reader.RemoveConfig(), ""))
            {
                // RemoveConfig hands back a file holding a copy without the config; that copy is
                // deleted once it has been read.
                Assert.Null(copy.GetConfig());
                Assert.Equal("TEST_Рахунок-фактура", copy.GetSignaturePolicy().Key.Name);
                copy.File.Delete();
            }

            document = Open(file);
            // The sample policy's id, read back from the catalog after reopening.
            Assert.Equal(new Guid("2b2c1478-c1c9-4383-9a34-8d5e26fee9e9"), document.SignaturePolicy.Id);
            // Setting the policy also stored a config whose SignaturePolicyId is the factory's
            // current policy key.
            Assert.Equal(SignaturePolicyFactory.CurrentSignaturePolicy.Key, ((BraneDorPdfReader)document.Parent).GetConfig().SignaturePolicyId);

            // Setting null removes both the policy and the config, and the catalog's PieceInfo
            // entry goes with them.
            document.SignaturePolicy = null;
            document.Close();
            document = Open(file);
            Assert.Null(document.SignaturePolicy);
            Assert.Null(((BraneDorPdfReader)document.Parent).GetConfig());
            Assert.Null(((BraneDorPdfReader)document.Parent).Catalog.Get(new PdfName("PieceInfo")));
            document.Close();
        }

        private static bool[] WatermarkLayers(FileInfo file)
        {
            // The stamper writes to a throwaway MemoryStream and is used only to list optional
            // content groups; each group whose name starts with the watermark prefix is reported
            // by its On state.
            using (var stamper = new PdfStamper(new PdfReader(file.FullName), new MemoryStream()))
                return stamper.GetPdfLayers().Where(o => o.Key.StartsWith("BraneDorWatermark")).Select(o => o.Value.On).ToArray();
        }

        [Fact]
        public void WatermarkIsSwitchedOnAndOff()
        {
            var file = MakePdf();
            var document = Open(file);
            // The file is read while the document is still open, so the two layers must already be
            // on disk, both on.
            document.AddWaterMark("DRAFT");
            Assert.Equal(new[] { true, true }, WatermarkLayers(file));

            // DeleteWaterMark switches the layers off rather than removing them; both are still
            // found.
            document.DeleteWaterMark();
            Assert.Equal(new[] { false, false }, WatermarkLayers(file));
            document.Close();
        }

        [Fact]
        public void ProtectionOpensOnlyWithItsPasswordAndIsTakenOff()
        {
            var file = MakePdf();
            var document = Open(file);
            Assert.Equal(EProtectStatus.UnProtected, document.IsProtected);

            // Protect encrypts the file, and the open document's status becomes Passed.
            Assert.True(document.Protect());
            Assert.Equal(EProtectStatus.Passed, document.IsProtected);
            // Opening with a wrong password fails.
            Assert.Throws<BadPasswordException>(() => new PdfReader(file.FullName, Encoding.ASCII.GetBytes("not the password")));
            // Without the password it reads, and refuses changes.
            Assert.Throws<BadPasswordException>(() => new PdfStamper(new PdfReader(file.FullName), new MemoryStream()));

            // UnProtect removes the encryption, and the file reopened below reads as not
            // encrypted.
            Assert.True(document.UnProtect());
            Assert.Equal(EProtectStatus.UnProtected, document.IsProtected);
            document.Close();
            using (var reader = new PdfReader(file.FullName))
                Assert.False(reader.IsEncrypted());
        }

        [Fact]
        public void SignBeforePlacesTheStampAtTheAnchorAndReturnsTheHashOfTheByteRanges()
        {
            var prepared = SignBefore();

            using (var reader = new PdfReader(prepared.Config.TempFile))
            {
                // [page, llx, lly, urx, ury]: the anchor's page and its lower left corner.
                var position = reader.AcroFields.GetFieldPositions("Signature-SignerP1");
                Assert.Equal(2, (int)position[0]);
                Assert.InRange(position[1], AnchorX - 1, AnchorX + 1);
                // The lower edge may sit up to 5 points below the anchor baseline.
                Assert.InRange(position[2], AnchorY - 5, AnchorY);
                // The stamp alone: its layer n2 draws the image and no description text.
                Func<PdfObject, string, PdfDictionary> form = (value, name) => (PdfDictionary)PdfReader.GetPdfObject(((PdfDictionary)PdfReader.GetPdfObject(value)).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject).Get(new PdfName(name)));
                // form resolves a form XObject, following indirect references, and looks up the
                // named child in its resources; the path runs from the widget's normal appearance
                // to FRM and then to n2.
                var layer = Encoding.ASCII.GetString(PdfReader.GetStreamBytes((PrStream)form(form(reader.AcroFields.GetFieldItem("Signature-SignerP1").GetWidget(0).GetAsDict(PdfName.Ap).Get(PdfName.N), "FRM"), "n2")));
                // " Do" draws an XObject, the image; no "BT" means no text object begins in the
                // layer.
                Assert.Contains(" Do", layer);
                Assert.DoesNotContain("BT", layer);

                var signature = reader.AcroFields.GetSignatureDictionary("Signature-SignerP1");
                // Until AddSignature runs, the Contents entry holds the hash itself as its
                // placeholder.
                Assert.Equal(prepared.Hash, signature.GetAsString(PdfName.Contents).GetOriginalBytes());
                var range = signature.GetAsArray(PdfName.Byterange);
                var bytes = File.ReadAllBytes(prepared.Config.TempFile);
                // ByteRange is [start1, length1, start2, length2] and the first range starts at 0,
                // so [0, 100, 300, 50] takes bytes 0–99 and 300–349 and skips the Contents value
                // in between.
                var signed = bytes.Take(range.GetAsNumber(1).IntValue).Concat(bytes.Skip(range.GetAsNumber(2).IntValue).Take(range.GetAsNumber(3).IntValue)).ToArray();
                // Rehashing those bytes with the config's certificate must give the hash that
                // SignBefore returned.
                Assert.Equal(prepared.Hash, CryptoFactory.NewInstance().HashData(new MemoryStream(signed), false, prepared.Config.Certificate));
            }

            // The source is not touched until the signature comes back.
            using (var source = new PdfReader(prepared.Source.FullName))
                Assert.Empty(source.AcroFields.GetSignatureNames());
            // The temporary file's location comes from the config, so it is deleted here
            // explicitly.
            File.Delete(prepared.Config.TempFile);
        }

        [Fact]
        public void ValidateReportsTheSignerOfASignedCopyAndFailsOnAChangedByte()
        {
            var signed = SignedCopy();
            var document = Open(signed);
            // The result is read after Close; only Validate needs the open document.
            var result = document.Validate();
            document.Close();

            Assert.Equal(EDocumentLegalStatus.Valid, result.DocumentStatus);
            var signature = result.SignatureVerifyCollection.Single();
            Assert.Equal(ESignatureStatus.Signed, signature.SignatureStatus);
            Assert.Equal("Підписувач PDF", signature.CertificateResult.CommonName);
            // The comment given in SignBefore travels through the signed file.
            Assert.Equal("коментар", document.SignatureCollection.Single().Comments);

            // A byte of the header comment, inside the first signed range.
            var bytes = File.ReadAllBytes(signed.FullName);
            // XOR with 1 changes one bit, enough to change the hash, so the signature turns
            // Illegal.
            bytes[11] ^= 1;
            File.WriteAllBytes(signed.FullName, bytes);
            document = Open(signed);
            result = document.Validate();
            document.Close();

            Assert.NotEqual(EDocumentLegalStatus.Valid, result.DocumentStatus);
            Assert.Equal(ESignatureStatus.Illegal, result.SignatureVerifyCollection.Single().SignatureStatus);
        }

        [Fact]
        public void UnsignedPdfHasNoPolicyAndWithAPolicyValidatesToNoSignature()
        {
            var file = MakePdf();
            var document = Open(file);
            Assert.Null(document.SignaturePolicy);
            Assert.Empty(document.SignatureCollection);

            // With a policy but no signature, Validate yields a single entry with NoSignature.
            document.SignaturePolicy = Policy();
            var result = document.Validate();
            document.Close();
            Assert.Equal(ESignatureStatus.NoSignature, result.SignatureVerifyCollection.Single().SignatureStatus);
            Assert.NotEqual(EDocumentLegalStatus.Valid, result.DocumentStatus);
        }

        [Fact]
        public void SigningStopsAtTheLicenceCheck()
        {
            // Two steps: the signature of the hash comes back, and no licence covers its signer.
            var prepared = SignBefore();
            // The device signs the hash directly, as an external signer would.
            var signature = CryptoFactory.NewInstance().SignHash(prepared.Device, prepared.Hash);
            var document = Open(prepared.Source);
            DateTime signDate;
            // The proxy's folder holds no licence, so SignAfter throws LicenseException and adds
            // no signature.
            Assert.Throws<LicenseException>(() => document.SignAfter(prepared.SignXml, null, prepared.Hash, signature, null, out signDate));
            Assert.Empty(document.SignatureCollection);
            document.Close();

            // In one step the first refusal asks the licence server for the signer's licences,
            // and it has none. Mono's WCF leaves a TransactionScope on the thread that
            // called it, so this runs on a thread of its own.
            Exception error = null;
            // The same pattern as LicensingTests.OnOwnThread: the exception is captured and
            // checked after Join.
            var thread = new Thread(() =>
            {
                try
                {
                    // Port 0 gets a free loopback port for the local licence server.
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    var url = string.Format("http://127.0.0.1:{0}/LicenseServer", ((IPEndPoint)listener.LocalEndpoint).Port);
                    listener.Stop();
                    // Replaces the constructor's proxy with one that knows the server URL, over
                    // the same folder.
                    Factory<ILicenseProxy>.Instance(new LicenseConfiguration(new LicensingTests.TestConfiguration { LicenseDirectory = _folder, LicenseUrl = url }));
                    using (LicenseServer.Start(url))
                    {
                        document = Open(prepared.Source);
                        var index = 0;
                        // The policy is read from the source's catalog, where the document in
                        // SignBefore stored it before closing.
                        var policy = document.SignaturePolicy;
                        // index starts at 0 and is passed by ref; the one-step Sign reaches the
                        // licence check, asks the server, gets nothing and throws.
                        Assert.Throws<LicenseException>(() => document.Sign(prepared.Device, policy.SignerCollection[0], policy.SignerCollection[0].CommitmentCollection[0], ref index, false));
                        Assert.Empty(document.SignatureCollection);
                        document.Close();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.Start();
            thread.Join();
            // If anything in the thread threw, the test fails here with that exception.
            Assert.Null(error);
            // After both refusals the source still has no signature field.
            using (var source = new PdfReader(prepared.Source.FullName))
                Assert.Empty(source.AcroFields.GetSignatureNames());
            // SignBefore's temporary file is deleted explicitly.
            File.Delete(prepared.Config.TempFile);
        }
    }
}
