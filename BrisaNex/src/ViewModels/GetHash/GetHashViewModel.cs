using System;
using BrisaNex.Models;
using BrisaNex.ViewModels.Base;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.GetHash
{
    /// <summary>
    /// The files to hash and the folder for HashResult.csv; IsUsedPrivateKey (of the page, or of
    /// a file in the list) hashes with the S-box of the private key's certificate (the key is
    /// read first).
    /// </summary>
    public class GetHashViewModel : FilesViewModelBase<HashFileModel>
    {
        public GetHashViewModel()
        {
            SenderView = ViewPageType.GetHashView;
        }

        public bool IsUsedPrivateKey { get; set; }

        protected override HashFileModel NewFile(string path)
        {
            return new HashFileModel(path);
        }

        protected override void MoveOn()
        {
            foreach (var file in Files)
                file.IsUsedPrivateKey |= IsUsedPrivateKey;
            ShellViewModel.RepositoryKey = Repository.AddRepositoryItem(Tuple.Create(new BindableCollection<HashFileModel>(Files), IsUsedPrivateKey, SeparateCatalog)).RepositoryKey;
            ReceiverView = ViewPageType.GetHashResultView;
            KeepAlive = false;
        }
    }
}
