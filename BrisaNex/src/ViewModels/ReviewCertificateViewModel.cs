/*
 * Shows one certificate with its fields: on activation it reads the CCertificate from the
 * repository and wraps it in a CertificateRow for the view.
 */
using BrisaNex.Models;
using BrisaNex.Models.Common;
using BrisaNex.Models.X509;
using BrisaNex.ViewModels.Base;
using PelleNia;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// The fields of the certificate stored under ShellViewModel.RepositoryKey; closing goes back
    /// to the page that opened it.
    /// </summary>
    public class ReviewCertificateViewModel : ViewModelBase
    {
        public ReviewCertificateViewModel()
        {
            SenderView = ViewPageType.ReviewCertificateView;
        }

        public CCertificate Certificate { get; private set; }

        public CertificateRow Row { get; private set; }

        protected override void OnActivate()
        {
            base.OnActivate();
            Certificate = Repository.GetRepositoryItem<CCertificate>(ShellViewModel.RepositoryKey).Value;
            // The row gets an empty list of stored check results for this certificate.
            Row = new CertificateRow(Certificate, new CertificatePurposeProvider(), new CertStorageItem[0]);
            // An empty property name notifies every property at once, so Certificate and Row
            // refresh together.
            NotifyOfPropertyChange(string.Empty);
        }

        public void ExecuteCloseCommand()
        {
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
