/*
 * Splits the stored file list: the .p7e files are decrypted here into VerifSignedFiles, and the
 * rest are stored again under ShellViewModel.RepositoryKey as signed-file rows with the same
 * folder before base.OnActivate runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewModels.DecryptionFiles;
using BrisaNex.ViewModels.VerifySignedFiles;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.DecryptAndSignVerification
{
    /// <summary>
    /// Decrypts the .p7e files and verifies the others as the verify result page does, in one
    /// list (VerifSignedFiles).
    /// </summary>
    public class DecryptAndSignVerificationResultViewModel : VerifySignedFilesResultViewModel
    {
        public DecryptAndSignVerificationResultViewModel()
        {
            SenderView = ViewPageType.DecryptAndSignVerificationResultView;
        }

        protected override void OnActivate()
        {
            // Only on a fresh activation; a kept page keeps its list, and the repository key is
            // not replaced.
            if (!KeepAlive)
            {
                var files = Repository.GetRepositoryItem<Tuple<List<string>, string>>(ShellViewModel.RepositoryKey).Value;
                // Matching is by ending and case-sensitive, so a file ending in .P7E is not taken
                // as encrypted.
                var encrypted = files.Item1.Where(o => o.EndsWith(".p7e")).ToList();
                // Each file's output folder is the chosen one, or the file's own folder when none
                // was chosen.
                VerifSignedFiles = new BindableCollection<VerifySignedFileModel>(encrypted.Select(path =>
                    DecryptionFilesResultViewModel.Decrypt(path, string.IsNullOrWhiteSpace(files.Item2) ? Path.GetDirectoryName(path) : files.Item2, Logger)));
                var signed = new BindableCollection<SignedFileModel>(files.Item1.Except(encrypted).Select(o => new SignedFileModel(o)));
                // The key now points at the non-encrypted files, replacing the key of the whole
                // list.
                ShellViewModel.RepositoryKey = Repository.AddRepositoryItem(Tuple.Create(signed, files.Item2)).RepositoryKey;
            }
            base.OnActivate();
        }
    }
}
