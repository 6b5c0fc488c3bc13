using BrisaNex.CryptoLibrary;
using BrisaNex.ViewModels.Base;
using PelleNia;

namespace BrisaNex.ViewModels.VerifySignedFiles
{
    /// <summary>
    /// The signer of a verified file: the certificate and the signing time of the result stored
    /// under ShellViewModel.RepositoryKey (none for a row with an error). Closing goes back to the
    /// page that opened it.
    /// </summary>
    public class SenderInfoViewModel : ViewModelBase
    {
        public SenderInfoViewModel()
        {
            SenderView = ViewPageType.SenderInfoView;
        }

        public CCertificate Certificate { get; private set; }

        public string SigningTime { get; private set; }

        protected override void OnActivate()
        {
            base.OnActivate();
            var result = Repository.GetRepositoryItem<CryptoOperationResult>(ShellViewModel.RepositoryKey).Value ?? new CryptoOperationResult(null, null, null);
            Certificate = result.Certificate;
            SigningTime = result.TimeStamp == null || !result.TimeStamp.IsStampAvailable() ? string.Empty : result.TimeStamp.GetStampTime().ToLocalTime().ToString();
            NotifyOfPropertyChange(string.Empty);
        }

        public void ExecuteCloseCommand()
        {
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
