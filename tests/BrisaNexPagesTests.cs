/*
 * Runs BrisaNex's pages the way the shell does, without any WPF. A files page is activated, given
 * paths and an output folder, and moved on with ExecuteNextCommand, which stores its work in the
 * repository. The next page then picks that work up when it is activated. The constructor points
 * Caliburn's IoC at a fresh GroupRepository and resets ShellViewModel's static key fields, which
 * every page reads. Dispose then makes IoC throw. Run polls a page's busy flag, because the result
 * pages work in the background after activation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaNex;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Models.Common;
using BrisaNex.Models.GeneratingKey;
using BrisaNex.Models.SigningFiles;
using BrisaNex.Repository;
using BrisaNex.ViewModels;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewModels.DecryptAndSignVerification;
using BrisaNex.ViewModels.DecryptionFiles;
using BrisaNex.ViewModels.EncryptionFiles;
using BrisaNex.ViewModels.GeneratingKey;
using BrisaNex.ViewModels.GetHash;
using BrisaNex.ViewModels.SigningFiles;
using BrisaNex.ViewModels.VerifySignedFiles;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using PelleNia;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// BrisaNex's pages as the shell runs them: each created with new T(), the shared repository
    /// filled by the page before, then activated; the work itself needs no WPF.
    /// </summary>
    public class BrisaNexPagesTests : IDisposable
    {
        /// <summary>
        /// CryptoCore is a single shared instance, so certificates imported in one test stay there
        /// for later ones. That is why some owner names get a GUID.
        /// </summary>
        private static readonly CryptoCore Core = CryptoCore.Instance;
        private readonly GroupRepository _repository = new GroupRepository();
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid())).FullName;

        public BrisaNexPagesTests()
        {
            // Only the repository type gets this test's repository. Every other IoC lookup gives
            // null.
            IoC.GetInstance = (type, key) => type == typeof(IRepository<IRepositoryItem>) ? _repository : null;
            // Clears any key or launch list left in the statics by an earlier test.
            ShellViewModel.PrivateKey = null;
            ShellViewModel.RepositoryKey = null;
            // The certificate pages find their certificate list through KeyForCertStorage. Here it
            // points at an empty list in this test's repository.
            ShellViewModel.KeyForCertStorage = _repository.AddRepositoryItem(new List<BrisaNex.Models.Common.CertStorageItem>()).RepositoryKey;
        }

        public void Dispose()
        {
            // After the test, any page that still asks IoC for a service throws instead of
            // reaching a repository that belongs to a finished test.
            IoC.GetInstance = (type, key) => { throw new InvalidOperationException(); };
            ShellViewModel.PrivateKey = null;
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            // Written as UTF-8 without a byte order mark, so a later ReadAllText gives back the
            // same string.
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A files page given the paths and the output folder, moved on to the next page.
        /// </summary>
        private static void Next<T>(FilesViewModelBase<T> page, string folder, params string[] paths) where T : BrisaNex.Models.Common.FileModelBase
        {
            ((IScreen)page).Activate();
            // Activation comes first, as in the shell. The paths and output folder are then set,
            // and the next command hands them to the repository for the following page.
            page.AddPaths(paths);
            page.SeparateCatalog = folder;
            page.ExecuteNextCommand();
        }

        /// <summary>
        /// Activation starts the page's work. The loop polls up to 600 times at 50 ms each, about
        /// 30 seconds, and the assert fails if isBusy still holds after that. isBusy is a function,
        /// so a test can wait on any condition, as the key-generation test does.
        /// </summary>
        private static T Run<T>(T page, Func<T, bool> isBusy) where T : IScreen
        {
            page.Activate();
            for (var i = 0; i < 600 && isBusy(page); i++)
                Thread.Sleep(50);
            Assert.False(isBusy(page));
            return page;
        }

        [Fact]
        public void EncryptsTwoFilesForARecipientAndDecryptsThem()
        {
            var sender = CryptoCoreTests.KeyWithCertificate("Відправник сторінок");
            // withEncryption adds the encryption certificate that the envelope is made for. The
            // GUID keeps its owner name apart from certificates imported into the shared core
            // earlier.
            var recipient = CryptoCoreTests.KeyWithCertificate("Отримувач сторінок " + Guid.NewGuid(), withEncryption: true);
            // The choice page searches only certificates that are known to the core, so the
            // recipient's certificate is imported first.
            Core.ImportCertificates(recipient.EncryptionCertificate.GetEncoded());
            var a = Write("a.txt", "перший");
            var b = Write("b.txt", "другий");
            var encrypted = Path.Combine(_folder, "encrypted");

            Next(new EncryptionFilesViewModel(), encrypted, a, b);
            var choice = new EncryptionFilesChoiceCertsViewModel();
            ((IScreen)choice).Activate();
            choice.SearchField = "Отримувач сторінок";
            // The search can list more than one certificate, so the recipient is picked out by
            // serial number.
            choice.SelectedCertificate = choice.Certificates.Single(o => o.Serial == recipient.EncryptionCertificate.Serial);
            choice.AddCerts();
            choice.ExecuteNextCommand();
            // ReceiverView names the page that comes next, which is the encryption result page.
            Assert.Equal(ViewPageType.EncryptionFilesResultView, choice.ReceiverView);

            // The sender's key is set before the result page runs, so each file is signed as well
            // as encrypted (EncryptedWithSign).
            ShellViewModel.PrivateKey = sender;
            var result = Run(new EncryptionFilesResultViewModel(), o => o.IsBusy);
            Assert.All(result.Files, o => Assert.Equal(FileState.EncryptedWithSign, o.State));
            // Each output keeps its source name with .p7e added.
            Assert.Equal(new[] { "a.txt.p7e", "b.txt.p7e" }, Directory.GetFiles(encrypted).Select(Path.GetFileName).OrderBy(o => o));

            ShellViewModel.PrivateKey = recipient;
            var decrypted = Path.Combine(_folder, "decrypted");
            // A folder path is given here instead of files. The page takes in both envelopes
            // inside it, hence the count of 2 below.
            Next(new DecryptionFilesViewModel(), decrypted, encrypted);
            var decryption = Run(new DecryptionFilesResultViewModel(), o => o.IsBusy);
            Assert.Equal(2, decryption.Files.Count);
            // The embedded signature names the sender even though the recipient's key decrypted
            // the files.
            Assert.All(decryption.Files, o => Assert.Equal(sender.SignCertificate.Serial, o.CryptoOperationResult.Certificate.Serial));
            Assert.All(decryption.Files, o => Assert.Equal(FileState.DecryptedCorrect, o.State));
            Assert.Equal("другий", File.ReadAllText(Path.Combine(decrypted, "b.txt")));

            ShellViewModel.PrivateKey = sender;
            // The sender's key is not among the envelope's recipients, so every file fails with
            // the "certificate not found" message.
            Next(new DecryptionFilesViewModel(), Path.Combine(_folder, "stranger"), encrypted);
            var refused = Run(new DecryptionFilesResultViewModel(), o => o.IsBusy);
            Assert.All(refused.Files, o => Assert.Equal("Сертифікат не знайдено", o.ErrorMessage));
        }

        [Fact]
        public void SignsInnerOuterAndAsicAndVerifiesThemOnTheVerifyPage()
        {
            ShellViewModel.PrivateKey = CryptoCoreTests.KeyWithCertificate("Підписувач сторінок");
            var files = new[] { "inner.txt", "outer.txt", "container.txt" }.Select(o => Write(o, "зміст " + o)).ToArray();
            var signatures = new List<string>();
            foreach (var kind in new[] { SignTypeEnum.Inner, SignTypeEnum.Outer, SignTypeEnum.Asics })
            {
                // signatures.Count runs 0, 1, 2, which pairs each sign type with its own file.
                // With a null output folder the signature is written beside its source.
                Next(new SigningFilesViewModel(), null, files[signatures.Count]);
                // The type page sits between the files page and the result page and stores the
                // chosen sign type for the result page.
                var type = new SigningFilesTypeViewModel { SelectedSignType = kind };
                type.ExecuteNextCommand();
                var signed = Run(new SigningFilesResultViewModel(), o => o.IsBusy).Files.Single();
                Assert.Equal(FileState.Signed, signed.State);
                signatures.Add(signed.Path);
            }
            // Inner and outer signatures add .p7s, while the ASiC-S form adds .asics.
            Assert.Equal(new[] { "inner.txt.p7s", "outer.txt.p7s", "container.txt.asics" }, signatures.Select(Path.GetFileName));

            var content = Path.Combine(_folder, "content");
            Next(new VerifySignedFilesViewModel(), content, signatures.ToArray());
            var verified = Run(new VerifySignedFilesResultViewModel(), o => o.IsBusy).VerifSignedFiles;
            Assert.Equal(3, verified.Count);
            Assert.All(verified, o => Assert.Equal(FileState.Valid, o.State));
            // Only the inner signature and the container carry their data, so the inner file is
            // checked to have been extracted into the content folder.
            Assert.Equal("зміст inner.txt", File.ReadAllText(Path.Combine(content, "inner.txt")));
        }

        [Fact]
        public void SignerPageOfARowWithAnErrorShowsNoSigner()
        {
            Next(new VerifySignedFilesViewModel(), null, Write("plain.txt", "не підпис"));
            var page = Run(new VerifySignedFilesResultViewModel(), o => o.IsBusy);
            // A plain text file is no signature, and the verify page marks it Invalid.
            Assert.Equal(FileState.Invalid, page.VerifSignedFiles.Single().State);
            // Reviewing a row stores it for the signer page. A row that failed has no certificate,
            // so that page shows none.
            page.ReviewCertificateCommand.Execute(page.VerifSignedFiles.Single());
            var signer = new SenderInfoViewModel();
            ((IScreen)signer).Activate();
            Assert.Null(signer.Certificate);
        }

        [Fact]
        public void DecryptsTheEnvelopesAndVerifiesTheSignaturesAsOneList()
        {
            var sender = CryptoCoreTests.KeyWithCertificate("Відправник списку");
            var recipient = CryptoCoreTests.KeyWithCertificate("Отримувач списку", withEncryption: true);
            var envelope = Path.Combine(_folder, "a.txt.p7e");
            // The envelope and the signature are built straight through CryptoCore, so only the
            // combined page is under test.
            File.WriteAllBytes(envelope, Core.EncryptData(new byte[] { 1 }, new[] { recipient.EncryptionCertificate }, sender).Value);
            var signature = Path.Combine(_folder, "b.txt.p7s");
            File.WriteAllBytes(signature, Core.SignInternal(new byte[] { 2 }, sender).Value);

            ShellViewModel.PrivateKey = recipient;
            var content = Path.Combine(_folder, "content");
            Next(new DecryptAndSignVerificationViewModel(), content, envelope, signature);
            var list = Run(new DecryptAndSignVerificationResultViewModel(), o => o.IsBusy).VerifSignedFiles;
            // Results come back in input order: the envelope is decrypted and the signature is
            // verified.
            Assert.Equal(new[] { FileState.DecryptedCorrect, FileState.Valid }, list.Select(o => o.State).ToArray());
            Assert.All(list, o => Assert.Equal(sender.SignCertificate.Serial, o.CryptoOperationResult.Certificate.Serial));
            // Each content file drops the .p7e or .p7s extension of its source.
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(content, "a.txt")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(content, "b.txt")));
        }

        [Fact]
        public void LaunchPathsGoOnlyToThePageTheLaunchOpened()
        {
            var file = Write("launched.txt", "файл");
            // RepositoryKey stands for the list of paths the application was launched with.
            ShellViewModel.RepositoryKey = _repository.AddRepositoryItem(new List<string> { file }).RepositoryKey;
            var encryption = new EncryptionFilesViewModel();
            ((IScreen)encryption).Activate();
            Assert.Equal(file, encryption.Files.Single().Path);

            var signing = new SigningFilesViewModel();
            ((IScreen)signing).Activate();
            // The test shows that a page activated after the one that took the launch paths
            // receives none of them.
            Assert.Empty(signing.Files);

            var certificate = Path.Combine(_folder, "launched.cer");
            var owner = CryptoCoreTests.KeyWithCertificate("Сертифікат запуску " + Guid.NewGuid()).SignCertificate;
            File.WriteAllBytes(certificate, owner.GetEncoded());
            // A launch with a certificate file fills the certificate preview page, and after it
            // the hash page stays empty.
            ShellViewModel.RepositoryKey = _repository.AddRepositoryItem(new List<string> { certificate }).RepositoryKey;
            var store = new PreviewCertificatesViewModel();
            ((IScreen)store).Activate();
            Assert.Contains(store.CertificateList, o => o.Serial == owner.Serial);
            var hashing = new GetHashViewModel();
            ((IScreen)hashing).Activate();
            Assert.Empty(hashing.Files);
        }

        [Fact]
        public void HashesWithAndWithoutTheKey()
        {
            var file = Write("hashed.txt", "геш");
            var data = File.ReadAllBytes(file);
            var key = CryptoCoreTests.KeyWithCertificate("Геш сторінок");

            Next(new GetHashViewModel(), _folder, file);
            var plain = Run(new GetHashResultViewModel(), o => o.IsBusy).FilesWithHash.Single();
            // With no key, the page's hash equals CryptoCore's hash with a null key.
            Assert.Equal(Core.GetHash(data, null).Value, plain.Hash);

            ShellViewModel.PrivateKey = key;
            // The page-level flag makes the result page hash with the key that is set in
            // ShellViewModel.
            Next(new GetHashViewModel { IsUsedPrivateKey = true }, null, file);
            var withKey = Run(new GetHashResultViewModel(), o => o.IsBusy).FilesWithHash.Single();
            Assert.True(withKey.IsUsedPrivateKey);
            Assert.Equal(Core.GetHash(data, key).Value, withKey.Hash);

            // A per-file flag set directly on a file model must survive ExecuteNextCommand even
            // though the page-level flag stays false.
            var oneFile = new GetHashViewModel();
            oneFile.AddPaths(new[] { file });
            oneFile.Files.Single().IsUsedPrivateKey = true;
            oneFile.ExecuteNextCommand();
            Assert.True(oneFile.Files.Single().IsUsedPrivateKey);
        }

        [Fact]
        public void KeyPageShowsAWrongPasswordAndReadsWithTheRightOne()
        {
            var key = CryptoCoreTests.KeyWithCertificate("Власник сторінок");
            var file = Path.Combine(_folder, "Key-6.dat");
            // The key file is exported under the password "right", so "wrong" must be refused.
            File.WriteAllBytes(file, Core.ExportPrivateKey(key, "right").Value);

            var page = new ReadPrivateKeyViewModel { KeyFilePath = file, PrivateKeyPassword = "wrong" };
            // The OK command reads the key in the background. The page is never activated, so
            // IsBusy is polled directly instead of through Run.
            page.ExecuteOkCommand();
            for (var i = 0; i < 600 && page.IsBusy; i++)
                Thread.Sleep(50);
            Assert.Equal("Невірний пароль до особистого ключа", page.ErrorMessage);
            // A wrong password leaves no key in the shell.
            Assert.Null(ShellViewModel.PrivateKey);

            page.PrivateKeyPassword = "right";
            page.ExecuteOkCommand();
            for (var i = 0; i < 600 && page.IsBusy; i++)
                Thread.Sleep(50);
            // Success clears the error, stores the key's certificate in the shell, moves on to the
            // certificate check page and wipes the typed password from the page.
            Assert.Null(page.ErrorMessage);
            Assert.Equal(key.SignCertificate.Serial, ShellViewModel.Certificate.Serial);
            Assert.Equal(ViewPageType.VerifyCertificateView, page.ReceiverView);
            Assert.Null(page.PrivateKeyPassword);
        }

        [Fact]
        public void KeyIsGeneratedOntoABlankMediumAndOpensWithItsPassword()
        {
            // KeyMedia.Folder moves the key media under the test folder. The medium addressed by
            // the pair used below is created there as an empty folder.
            KeyMedia.Folder = Path.Combine(_folder, "media");
            var medium = Directory.CreateDirectory(KeyMedia.GetDevicePath(3, 1)).FullName;
            try
            {
                ShellViewModel.RepositoryKey = _repository.AddRepositoryItem(new GenKeyInfo(Algorithm.DSTU41452002, true, BitAmount.bits257, BitAmount.bits431, _folder)
                    { CertParams = new CertParams { Owner = "Власник носія", LastName = "Власник" } }).RepositoryKey;
                var keyPage = new GenKeyPrivateKeyParamsViewModel { PrivateKeyPassword = "pin", PrivateKeyPasswordConfirm = "pin" };
                // The page lists media as Device objects, and the one whose name is the created
                // folder is picked.
                keyPage.CurrentDevice = keyPage.Devices.OfType<Device>().Single(o => o.DeviceName == medium);
                keyPage.ExecuteNextCommand();

                // The result page as the shell opens it; its last step, writing the requests, sets
                // the page's WPF link, which Mono cannot load, so the test follows it to the requests made.
                var result = Run(new GenKeyResultViewModel(), o => o.IsSuccess && o.GenAppFormState != TaskState.TaskSuccessfullyCompleted);
                // DetailText is the failure message that the assert shows if generation failed.
                Assert.True(result.IsSuccess, result.DetailText);
                Assert.Equal(TaskState.TaskSuccessfullyCompleted, result.RecordingKeyState);
                Assert.Equal(TaskState.TaskSuccessfullyCompleted, result.GenAppFormState);
                // The written key opens with "pin" from the same medium and gives no key error.
                Assert.Null(Core.ReadPrivateKeyFromDevice(3, 1, null, "pin").ErrKey);

                // A local folder that is gone by the time the key is written fails the step. Under
                // Mono the page stops there: setting IsSuccess touches its WPF link.
                ShellViewModel.RepositoryKey = _repository.AddRepositoryItem(new GenKeyInfo(Algorithm.DSTU41452002, true, BitAmount.bits257, BitAmount.bits431, _folder)
                    { CertParams = new CertParams { Owner = "Власник носія", LastName = "Власник" } }).RepositoryKey;
                // The catalog folder "gone" is never created, so writing the key to the local
                // drive fails.
                keyPage = new GenKeyPrivateKeyParamsViewModel { PrivateKeyPassword = "pin", PrivateKeyPasswordConfirm = "pin", IsLocalDrive = true, Catalog = Path.Combine(_folder, "gone") };
                keyPage.CurrentDevice = keyPage.Devices.OfType<Device>().First();
                keyPage.ExecuteNextCommand();
                // Waits until the key-writing step reports TaskError. Run's assert fails if that
                // does not happen within its time limit.
                Run(new GenKeyResultViewModel(), o => o.RecordingKeyState != TaskState.TaskError);
            }
            finally
            {
                // Resets the static folder so that later tests use the default media location.
                KeyMedia.Folder = null;
            }
        }
    }
}
