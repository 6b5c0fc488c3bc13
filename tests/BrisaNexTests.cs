/*
 * Exercises app code that needs no WPF: the keyed and grouped repository, names for policy OIDs,
 * the model that writes out verified signature content, hash display, key-size mapping, library
 * error messages, and deleting a key from a file-based medium. Tests that touch disk use a unique
 * temp folder and delete it in a finally block. The key test redirects the static KeyMedia.Folder
 * before generating and writing a key through the shared CryptoCore instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.LocalConverters;
using BrisaNex.Models;
using BrisaNex.Models.Common;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.Repository;
using BrisaNex.ViewModels;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using PelleNia;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// BrisaNex code that loads without PresentationFramework.
    /// </summary>
    public class BrisaNexTests
    {
        [Fact]
        public void RepositoryStoresAndFetchesByKeyAndGroup()
        {
            var repository = new GroupRepository();
            var files = new List<string> { "a.txt" };
            var item = repository.AddRepositoryItem(files);

            // The stored list comes back as the same object; asking for the key under another type
            // yields null, while an unknown key throws.
            Assert.Same(files, repository.GetRepositoryItem<List<string>>(item.RepositoryKey).Value);
            Assert.Null(repository.GetRepositoryItem<string>(item.RepositoryKey));
            Assert.Throws<KeyNotFoundException>(() => repository.GetRepositoryItem<List<string>>("no such key"));

            var grouped = repository.AddRepositoryItemToGroup(42, "page");
            Assert.Equal(new IRepositoryItem[] { grouped }, repository.GetGroup("page"));
            repository.ClearGroup("page");
            // Clearing a group makes GetGroup return null rather than an empty list and blanks the
            // grouped item's key, while ungrouped items stay.
            Assert.Null(repository.GetGroup("page"));
            Assert.Equal(string.Empty, grouped.RepositoryKey);
            Assert.Same(files, repository.GetItem<IRepositoryItem<List<string>>>(item.RepositoryKey).Value);

            repository.ClearRepository();
            Assert.Throws<KeyNotFoundException>(() => repository.GetItem(item.RepositoryKey));
        }

        [Fact]
        public void PurposeIsNamedByPolicyOid()
        {
            var provider = new CertificatePurposeProvider();
            // The literal string "null" is a code with its own name, unlike a null argument, which
            // throws.
            Assert.Equal("Необмежене", provider.PurposeByCode("null"));
            Assert.Equal("Електронний цифровий підпис", provider.PurposeByCode("1.2.804.2.1.1.1.11.30404750.27"));
            // An unknown OID gives null, not an error.
            Assert.Null(provider.PurposeByCode("1.2.3"));
            Assert.Throws<ArgumentNullException>(() => provider.PurposeByCode(null));
        }

        [Fact]
        public void VerifiedSignatureSavesItsContentAndAFailedOneItsError()
        {
            var folder = Path.Combine(Path.GetTempPath(), "verified-" + Guid.NewGuid());
            try
            {
                var signature = new SignedFileModel(Path.Combine("in", "report.docx.p7s"));
                // A successful result with content {1, 2} is written to the folder under the
                // signature's file name minus .p7s, so in/report.docx.p7s becomes report.docx.
                var passed = new VerifySignedFileModel(signature,
                    new OperationResult<CryptoOperationResult>(new CryptoOperationResult(null, new byte[] { 1, 2 }, null), null, null), LogManager.GetLog(GetType()), folder);
                Assert.Equal(FileState.Valid, passed.State);
                Assert.Equal("report.docx.p7s", passed.FileName);
                Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(folder, "report.docx")));

                // A failed result takes its text from the third argument and writes nothing, so
                // the folder still holds only the earlier file.
                var failed = new VerifySignedFileModel(new FileModelBase(""),
                    new OperationResult<CryptoOperationResult>(null, "ECE_DataNotSigned", "Дані не підписані"), LogManager.GetLog(GetType()), folder);
                Assert.Equal(FileState.Invalid, failed.State);
                Assert.Equal("Дані не підписані", failed.ErrorMessage);
                Assert.Equal(string.Empty, failed.FileName);
                Assert.Single(Directory.GetFiles(folder));
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void HashIsShownInHexAndBase64()
        {
            var file = new HashFileModel(Path.Combine("in", "a.txt")) { Hash = new byte[] { 0x0a, 0xff } };
            // Bytes 0x0A, 0xFF give upper-case hex "0AFF" and Base64 "Cv8="; a model with no hash
            // shows an empty string.
            Assert.Equal("0AFF", file.HashHex);
            Assert.Equal("Cv8=", file.HashBase64);
            Assert.Equal(string.Empty, new HashFileModel("b.txt").HashHex);
        }

        [Fact]
        public void Curve191IsOfferedAs193()
        {
            Assert.Equal(4, BitAmount.bits193.ConvertToInt());
            // bits191 converts to the same value as bits193.
            Assert.Equal(4, BitAmount.bits191.ConvertToInt());
            Assert.Equal(6, BitAmount.bits257.ConvertToInt());
        }

        [Fact]
        public void LibraryErrorsReadAsTheirMessageForTheCall()
        {
            var expired = new OblaNoException(OblaNoErrorCode.ECE_CertificateExpired);
            // The text depends on the call named: for CheckCertificate the expiry message is
            // shorter than the default one.
            Assert.Equal("Термін дії сертифіката закінчився", expired.ToMsgResource("CheckCertificate"));
            Assert.Equal("Термін дії сертифіката закінчився або ще не настав", expired.ToMsgResource());

            var format = new OblaNoException(OblaNoErrorCode.ECE_FileFormatInvalid);
            // With no mapping for the call, the exception's own Message is returned; the same code
            // reads differently for GetCertificateFromBinary and ReadPrivateKey.
            Assert.Equal(format.Message, format.ToMsgResource());
            Assert.Equal("Не вдалося перевірити сертифікат", format.ToMsgResource("GetCertificateFromBinary"));
            Assert.Equal("Невірний формат файлу", format.ToMsgResource("ReadPrivateKey"));

            var unmapped = new OblaNoException(OblaNoErrorCode.ECE_SignatureVerificationFailed);
            Assert.Equal(unmapped.Message, unmapped.ToMsgResource("CheckCertificate"));
        }

        [Fact]
        public void KeyIsDeletedFromItsMediumWithItsPassword()
        {
            KeyMedia.Folder = Path.Combine(Path.GetTempPath(), "keymedia-" + Guid.NewGuid());
            try
            {
                // A null ErrKey means the key was written to medium (2, 3) with password "pin".
                // The empty device path (2, 4) is created too, so the single listed device shows
                // that only media holding a key are offered.
                var key = CryptoCore.Instance.GenerateKey(false, 1, false, 1).Value;
                Assert.Null(CryptoCore.Instance.WritePrivateKey(key, 2, 3, null, "pin").ErrKey);
                Directory.CreateDirectory(KeyMedia.GetDevicePath(2, 4));

                var page = new DeletePrivateKeyPasswordViewModel();
                var device = (Device)page.Devices.Single();
                Assert.Equal(KeyMedia.GetDevicePath(2, 3), device.DeviceName);

                page.CurrentDevice = device;
                page.PrivateKeyPassword = "pin";
                // The delete runs in the background; the loop below polls up to 100 times at 50
                // ms, about five seconds in all.
                page.ExecuteOkCommand();
                // The page clears the password as it closes, after IsBusy.
                for (var i = 0; i < 100 && page.PrivateKeyPassword != null; i++)
                    Thread.Sleep(50);

                Assert.False(page.IsBusy);
                Assert.False(File.Exists(Path.Combine(device.DeviceName, KeyMedia.KeyFileName)));
                Assert.Null(page.PrivateKeyPassword);
                // Reloading after the delete lists no devices, as the medium no longer holds a key
                // file.
                page.LoadDevices();
                Assert.Empty(page.Devices);
            }
            finally
            {
                Directory.Delete(KeyMedia.Folder, true);
            }
        }
    }
}
