using BrisaNex.Models.Common;
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels.DecryptAndSignVerification
{
    /// <summary>
    /// Files to decrypt (.p7e) or to verify, as one list (the -dv launches add to it).
    /// </summary>
    public class DecryptAndSignVerificationViewModel : FilesViewModelBase<FileModelBase>
    {
        public DecryptAndSignVerificationViewModel()
        {
            SenderView = ViewPageType.DecryptAndSignVerificationView;
        }

        protected override FileModelBase NewFile(string path)
        {
            return new FileModelBase(path);
        }

        protected override void MoveOn()
        {
            ShellViewModel.RepositoryKey = StoreFiles();
            ReceiverView = ViewPageType.DecryptAndSignVerificationResultView;
            KeepAlive = false;
        }
    }
}
