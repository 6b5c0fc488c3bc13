/*
 * Collects the signed files and the output folder; MoveOn stores them in the repository under a
 * new key for the result page.
 */
using System;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewModels.Base;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.VerifySignedFiles
{
    /// <summary>
    /// The signed files to verify and the folder where their content is saved.
    /// </summary>
    public class VerifySignedFilesViewModel : FilesViewModelBase<SignedFileModel>
    {
        public VerifySignedFilesViewModel()
        {
            SenderView = ViewPageType.VerifySignedFilesView;
        }

        protected override SignedFileModel NewFile(string path)
        {
            return new SignedFileModel(path);
        }

        protected override void MoveOn()
        {
            // The list is a new collection, so later edits to Files here leave the stored list
            // unchanged; the file models inside are shared.
            ShellViewModel.RepositoryKey = Repository.AddRepositoryItem(Tuple.Create(new BindableCollection<SignedFileModel>(Files), SeparateCatalog)).RepositoryKey;
            ReceiverView = ViewPageType.VerifySignedFilesResultView;
            KeepAlive = false;
        }
    }
}
