/*
 * Signs files into ASiC-E and ASiC-S containers and into an XML signature through AsicHelper, then
 * checks that verification accepts them, gives the signed files back and rejects tampered copies.
 * xUnit builds a new instance for each test, so each test gets its own temporary folder from the
 * constructor, and Dispose removes that folder. Keys with certificates come from
 * CryptoCoreTests.KeyWithCertificate. Change tampers with a container in place between a first and
 * a second round of verification.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BrisaNex.Infrastructure.Asic;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// ASiC-S, ASiC-E and XAdES through AsicHelper and CryptoCore, on files in a folder of their own.
    /// </summary>
    public class AsicTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps test instances that run at the same time from sharing or deleting each
        /// other's folders.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "asic-" + Guid.NewGuid());
        private readonly ILog _logger = LogManager.GetLog(typeof(AsicTests));

        public AsicTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Deletes recursively, so the "out" folders that verification extracts into go with it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Overwrites any file of the same name and returns the full path, which the tests pass
        /// straight to the signing calls.
        /// </summary>
        private string Write(string name, byte[] data)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// The entry must exist in the container. Its bytes are read out, passed through change,
        /// and then stored as a new entry with the same name. The archive and the file stream it
        /// owns are written back and closed when the using block ends.
        /// </summary>
        private static void Change(string container, string entry, Func<byte[], byte[]> change)
        {
            using (var zip = new ZipArchive(File.Open(container, FileMode.Open), ZipArchiveMode.Update))
            {
                byte[] data;
                // The entry is read completely before it is deleted, because a deleted entry can
                // no longer be opened.
                using (var input = zip.GetEntry(entry).Open())
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    data = change(output.ToArray());
                }
                zip.GetEntry(entry).Delete();
                // A new entry of the same name replaces the deleted one. Only content entries are
                // replaced here, so the mimetype entry stays where it was.
                using (var output = zip.CreateEntry(entry).Open())
                    output.Write(data, 0, data.Length);
            }
        }

        [Fact]
        public void ContainersVerifyAndGiveTheirFilesBackAndAChangedFileIsInvalid()
        {
            var key = CryptoCoreTests.KeyWithCertificate("Підписувач ASiC");
            var a = Write("a.txt", Encoding.UTF8.GetBytes("Перший файл"));
            var b = Write("b.bin", new byte[] { 0, 1, 2, 3, 255 });
            var c = Write("c.txt", Encoding.UTF8.GetBytes("Третій файл"));
            // Two files go into one ASiC-E container, while the ASiC-S container holds the single
            // file c.txt. Files a, b and c are later expected in that order.
            var asice = Write("ab.asice", AsicHelper.SignAsice(new[] { a, b }, key).Value);
            var asics = Write("c.txt.asics", AsicHelper.SignAsics(c, key).Value);
            var output = Path.Combine(_folder, "out");

            foreach (var container in new[] { asice, asics })
            {
                var data = File.ReadAllBytes(container);
                // Bytes 8–9 of the first zip local header hold the compression method, and 0 means
                // stored. The ASiC layout needs its first entry to be uncompressed.
                Assert.Equal(0, BitConverter.ToInt16(data, 8));
                // A local header is 30 bytes long and the entry name follows it, so this checks
                // that "mimetype" is the first entry.
                Assert.Equal("mimetype", Encoding.ASCII.GetString(data, 30, 8));
            }
            // Both containers extract into the same output folder. The results are concatenated,
            // so the ASiC-E files come first (a.txt, b.bin) and c.txt from the ASiC-S comes last.
            var files = AsicHelper.VerifyAsic(new SignedFileModel(asice), File.ReadAllBytes(asice), output, _logger)
                .Concat(AsicHelper.VerifyAsic(new SignedFileModel(asics), File.ReadAllBytes(asics), output, _logger)).ToList();
            Assert.Equal(new[] { "a.txt", "b.bin", "c.txt" }, files.Select(o => o.FileName));
            Assert.All(files, o => Assert.Equal(FileState.Valid, o.State));
            Assert.All(files, o => Assert.Equal("Підписувач ASiC", o.CryptoOperationResult.Certificate.SubjectCommonName));
            // Each signature carries a timestamp, and it must lie within five minutes of the
            // current UTC time.
            Assert.All(files, o => Assert.InRange(o.CryptoOperationResult.TimeStamp.GetStampTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5)));
            foreach (var file in new[] { a, b, c })
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(output, Path.GetFileName(file))));

            // Flipping the low bit of the first byte changes one file in each container. For
            // b.bin, byte 0 becomes 1.
            Change(asice, "b.bin", o => { o[0] ^= 1; return o; });
            Change(asics, "c.txt", o => { o[0] ^= 1; return o; });
            // A null output folder verifies the containers without extracting anything.
            files = AsicHelper.VerifyAsic(new SignedFileModel(asice), File.ReadAllBytes(asice), null, _logger)
                .Concat(AsicHelper.VerifyAsic(new SignedFileModel(asics), File.ReadAllBytes(asics), null, _logger)).ToList();
            // a.txt stays valid because only b.bin changed in the ASiC-E. Each file is checked on
            // its own against the signed manifest.
            Assert.Equal(new[] { FileState.Valid, FileState.Invalid, FileState.Invalid }, files.Select(o => o.State).ToArray());
            // files[1] is b.bin, the changed file of the ASiC-E.
            Assert.Equal("Підпис не відповідає даним", files[1].ErrorMessage);

            // A manifest changed after signing no longer matches its signature: every file is invalid.
            Change(asice, "META-INF/ASiCManifest.xml", o => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(o).Replace("b.bin", "c.bin")));
            // The manifest renamed b.bin to c.bin, so its signature no longer matches and the
            // whole ASiC-E fails.
            Assert.All(AsicHelper.VerifyAsic(new SignedFileModel(asice), File.ReadAllBytes(asice), null, _logger), o => Assert.Equal(FileState.Invalid, o.State));
        }

        [Fact]
        public void XmlSignatureVerifiesAndAChangedElementFails()
        {
            var key = CryptoCoreTests.KeyWithCertificate("Підписувач XAdES");
            // The document has a default namespace and Cyrillic text, so the signing and the
            // extraction must keep both intact.
            var document = Write("order.xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<order xmlns=\"urn:example\">\n  <item count=\"2\">Папір</item>\n  <sum>100.00</sum>\n</order>"));
            var signed = Write("signed.xml", AsicHelper.SignXml(document, key).Value);
            var output = Path.Combine(_folder, "out");

            // The third argument is null here and in every later call. The output folder receives
            // the document with its signature taken off.
            var result = AsicHelper.VerifyXml(new SignedFileModel(signed), File.ReadAllBytes(signed), null, output, _logger);
            Assert.Equal(FileState.Valid, result.State);
            Assert.Equal("Підписувач XAdES", result.CryptoOperationResult.Certificate.SubjectCommonName);
            Assert.InRange(result.CryptoOperationResult.TimeStamp.GetStampTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            // The extracted file keeps the signed file's name (signed.xml) but holds exactly the
            // text of the original document.
            Assert.Equal(File.ReadAllText(document), File.ReadAllText(Path.Combine(output, "signed.xml")));

            var changed = Encoding.UTF8.GetBytes(File.ReadAllText(signed).Replace("<sum>100.00</sum>", "<sum>900.00</sum>"));
            // Only the bytes are changed, while the model still names the signed file. A signed
            // element with a new value makes the signature Invalid.
            result = AsicHelper.VerifyXml(new SignedFileModel(signed), changed, null, null, _logger);
            Assert.Equal(FileState.Invalid, result.State);
            // A document that has no signature at all gives Error rather than Invalid.
            Assert.Equal(FileState.Error, AsicHelper.VerifyXml(new SignedFileModel(document), File.ReadAllBytes(document), null, null, _logger).State);
        }

        [Fact]
        public void ZipThatIsNoContainerGivesTheErrorState()
        {
            var stream = new MemoryStream();
            // leaveOpen is true, so the MemoryStream outlives the archive. Disposing the archive
            // first writes the zip's central directory, which ToArray then needs.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry("readme.txt").Open()))
                writer.Write("no signature here");

            // A zip without mimetype or META-INF gives a single result for the container itself,
            // carrying the path from the model and an error message.
            var result = AsicHelper.VerifyAsic(new SignedFileModel("plain.asice"), stream.ToArray(), _folder, _logger).Single();
            Assert.Equal(FileState.Error, result.State);
            Assert.Equal("plain.asice", result.Path);
            Assert.NotEmpty(result.ErrorMessage);
        }
    }
}
