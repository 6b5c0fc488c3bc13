/*
 * Checks one certificate when the page activates and records the outcome. The certificate comes
 * from the repository when the certificate preview list opened the page, otherwise from
 * ShellViewModel.Certificate. The check runs on a worker via Task.Run, and its result is applied
 * on the UI thread. There the cached validity entry for that certificate's hash is replaced and
 * Result shows success or the error text. IsBusy stays true from the start of the check until
 * then.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.Models.X509;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using PelleNia;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// Checks a certificate (CryptoCore.CheckCertificate): the one stored under
    /// ShellViewModel.RepositoryKey by the certificate list, or after reading a key the key's
    /// own. The outcome goes into the validity cache under ShellViewModel.KeyForCertStorage.
    /// </summary>
    public class VerifyCertificateViewModel : ViewModelBase
    {
        private string _result;
        private bool _isBusy;

        public VerifyCertificateViewModel()
        {
            SenderView = ViewPageType.VerifyCertificateView;
        }

        public CCertificate Certificate { get; private set; }

        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                NotifyOfPropertyChange(() => Result);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // ReceiverView is where closing returns; PreviewCertificatesView means the list opened
            // this page and left the certificate in the repository.
            Certificate = ReceiverView == ViewPageType.PreviewCertificatesView
                ? Repository.GetRepositoryItem<CCertificate>(ShellViewModel.RepositoryKey).Value
                : ShellViewModel.Certificate;
            NotifyOfPropertyChange(() => Certificate);
            // With no certificate nothing is checked: Result stays unset and IsBusy false.
            if (Certificate == null)
                return;

            // A local copy, so the worker checks the certificate seen at activation even if
            // Certificate is set again later.
            var certificate = Certificate;
            IsBusy = true;
            Task.Run(() =>
            {
                var result = CryptoCore.Instance.CheckCertificate(certificate);
                var valid = string.IsNullOrEmpty(result.ErrKey);
                Execute.OnUIThread(() =>
                {
                    // The cache is changed only on the UI thread. Removing before adding leaves
                    // exactly one entry per hash: checking the same certificate twice keeps one
                    // item, with the later time.
                    var cache = Repository.GetRepositoryItem<List<CertStorageItem>>(ShellViewModel.KeyForCertStorage).Value;
                    cache.RemoveAll(o => o.CertHash == CertificateRow.HashOf(certificate));
                    cache.Add(new CertStorageItem(CertificateRow.HashOf(certificate), System.DateTime.Now, valid ? ValidityCertTypes.CheckedValidity : ValidityCertTypes.DamagedValidity));
                    Result = valid ? Resources.OperationSuccess : ErrorText(result.ErrKey, result.ErrMessage, "CheckCertificate");
                    IsBusy = false;
                });
            });
        }

        public void ExecuteCloseCommand()
        {
            // Only a page opened from the list goes back to it; every other opener returns to the
            // navigation panel.
            if (ReceiverView != ViewPageType.PreviewCertificatesView)
                ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
