/*
 * Collects the .p7e files to decrypt and, on moving on, stores them under
 * ShellViewModel.RepositoryKey for the decryption result page.
 */
using BrisaNex.Models.Common;
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels.DecryptionFiles
{
    /// <summary>
    /// The .p7e files to decrypt and the folder for their content.
    /// </summary>
    public class DecryptionFilesViewModel : FilesViewModelBase<FileModelBase>
    {
        public DecryptionFilesViewModel()
        {
            SenderView = ViewPageType.DecryptionView;
        }

        protected override FileModelBase NewFile(string path)
        {
            return new FileModelBase(path);
        }

        protected override void MoveOn()
        {
            ShellViewModel.RepositoryKey = StoreFiles();
            ReceiverView = ViewPageType.DecryptionFilesResultView;
            // With KeepAlive false, the shell does not keep this page once the result page opens.
            KeepAlive = false;
        }
    }
}
