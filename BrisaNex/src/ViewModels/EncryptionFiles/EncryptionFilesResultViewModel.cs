/*
 * Encrypts each stored file for the chosen recipients, reading the files and the recipients from
 * two repository keys set by the earlier pages. Load returns a lazy query, so each file is
 * encrypted only as the base class enumerates it on its task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using PelleNia;

namespace BrisaNex.ViewModels.EncryptionFiles
{
    /// <summary>
    /// Encrypts each file for the recipients into name.p7e (in the chosen folder or beside the
    /// file), signed first when a private key is read.
    /// </summary>
    public class EncryptionFilesResultViewModel : ResultViewModelBase
    {
        public EncryptionFilesResultViewModel()
        {
            SenderView = ViewPageType.EncryptionFilesResultView;
        }

        protected override IEnumerable<VerifySignedFileModel> Load()
        {
            var files = Repository.GetRepositoryItem<Tuple<List<string>, string>>(ShellViewModel.NotEncryptedFilesKey).Value;
            var recipients = Repository.GetRepositoryItem<List<CCertificate>>(ShellViewModel.CertsForEncryptKey).Value;
            // The key is read once; a null key gives Encrypted rows, and any other key gives
            // EncryptedWithSign rows.
            var key = ShellViewModel.PrivateKey;
            SeparateCatalog = files.Item2;
            return files.Item1.Select(path => Run(path, () =>
            {
                // Example: report.pdf becomes report.pdf.p7e, and the row shows this output path
                // rather than the source.
                var output = Path.Combine(OutputFolder(path), Path.GetFileName(path) + ".p7e");
                var result = CryptoCore.Instance.EncryptFile(path, output, recipients, key);
                return Row(output, result.ErrKey, result.ErrMessage, "EncryptFile", key == null ? FileState.Encrypted : FileState.EncryptedWithSign);
            }));
        }
    }
}
