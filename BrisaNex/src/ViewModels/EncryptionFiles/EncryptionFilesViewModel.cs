using BrisaNex.Models.Common;
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels.EncryptionFiles
{
    /// <summary>
    /// The files to encrypt and the folder for the .p7e files; the recipients are chosen next.
    /// </summary>
    public class EncryptionFilesViewModel : FilesViewModelBase<FileModelBase>
    {
        public EncryptionFilesViewModel()
        {
            SenderView = ViewPageType.EncryptionFilesView;
        }

        protected override FileModelBase NewFile(string path)
        {
            return new FileModelBase(path);
        }

        protected override void MoveOn()
        {
            ShellViewModel.NotEncryptedFilesKey = StoreFiles();
            ReceiverView = ViewPageType.EncryptionFilesChoiceCertsView;
            KeepAlive = true;
        }
    }
}
