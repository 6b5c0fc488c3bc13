/*
 * The start page: each action sets the page to open and publishes this page, and the shell opens
 * it. As a shared export, one instance serves each container.
 */
using System.ComponentModel.Composition;
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// The start page of the window: each button opens a job's first page through the shell.
    /// </summary>
    [Export(typeof(NavigationPanelViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NavigationPanelViewModel : ViewModelBase
    {
        public NavigationPanelViewModel()
        {
            SenderView = ViewPageType.NavigationPanelView;
            // No action here resets KeepAlive, so the shell keeps this page between jobs.
            KeepAlive = true;
        }

        public void EncryptionFiles()
        {
            GoTo(ViewPageType.EncryptionFilesView);
        }

        public void DecryptionFiles()
        {
            GoTo(ViewPageType.DecryptionView);
        }

        public void SignFiles()
        {
            GoTo(ViewPageType.SigningFilesView);
        }

        public void VerifySignFiles()
        {
            GoTo(ViewPageType.VerifySignedFilesView);
        }

        public void DecryptOrVerify()
        {
            GoTo(ViewPageType.DecryptAndSignVerificationView);
        }

        public void GetHash()
        {
            GoTo(ViewPageType.GetHashView);
        }

        public void ReadPrivateKey()
        {
            GoTo(ViewPageType.ReadPrivateKeyView);
        }

        public void PreviewCertificates()
        {
            GoTo(ViewPageType.PreviewCertificatesView);
        }

        private void GoTo(ViewPageType page)
        {
            ReceiverView = page;
            // Without an aggregator, as when there is no container, the call does nothing and no
            // page opens.
            EventAggregator?.Publish(this);
        }
    }
}
