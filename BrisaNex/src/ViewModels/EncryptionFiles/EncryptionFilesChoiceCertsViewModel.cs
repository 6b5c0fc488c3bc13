/*
 * Lets the user pick recipient certificates from the store's encryption certificates. The store
 * list is reloaded from CryptoCore on every activation and on every change to SearchField.
 * Recipients is kept apart and changed only by AddCerts and DeleteCerts, so a new search does not
 * drop chosen recipients. Next stores the recipients in the repository and opens the encryption
 * result page, while Back returns to the file list and keeps this page.
 */
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using Caliburn.Micro;
using PelleNia;

namespace BrisaNex.ViewModels.EncryptionFiles
{
    /// <summary>
    /// The recipients: encryption certificates of the store, valid now, found by SearchField in
    /// their subject. Next stores them under ShellViewModel.CertsForEncryptKey.
    /// </summary>
    public class EncryptionFilesChoiceCertsViewModel : ViewModelBase
    {
        private string _searchField;

        public EncryptionFilesChoiceCertsViewModel()
        {
            SenderView = ViewPageType.EncryptionFilesChoiceCertsView;
            Certificates = new BindableCollection<CCertificate>();
            Recipients = new BindableCollection<CCertificate>();
        }

        public BindableCollection<CCertificate> Certificates { get; private set; }

        public CCertificate SelectedCertificate { get; set; }

        public BindableCollection<CCertificate> Recipients { get; private set; }

        public CCertificate SelectedRecipient { get; set; }

        public string SearchField
        {
            get { return _searchField; }
            set
            {
                _searchField = value;
                NotifyOfPropertyChange(() => SearchField);
                // Every set reloads the whole list from CryptoCore and filters it again.
                LoadCertificates();
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            LoadCertificates();
        }

        private void LoadCertificates()
        {
            var result = CryptoCore.Instance.GetCertificates(UsageTypes.UsageEncription, false);
            Certificates.Clear();
            // A null Value gives an empty list; matching is a case-insensitive substring of the
            // subject, and an empty search shows all certificates.
            foreach (var certificate in result.Value ?? new CCertificate[0])
                if (string.IsNullOrEmpty(SearchField) || certificate.Subject.IndexOf(SearchField, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    Certificates.Add(certificate);
        }

        public void AddCerts()
        {
            // A certificate already in Recipients is not added again.
            if (SelectedCertificate != null && !Recipients.Contains(SelectedCertificate))
                Recipients.Add(SelectedCertificate);
        }

        public void DeleteCerts()
        {
            if (SelectedRecipient != null)
                Recipients.Remove(SelectedRecipient);
        }

        public void ExecuteBackCommand()
        {
            ReceiverView = ViewPageType.EncryptionFilesView;
            // KeepAlive true keeps this page, with its recipients, for coming back.
            KeepAlive = true;
            EventAggregator?.Publish(this);
        }

        public void ExecuteNextCommand()
        {
            // An empty recipient list stops here with an error box, and nothing is stored.
            if (Recipients.Count == 0)
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.CerNotFound);
                return;
            }
            // A copy of the list is stored, so later changes to Recipients do not alter it.
            ShellViewModel.CertsForEncryptKey = Repository.AddRepositoryItem(Recipients.ToList()).RepositoryKey;
            ReceiverView = ViewPageType.EncryptionFilesResultView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }

        public void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
