/*
 * Shows the certificate store through three filters (owner type, validity and a subject search),
 * each of which rebuilds the list when set. On activation it takes a start-up request left under
 * ShellViewModel.RepositoryKey, either paths to import or an import command, at most once per key,
 * then refreshes. Import, export, review and check act on the selected row, and review and check
 * hand the certificate to the next page through the repository.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Models;
using BrisaNex.Models.Common;
using BrisaNex.Models.X509;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using Microsoft.Win32;
using PelleNia;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// The certificate store: the list filtered by owner type, validity and SearchField, with
    /// import (from files, or the paths of a -c launch), export, review and check. Started by
    /// ImportCertificate (StartUpCommand.ImportCerts under ShellViewModel.RepositoryKey) it asks
    /// for the files to import at once.
    /// </summary>
    public class PreviewCertificatesViewModel : ViewModelBase
    {
        /// <summary>
        /// One provider is shared by every row built in Refresh.
        /// </summary>
        private readonly CertificatePurposeProvider _purposes = new CertificatePurposeProvider();
        private string _searchField;
        /// <summary>
        /// Remembers the last key this page handled, so returning to the page does not repeat a
        /// start-up import; it is also set to keys this page creates itself.
        /// </summary>
        private string _startKey;
        private CertTypes? _selectedOwnerType;
        private ValidityCertTypes? _selectedValidityType;

        public PreviewCertificatesViewModel()
        {
            SenderView = ViewPageType.PreviewCertificatesView;
            KeepAlive = true;
            CertificateList = new BindableCollection<CertificateRow>();
            // The nullable element type lets a selection of null mean no filter; the list itself
            // holds only the enum's values.
            OwnerTypes = System.Enum.GetValues(typeof(CertTypes)).Cast<CertTypes?>().ToList();
            ValidityTypes = System.Enum.GetValues(typeof(ValidityCertTypes)).Cast<ValidityCertTypes?>().ToList();
        }

        public List<CertTypes?> OwnerTypes { get; private set; }

        public CertTypes? SelectedOwnerType
        {
            get { return _selectedOwnerType; }
            set
            {
                _selectedOwnerType = value;
                // Each filter setter calls Refresh, which reads the store again through
                // CryptoCore.
                Refresh();
            }
        }

        public List<ValidityCertTypes?> ValidityTypes { get; private set; }

        public ValidityCertTypes? SelectedValidityType
        {
            get { return _selectedValidityType; }
            set
            {
                _selectedValidityType = value;
                Refresh();
            }
        }

        public string SearchField
        {
            get { return _searchField; }
            set
            {
                _searchField = value;
                Refresh();
            }
        }

        public BindableCollection<CertificateRow> CertificateList { get; private set; }

        public CertificateRow SelectedCertificate { get; set; }

        /// <summary>
        /// Why the last import or export failed.
        /// </summary>
        public string ErrorMessage { get; private set; }

        protected override void OnActivate()
        {
            base.OnActivate();
            var key = ShellViewModel.RepositoryKey;
            // A key already handled, or no repository, skips the start-up work.
            if (key != null && key != _startKey && Repository != null)
            {
                _startKey = key;
                // The same key is tried as a path list and as a command; a null result below means
                // the key does not hold that kind.
                var paths = Repository.GetRepositoryItem<List<string>>(key);
                var command = Repository.GetRepositoryItem<StartUpCommand>(key);
                // Taken once: no later page finds these paths, nor the import again.
                if (paths != null || command != null)
                    ShellViewModel.RepositoryKey = null;
                // The paths may still include "-rc", which is left out before importing.
                if (paths != null)
                    Import(paths.Value.Where(o => o != "-rc"));
                else if (command != null)
                    ImportCertificates();
            }
            // The list is rebuilt on every activation, so changes made on other pages show up.
            Refresh();
        }

        /// <summary>
        /// The store's certificates that pass the filters.
        /// </summary>
        public new void Refresh()
        {
            // Stored check results are passed to every row; with no repository or nothing stored,
            // an empty list is used.
            var checks = Repository?.GetRepositoryItem<List<CertStorageItem>>(ShellViewModel.KeyForCertStorage)?.Value ?? new List<CertStorageItem>();
            // A null Value gives an empty list rather than an exception.
            var certificates = CryptoCore.Instance.GetCertificates(UsageTypes.UsageUnknown, null).Value ?? new List<CCertificate>();
            CertificateList.Clear();
            // Filters apply as owner type, then validity, then subject text; for example, with
            // both types null and the search "bank", only rows whose subject holds "bank" in any
            // case are kept.
            foreach (var row in certificates.Select(o => new CertificateRow(o, _purposes, checks))
                .Where(o => SelectedOwnerType == null || o.IsOfType(SelectedOwnerType.Value))
                .Where(o => SelectedValidityType == null || o.Validity == SelectedValidityType)
                .Where(o => string.IsNullOrEmpty(SearchField) || o.Certificate.Subject.IndexOf(SearchField, System.StringComparison.OrdinalIgnoreCase) >= 0))
                CertificateList.Add(row);
        }

        /// <summary>
        /// Puts the certificates of the files into the store; the files that fail are named in
        /// ErrorMessage and in an error box.
        /// </summary>
        public void Import(IEnumerable<string> paths)
        {
            var errors = new List<string>();
            foreach (var path in paths)
            {
                var result = CryptoCore.Instance.ImportCertificates(path);
                if (!string.IsNullOrEmpty(result.ErrKey))
                    errors.Add(path + ": " + ErrorText(result.ErrKey, result.ErrMessage, "ImportCertificates"));
            }
            // ErrorMessage is reset on every import: empty when all files succeed, otherwise one
            // line per failed file.
            ErrorMessage = string.Join("\n", errors);
            NotifyOfPropertyChange(() => ErrorMessage);
            // The list is refreshed before the error box, so successful imports show even when
            // some files fail.
            Refresh();
            if (errors.Count > 0)
                WpfMessageHelper.ShowError(Resources.Error, ErrorMessage);
        }

        public void ImportCertificates()
        {
            var dialog = new OpenFileDialog { Multiselect = true, Filter = "*.cer;*.crt;*.p7b|*.cer;*.crt;*.p7b|*.*|*.*" };
            if (dialog.ShowDialog() == true)
                Import(dialog.FileNames);
        }

        public void ExportCertificates()
        {
            if (SelectedCertificate == null)
                return;
            // The file name offered is the row's serial with .cer, and a cancelled dialog exports
            // nothing.
            var dialog = new SaveFileDialog { FileName = SelectedCertificate.Serial + ".cer" };
            if (dialog.ShowDialog() != true)
                return;
            var result = CryptoCore.Instance.ExportCertificates(new[] { SelectedCertificate.Certificate }, dialog.FileName);
            if (!string.IsNullOrEmpty(result.ErrKey))
                WpfMessageHelper.ShowError(Resources.Error, ErrorText(result.ErrKey, result.ErrMessage, "ExportCertificates"));
        }

        public void ReviewCertificate()
        {
            GoWithSelected(ViewPageType.ReviewCertificateView);
        }

        public void VerifyCertificate()
        {
            GoWithSelected(ViewPageType.VerifyCertificateView);
        }

        private void GoWithSelected(ViewPageType receiver)
        {
            if (SelectedCertificate == null)
                return;
            // The new key is also kept in _startKey so that, on coming back, OnActivate does not
            // take it as a start-up request.
            ShellViewModel.RepositoryKey = _startKey = Repository.AddRepositoryItem(SelectedCertificate.Certificate).RepositoryKey;
            ReceiverView = receiver;
            EventAggregator?.Publish(this);
        }

        public void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            // Only Close clears KeepAlive; review and check leave it true, so the page is kept for
            // coming back.
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
