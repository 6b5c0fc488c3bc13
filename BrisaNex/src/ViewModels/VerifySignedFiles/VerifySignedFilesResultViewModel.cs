/*
 * Verifies the signatures of files handed over by the shell through the repository and shows one
 * or more result rows per file. On activation the view model reads a tuple of files and output
 * folder from the repository. It then starts a background task that picks a verification route by
 * file extension: Office and PDF documents, XML, ASiC containers, or PKCS#7 data as the fallback.
 * Busy state is published to the event aggregator before and after the run. The same repository
 * and KeepAlive flag also carry the selected result to the certificate view and back without
 * repeating the verification.
 */
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure;
using BrisaNex.Infrastructure.Asic;
using BrisaNex.Models.Common;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using BraneDor.Collection;
using BraneDor.Document;
using BraneDor.Document.Enum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BrisaNex.ViewModels.VerifySignedFiles
{
    /// <summary>
    ///Модель відображення результат верифікації файлів.
    /// </summary>
    public class VerifySignedFilesResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for IsBusy; it is true while the background verification task runs.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Backing field for IsSortable; BackgroundStart sets it to true at the start of a run and
        /// to false once an Office or PDF document is processed.
        /// </summary>
        private bool _isSortable;

        #region Commands

        /// <summary>
        /// Created lazily by ReviewCertificateCommand and reused for every later read of that
        /// property.
        /// </summary>
        private RelayCommand<VerifySignedFileModel> _reviewCertificateCommand;

        #endregion

        public VerifySignedFilesResultViewModel()
        {
            // SenderView identifies this page to whoever handles the published navigation message.
            SenderView = ViewPageType.VerifySignedFilesResultView;
            // KeepAlive starts as false so that the first OnActivate loads data from the
            // repository and starts verification.
            KeepAlive = false;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Returning early on an unchanged value avoids raising a redundant change
                // notification.
                if (value == _isBusy) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// Метод повертає, або задає значення чи можна сортувати результати верифікації.
        /// </summary>
        public bool IsSortable
        {
            get { return _isSortable; }
            set
            {
                if (value == _isSortable) return;
                _isSortable = value;
                NotifyOfPropertyChange(() => IsSortable);
            }
        }

        /// <summary>
        /// Властивість відображення шляху до директорії, в якому зберігаються файли в зверкремі каталоги.
        /// </summary>
        public string SeparateCatalog { get; set; }

        public BindableCollection<SignedFileModel> SignedFiles { get; set; }

        /// <summary>
        /// Колекція підписаних файлів.
        /// </summary>        
        public BindableCollection<VerifySignedFileModel> VerifSignedFiles { get; set; }

        /// <summary>
        ///  Команд перегляду данних сертифікату підписувача.
        /// </summary>
        public ICommand ReviewCertificateCommand
        {
            // The command is built on first access, so every binding shares one instance that
            // calls the private ReviewSender overload.
            get { return _reviewCertificateCommand ?? (_reviewCertificateCommand = new RelayCommand<VerifySignedFileModel>(ReviewSender)); }
        }

        #region Override methods

        /// <summary>
        /// Метод обробки даних при активації форми.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            // KeepAlive is true when returning from the certificate view, so the existing results
            // are kept and verification is not run again.
            if (KeepAlive) return;
            KeepAlive = true;

            // The item stored under the shell's key is a tuple: Item1 holds the files to verify
            // and Item2 holds the folder for separately saved files.
            var repositoryItem = Repository.GetRepositoryItem<Tuple<BindableCollection<SignedFileModel>, string>>(ShellViewModel.RepositoryKey);
            // With no repository item, nothing is verified, but KeepAlive stays true, so later
            // activations also skip loading.
            if (repositoryItem == null) return;

            SignedFiles = repositoryItem.Value.Item1;
            SeparateCatalog = repositoryItem.Value.Item2;

            BeginSignVerifyFiles();
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Метод обробки події перегляду данних сертфікату підписувача.
        /// </summary>
        /// <param name="param"></param>
        private void ReviewSender(VerifySignedFileModel param)
        {
            // KeepAlive is set before navigating away, so coming back to this page keeps the
            // current results.
            KeepAlive = true;
            ReceiverView = ViewPageType.SenderInfoView;

            // The signer's crypto result is put in the repository, and its key is left on the
            // shell for the certificate view to read.
            var shellRepositoryItem = Repository.AddRepositoryItem(param.CryptoOperationResult);
            ShellViewModel.RepositoryKey = shellRepositoryItem.RepositoryKey;

            // Publishing this view model asks the listener to navigate to ReceiverView.
            EventAggregator?.Publish(this);
        }

        /// <summary>
        /// Метод обробки події перегляду данних сертфікату підписувача.
        /// </summary>
        /// <param name="param"></param>
        public void ReviewSender(ActionExecutionContext param)
        {
            // The row's data context supplies the model; if it is not a VerifySignedFileModel, the
            // call does nothing.
            var param_ = param.Source.DataContext as VerifySignedFileModel;
            if (param_ != null)
                ReviewSender(param_);
        }

        #endregion

        #region Privat methods

        /// <summary>
        /// Метод запуску перевірки підписів файлів.
        /// </summary>
        private void VerifySignedFiles()
        {
            // The task is created unstarted so that the busy state can be raised and published
            // before any work begins.
            var task =
                new Task(
                    () =>
                    {
                        BackgroundStart(SignedFiles, VerifSignedFiles);
                    });

            IsBusy = true;
            EventAggregator?.Publish(IsBusy);

            task.Start();
        }

        /// <summary>
        /// Метод верифакції підписів файлів.
        /// </summary>
        /// <param name="signedFiles"></param>
        /// <param name="verifySignedFiles"></param>
        private void BackgroundStart(IEnumerable<SignedFileModel> signedFiles, ICollection<VerifySignedFileModel> verifySignedFiles)
        {
            // IsSortable is not reset inside the loop, so one document anywhere in the batch
            // leaves sorting off for the whole run.
            IsSortable = true;

            foreach (var item in signedFiles)
            {
                try
                {
                    // The bytes are read for every file, and a missing or unreadable file ends up
                    // in the general catch as an invalid row.
                    var fileData = File.ReadAllBytes(item.Path);
                    IDocument document = null;

                    #region Document

                    // The extension test ignores case, so ".PDF" and ".pdf" take the same route.
                    if (item.FileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                    {
                        var word = new OOWordDocument();
                        document = word.NewInstance(new FileInfo(item.Path), false, false);
                    }
                    else if (item.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        var word = new OOExcelDocument();
                        document = word.NewInstance(new FileInfo(item.Path), false, false);
                    }
                    else if (item.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        var pdf = new PdfDocument();
                        document = pdf.NewInstance(new FileInfo(item.Path), false, false);
                    }

                    // Only the three document types above produce a document; every other
                    // extension falls through to the XML, ASiC or PKCS#7 branches.
                    if (document != null)
                    {
                        IsSortable = false;
                        // A document with no signature policy gets a single Unknown row; continue
                        // still runs the finally block.
                        if (document.SignaturePolicy == null)
                        {
                            verifySignedFiles.Add(new VerifySignedFileModel
                            {
                                Path = item.Path,
                                ErrorMessage = "Файл не містить політики підпису",
                                State = FileState.Unknown
                            });
                            continue;
                        }
                        var docVerifyResult = document.Validate();
                        for (int i = 0; i < docVerifyResult.SignatureVerifyCollection.Count; i++)
                        {
                            var state = FileState.Unknown;
                            var result = docVerifyResult.SignatureVerifyCollection[i];
                            // The i-th verify result is paired with the i-th signer of the policy,
                            // so the two collections must line up by index and the signer list
                            // must be at least as long.
                            var signer = docVerifyResult.SignaturePolicy.SignerCollection[i];

                            var file = new OperationResult<CryptoOperationResult>();

                            // Signed gives Valid with the certificate and timestamp, Revoked gives
                            // Invalid with the exception message, and any other status is reported
                            // as Missing.
                            if (result.SignatureStatus == ESignatureStatus.Signed)
                            {
                                var cert = CryptoCore.Instance.GetCertificateFromBinary(result.CertificateResult.ToBytes());
                                var ts = new PelleNia.CTimeStamp();
                                // DateTime.MinValue marks an absent timestamp, so in that case the
                                // stamp is left unset.
                                if (result.CertificateResult.TimeStamp != DateTime.MinValue)
                                    ts.SetStampTime(result.CertificateResult.TimeStamp.ToUniversalTime());
                                file.Value = new CryptoOperationResult(cert.Value, null, ts);
                                state = FileState.Valid;
                            }
                            else if (result.SignatureStatus == ESignatureStatus.Revoked)
                            {
                                file.ErrKey = "Invalid";
                                file.ErrMessage = result.Exception.Message;
                                state = FileState.Invalid;
                            }
                            else
                            {
                                file.ErrKey = "Missing";
                                file.ErrMessage = "Підпис відсутній";
                                state = FileState.Missing;
                            }

                            // Only the first signature row carries the file; later rows get an
                            // empty-named model, so a .docx with three signatures gives one named
                            // row and two blank ones. The commitment text is taken from the
                            // signature, or from the signer's first commitment when the signature
                            // is null.
                            var file1 = new VerifySignedFileModel(i == 0 ? item : new FileModelBase(""), file, Logger, result.Signature == null ? signer.CommitmentCollection[0].Text : result.Signature.Commitment){State = state};
                            verifySignedFiles.Add(file1);
                        }
                    }

                    #endregion

                    #region XML

                    else if (item.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        // The helper returns exactly one result row for the XML file.
                        verifySignedFiles.Add(AsicHelper.VerifyXml(item, fileData, null, SeparateCatalog, Logger));
                    }

                    #endregion

                    #region ASICE

                    else if (item.FileName.EndsWith(".asics", StringComparison.OrdinalIgnoreCase) ||
                             item.FileName.EndsWith(".asice", StringComparison.OrdinalIgnoreCase))
                    {
                        // A container can yield several rows, and each one is appended in the
                        // order the helper returns it.
                        var files = AsicHelper.VerifyAsic(item, fileData, SeparateCatalog, Logger);
                        foreach (var f in files)
                            verifySignedFiles.Add(f);
                    }

                    #endregion

                    #region P7S/P7M PKCS#7

                    else
                    {
                        //Контейнер
                        var operation = CryptoCore.Instance.VerifyInternalSignature(fileData, false, true);
                        //Відокремлений підпис
                        if (operation.ErrKey == ((PelleNia.OblaNoErrorCode)4129).ToString())
                        {
                            // For a detached signature the data file is the signature path without
                            // its last extension; for example, C:\in\report.pdf.p7s becomes
                            // C:\in\report.pdf.
                            var pathData = Path.Combine(Path.GetDirectoryName(item.Path), Path.GetFileNameWithoutExtension(item.Path));
                            if (!File.Exists(pathData))
                            {
                                var fileName = Path.GetFileName(pathData);
                                var path = Path.GetDirectoryName(pathData);
                                // If the data file is not beside the signature, one directory up
                                // is tried, for example C:\report.pdf. At a drive root the parent
                                // is null, and the first path is kept.
                                var directoryInfo = Directory.GetParent(path);
                                if (directoryInfo != null)
                                    pathData = Path.Combine(directoryInfo.FullName, fileName);
                            }
                            byte[] data;
                            try
                            {
                                // Only FileNotFoundException is handled here; other read errors,
                                // such as a missing directory, reach the outer catch with the
                                // MSG11 prefix.
                                data = File.ReadAllBytes(pathData);
                            }
                            catch (FileNotFoundException ex)
                            {
                                Logger.Error(ex);
                                verifySignedFiles.Add(new VerifySignedFileModel
                                {
                                    Path = item.Path,
                                    ErrorMessage = String.Format(Properties.Resources.ExternalSignNotFound),
                                    State = FileState.Invalid
                                });
                                continue;
                            }

                            // The data bytes come first and the signature bytes second.
                            var list = CryptoCore.Instance.VerifyExternalSignature(data, fileData, false, true);
                            // Any error key turns the whole file into a single Invalid row, with
                            // no per-signer rows.
                            if (!String.IsNullOrEmpty(list.ErrKey))
                            {
                                verifySignedFiles.Add(new VerifySignedFileModel
                                {
                                    Path = item.Path,
                                    ErrorMessage = String.Format(list.ErrMessage),
                                    State = FileState.Invalid
                                });
                                continue;
                            }
                            if (list.Value != null)
                            {
                                foreach (var cryptoOperationResult in list.Value)
                                {
                                    // Each signer result gets the external data, and every row
                                    // here carries the original file item, unlike the multi-row
                                    // document and container branches.
                                    cryptoOperationResult.Data = data;
                                    var file =
                                        new VerifySignedFileModel(item as FileModelBase, new OperationResult<CryptoOperationResult>(cryptoOperationResult, list.ErrKey, list.ErrMessage), Logger, SeparateCatalog);
                                    verifySignedFiles.Add(file);
                                }
                            }
                        }
                        //Контейнера CrossPlatform
                        else
                        {

                            //Якщо є ошибка в процессе верификации, выводим ошибку отлавливаемую в catch
                            if (operation.Value == null)
                                throw new Exception(operation.ErrMessage);

                            //Файлы оставляем только в главном конейнере
                            for (int i = 0; i < operation.Value.Count; i++)
                            {
                                // Only the first signer keeps the extracted content; it is cleared
                                // on the others, matching the blank file models they receive.
                                if (i > 0)
                                    operation.Value[i].Data = null;

                                // The first signer row carries the file and later rows get an
                                // empty-named model, as in the document branch.
                                var file =
                                new VerifySignedFileModel(i == 0 ? item : new FileModelBase(""), new OperationResult<CryptoOperationResult>(operation.Value[i], operation.ErrKey, operation.ErrMessage), Logger, SeparateCatalog);
                                verifySignedFiles.Add(file);
                            }
                            
                        }

                    }
#endregion
                }
                catch (OutOfMemoryException ex)
                {
                    // OutOfMemoryException is caught before the general handler so that it gets
                    // its own resource message rather than the exception text.
                    Logger.Error((ex));
                    verifySignedFiles.Add(new VerifySignedFileModel
                        {
                            Path = item.Path,
                            ErrorMessage = String.Format("{0} {1}", Properties.Resources.MSG11, Properties.Resources.OutOfMemoryException),
                            State = FileState.Invalid
                        });
                }
                catch (Exception ex)
                {
                    // A thrown error, including the one raised when container verification returns
                    // no value, becomes one Invalid row prefixed with MSG11, and the loop moves on
                    // to the next file.
                    Logger.Error(ex);
                    verifySignedFiles.Add(new VerifySignedFileModel
                    {
                        Path = item.Path,
                        ErrorMessage = String.Format("{0} {1}", Properties.Resources.MSG11, ex.Message),
                        State = FileState.Invalid
                    });
                }
                finally
                {
                    // A collection runs after every file, whether it succeeded, failed or exited
                    // early with continue.
                    GC.Collect();
                }
            }

            // The busy state is cleared on the UI thread only after all files are done, and it is
            // published so listeners can end their busy display.
            Execute.OnUIThread(delegate
            {
                IsBusy = false;
                EventAggregator?.Publish(IsBusy);
            });
        }

        /// <summary>
        /// Метод перевірки завантажених даних.
        /// </summary>
        private void BeginSignVerifyFiles()
        {
            // An existing collection is reused, so calling this again appends new rows after the
            // old ones.
            if (VerifSignedFiles == null)
                VerifSignedFiles = new BindableCollection<VerifySignedFileModel>();

            VerifySignedFiles();
        }

        #endregion

        #region Methods

        /// <summary>
        /// метод обробки події натискання кнопки відкрити каталог з файлами.
        /// </summary>
        public void OpenFilesFolder()
        {
            // Process.Start on a folder path opens it in the system shell; nothing happens when no
            // folder was set.
            if (!String.IsNullOrEmpty(SeparateCatalog))
                Process.Start(SeparateCatalog);
        }

        /// <summary>
        /// Метод виклику закриття форми.
        /// </summary>
        public void ExecuteCloseCommand()
        {
            // Returning to the navigation panel with KeepAlive set to false makes the next
            // activation reload from the repository and verify again.
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }

        /// <summary>
        /// Закриття єкземпляру панелі
        /// </summary>
        public override void DeactivateItem(IScreen item, bool close)
        {
            // Closing clears the shell's repository key, so a later activation finds no item
            // unless a new one is stored.
            base.DeactivateItem(item, close);
            TryClose();
            //Опустошаєм репозитарій "Головна панель керування"
            ShellViewModel.RepositoryKey = null;
            OnDeactivate(close);

            // Finalization is suppressed and a collection is forced after the screen is
            // deactivated.
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        #endregion
    }
}
