using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.DecryptionFiles
{
    /// <summary>
    /// Decrypts each file with the private key; the content goes to the chosen folder (or beside
    /// the file) under the name without .p7e, and a signed content shows its sender.
    /// </summary>
    public class DecryptionFilesResultViewModel : ResultViewModelBase
    {
        public DecryptionFilesResultViewModel()
        {
            SenderView = ViewPageType.DecryptionFilesResultView;
        }

        protected override IEnumerable<VerifySignedFileModel> Load()
        {
            var files = Repository.GetRepositoryItem<Tuple<List<string>, string>>(ShellViewModel.RepositoryKey).Value;
            SeparateCatalog = files.Item2;
            return files.Item1.Select(path => Run(path, () => Decrypt(path, OutputFolder(path), Logger)));
        }

        /// <summary>
        /// Decrypted: a plain content; DecryptedCorrect: the sender's signature checked.
        /// </summary>
        public static VerifySignedFileModel Decrypt(string path, string folder, ILog logger)
        {
            var result = CryptoCore.Instance.DecryptData(File.ReadAllBytes(path), ShellViewModel.PrivateKey);
            if (!string.IsNullOrEmpty(result.ErrKey))
                result.ErrMessage = ErrorText(result.ErrKey, result.ErrMessage, "DecryptData");
            var file = new VerifySignedFileModel(new FileModelBase(path), result, logger, folder);
            if (file.State == FileState.Valid)
                file.State = result.Value.Certificate == null ? FileState.Decrypted : FileState.DecryptedCorrect;
            return file;
        }
    }
}
