using BrisaNex.Models.Common;
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels.SigningFiles
{
    /// <summary>
    /// The files to sign and the folder for the signatures; the kind of signature is chosen next.
    /// </summary>
    public class SigningFilesViewModel : FilesViewModelBase<FileModelBase>
    {
        public SigningFilesViewModel()
        {
            SenderView = ViewPageType.SigningFilesView;
        }

        protected override FileModelBase NewFile(string path)
        {
            return new FileModelBase(path);
        }

        protected override void MoveOn()
        {
            ShellViewModel.RepositoryKey = StoreFiles();
            ReceiverView = ViewPageType.SigningFilesTypeView;
            KeepAlive = true;
        }
    }
}
