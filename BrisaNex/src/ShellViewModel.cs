/*
 * Routes the application's screens inside one Caliburn conductor, keeping a cache of screen view
 * models keyed by page type. Each screen publishes itself on the event aggregator to ask for a
 * move. The Handle method drops finished pages from the cache and picks the next page from
 * ReceiverView and SenderView. When a private key is needed but PrivateKey is still null, it sends
 * the user to ReadPrivateKeyView first. Static properties carry the loaded key, certificate and
 * repository keys between screens. Command-line requests are collected by ProcessArguments,
 * settled by a one-second timer, and then stored in the repository and opened by GoIntoCryptoView,
 * while construction starts background crypto-core and updater initialization that ends in
 * EndInitCryptoCore on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using BrisaNex.AoIntegration;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Models.Common;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.Models.X509;
using BrisaNex.Properties;
using BrisaNex.Repository;
using BrisaNex.StatusBar;
using Caliburn.Micro;
using BrisaNex.Updater;
using BrisaNex.ViewModels;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewModels.Configuration;
using BrisaNex.ViewModels.DecryptAndSignVerification;
using BrisaNex.ViewModels.DecryptionFiles;
using BrisaNex.ViewModels.EncryptionFiles;
using BrisaNex.ViewModels.EscProcessing;
using BrisaNex.ViewModels.GeneratingKey;
using BrisaNex.ViewModels.GetHash;
using BrisaNex.ViewModels.SigningFiles;
using BrisaNex.ViewModels.VerifySignedFiles;
using PelleNia;
using Execute = Caliburn.Micro.Execute;

namespace BrisaNex
{
    /// <summary>
    /// With the Shared policy, MEF hands every importer of IShellViewModel the same instance, so
    /// the page cache and the busy state are held once.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IShellViewModel))]
    public class ShellViewModel : Conductor<IScreen>, IShellViewModel, IHandle<ViewModelBase>, IHandle<bool>, IDisposable
    {
        #region Delegates and events

        /// <summary>
        /// Raised from Handle when the key-reading page reports back; the argument is whether
        /// PrivateKey is set at that moment.
        /// </summary>
        public static event Action<bool> PrivateKeyReadedEvent;
        /// <summary>
        /// Raised on every read of IsTopMenuEnabled, with true when no cached page is active.
        /// </summary>
        public static event Action<bool> IsInBusinessProcessEvent;

        #endregion

        #region Fields

        public AboutProgramViewModel AboutProgramViewModel;
        /// <summary>
        /// File paths waiting from the command line. ProcessArguments, OnTick and TakeArgs each
        /// touch it under a lock because the timer's Elapsed handler may run on a different thread
        /// than the caller.
        /// </summary>
        private readonly List<string> _args = new List<string>();
        private readonly ILog _logger;
        private readonly NavigationPanelViewModel _navigationPanelViewModel;
        private readonly IRepository<IRepositoryItem> _repository;
        /// <summary>
        /// This is a one-shot timer of 1000 ms with AutoReset off. Each ProcessArguments call stops
        /// and restarts it, so several launches within a second are gathered and handled by a
        /// single OnTick.
        /// </summary>
        private readonly System.Timers.Timer _timerArgs;
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Holds at most one view model per page type. GoIntoView reuses an entry, so a page keeps
        /// its state until Handle, ClearViewModelsCollection, ClearViewsWithoutCurrent,
        /// CheckGenKeyResult or a keepAlive=false GoIntoView removes it.
        /// </summary>
        private readonly Dictionary<ViewPageType, ViewModelBase> _viewModelsCollection = new Dictionary<ViewPageType, ViewModelBase>();
        private string _busyContent;
        /// <summary>
        /// The switch taken from args[1] of the latest ProcessArguments call, compared against
        /// "-e", "-s", "-dv", "-c" and "-rc".
        /// </summary>
        private string _cryptoOperationType;
        private EscProcessingViewModel _escProcessingViewModel;
        private bool _isBusy;
        private bool _isContextMenuEnabled;
        /// <summary>
        /// Set from Handle(bool). While it is true, ProcessArguments ends the process instead of
        /// queuing new arguments.
        /// </summary>
        private bool _isCryptoOperationProcessing;
        private StatusBarViewModel _statusBarViewModel;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public ShellViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, NavigationPanelViewModel navigationPanelViewModel, ILog logger, IRepository<IRepositoryItem> repository)
        {
            _windowManager = windowManager;
            _navigationPanelViewModel = navigationPanelViewModel;
            _logger = logger;
            _repository = repository;
            // Subscribing registers both Handle overloads, one for navigation requests and one for
            // the operation-in-progress flag.
            eventAggregator.Subscribe(this);
            ActivateItem(_navigationPanelViewModel);
            // Any change of ActiveItem re-evaluates IsTopMenuEnabled through this handler, until
            // Dispose removes it.
            PropertyChanged += OnShellViewModelPropertyChanged;

            // Seeds the repository with an empty certificate list and publishes its key
            // statically; ClearRepository reseeds it in the same way after wiping the repository.
            var certModelRep = _repository.AddRepositoryItem(new List<CertStorageItem>());
            KeyForCertStorage = certModelRep.RepositoryKey;

            _timerArgs = new System.Timers.Timer(1000);
            _timerArgs.Elapsed += OnTick;
            _timerArgs.AutoReset = false;

            // Both calls run during construction: InitUpdate starts background initialization with
            // the busy indicator on, and ViewLocate wraps the global view lookup.
            InitUpdate();
            ViewLocate();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fallback view type returned by the locator wrapper in ViewLocate when the default lookup
        /// finds no view.
        /// </summary>
        public static Type ViewType { get; set; }

        public static ConfigurationParametersViewModel ConfigurationParametersViewModel { get; set; }

        public static string KeyForCertStorage { get; set; }

        /// <summary>
        /// Together with NotEncryptedFilesKey, this must be non-blank for the encryption result
        /// route in Handle to proceed; ClearRepository sets both to null.
        /// </summary>
        public static string CertsForEncryptKey { get; set; }

        /// <summary>
        /// When this is null, the signing, export, decryption, hash and encryption routes first
        /// detour to ReadPrivateKeyView.
        /// </summary>
        public static CPrivateKey PrivateKey { get; set; }

        public static CCertificate Certificate { get; set; }

        /// <summary>
        /// Key of the repository item for the current request. GoIntoCryptoView sets it to the
        /// argument list and ImportCertificate sets it to the ImportCerts command.
        /// </summary>
        public static string RepositoryKey { get; set; }

        public static string NotEncryptedFilesKey { get; set; }

        public StatusBarViewModel StatusBarViewModel
        {
            get
            {
                return _statusBarViewModel;
            }
            set
            {
                if (_statusBarViewModel == value)
                {
                    return;
                }
                _statusBarViewModel = value;
                NotifyOfPropertyChange(() => StatusBarViewModel);
            }
        }

        /// <summary>
        /// Kept as an object, so that the shell's statics load where WPF does not (the tests).
        /// </summary>
        private object _shell;

        [Import]
        public ShellView Shell { get { return (ShellView)_shell; } set { _shell = value; } }

        /// <summary>
        /// Built once on first read. It is given the cache dictionary itself, so it sees later
        /// additions and removals.
        /// </summary>
        public EscProcessingViewModel EscProcessingViewModel
        {
            get
            {
                if (_escProcessingViewModel != null)
                {
                    return _escProcessingViewModel;
                }
                _escProcessingViewModel = new EscProcessingViewModel(_viewModelsCollection);
                return _escProcessingViewModel;
            }
        }

        /// <summary>
        /// Reading this has side effects. It is true only when no cached page is active. When not
        /// busy, it copies the result into IsContextMenuEnabled, and it raises
        /// IsInBusinessProcessEvent on each read. Example: the navigation panel is active and the
        /// cache is empty, so Any is false, the result is true and the menus are enabled. The
        /// navigation panel is not kept in the cache, so it never counts.
        /// </summary>
        public bool IsTopMenuEnabled
        {
            get
            {
                bool isTopMenuEnabled = !_viewModelsCollection.Any(p => p.Value.IsActive);
                if (!IsBusy)
                {
                    IsContextMenuEnabled = isTopMenuEnabled;
                }
                // если происходит какая либо операция т смена страниц то запретить использование меню и выделение файлов
                if (IsInBusinessProcessEvent != null)
                {
                    IsInBusinessProcessEvent(isTopMenuEnabled);
                }

                return isTopMenuEnabled;
            }
        }

        public bool IsContextMenuEnabled
        {
            get
            {
                return _isContextMenuEnabled;
            }
            set
            {
                if (_isContextMenuEnabled == value)
                {
                    return;
                }
                _isContextMenuEnabled = value;
                NotifyOfPropertyChange(() => IsContextMenuEnabled);
            }
        }

        #region Busy indicator

        /// <summary>
        /// There is no equality check here, so every assignment raises a change notification even
        /// when the value is the same.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public string BusyContent
        {
            get
            {
                return _busyContent;
            }
            set
            {
                if (_busyContent == value)
                {
                    return;
                }
                _busyContent = value;
                NotifyOfPropertyChange(() => BusyContent);
            }
        }

        #endregion

        #endregion

        #region IDisposable members

        /// <summary>
        /// Only detaches the ActiveItem watcher; CloseApplication calls it just before shutting
        /// down.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged -= OnShellViewModelPropertyChanged;
        }

        #endregion

        #region IHandle<bool> Members

        /// <summary>
        /// Any bool published on the aggregator is read as whether a crypto operation is running.
        /// </summary>
        public void Handle(bool message)
        {
            _isCryptoOperationProcessing = message;
        }

        #endregion

        #region IHandle<ViewModelBase> Members

        /// <summary>
        /// A screen publishes itself to ask for navigation. SenderView is the page it stands for
        /// and ReceiverView is the target. A sender that is not KeepAlive is removed from the cache
        /// and closed. For each result target, the matching input page is also dropped so the next
        /// run builds it anew. After that, the switch opens the target.
        /// </summary>
        public void Handle(ViewModelBase viewModel)
        {
            if (!viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(viewModel.SenderView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }
            if (viewModel.ReceiverView == ViewPageType.EncryptionFilesResultView && !viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(ViewPageType.EncryptionFilesView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }
            if (viewModel.ReceiverView == ViewPageType.SigningFilesResultView && !viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(ViewPageType.SigningFilesView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }
            if (viewModel.ReceiverView == ViewPageType.DecryptionFilesResultView && !viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(ViewPageType.DecryptionView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }
            if (viewModel.ReceiverView == ViewPageType.GetHashResultView && !viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(ViewPageType.GetHashView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }
            if (viewModel.ReceiverView == ViewPageType.DecryptAndSignVerificationResultView && !viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(ViewPageType.DecryptAndSignVerificationView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }
            // Here the removed key is the target page itself, so the GoIntoView in the switch
            // below builds a new GenKeyResultViewModel.
            if (viewModel.ReceiverView == ViewPageType.GenKeyResultView && !viewModel.KeepAlive)
            {
                _viewModelsCollection.Remove(ViewPageType.GenKeyResultView);
                viewModel.TryClose();
                viewModel.DeactivateItem(viewModel, true);
            }

            // The as-check limits the notification to a real ReadPrivateKeyViewModel reporting
            // from the key-reading page.
            if (viewModel.SenderView == ViewPageType.ReadPrivateKeyView)
            {
                var readPrivateKeyViewModel = viewModel as ReadPrivateKeyViewModel;
                if (readPrivateKeyViewModel != null)
                {
                    PrivateKeyReadedEvent?.Invoke(PrivateKey != null);
                }
            }

            switch (viewModel.ReceiverView)
            {
                case ViewPageType.PreviewCertificatesView:
                    GoIntoView<PreviewCertificatesViewModel>(ViewPageType.PreviewCertificatesView);
                    break;

                case ViewPageType.GenKeyView:
                    GoIntoView<GenKeyViewModel>(ViewPageType.GenKeyView);
                    break;

                case ViewPageType.GenKeyPrivateKeyParamsView:
                    GoIntoView<GenKeyPrivateKeyParamsViewModel>(ViewPageType.GenKeyPrivateKeyParamsView);
                    break;

                case ViewPageType.GenKeyCertParamsView:
                    GoIntoView<GenKeyCertParamsViewModel>(ViewPageType.GenKeyCertParamsView);
                    break;

                case ViewPageType.GenKeyResultView:
                    GoIntoView<GenKeyResultViewModel>(ViewPageType.GenKeyResultView);
                    break;

                // Both keys are needed: the chosen certificates and the files still to encrypt.
                // The key detour applies only when the sender is the certificate-choice page, and
                // its return target is EncryptionFilesResultView. Without both keys the cache is
                // cleared and the navigation panel is shown.
                case ViewPageType.EncryptionFilesResultView:
                    // если получен запрос из страницы екнрпции то переходим туда
                    if (!string.IsNullOrWhiteSpace(CertsForEncryptKey) && !string.IsNullOrWhiteSpace(NotEncryptedFilesKey))
                    {
                        var encryptionFilesChoiceCertsViewModel = viewModel as EncryptionFilesChoiceCertsViewModel;
                        //Если ключ не прочитан то нужно его читать
                        if (PrivateKey == null && encryptionFilesChoiceCertsViewModel != null)
                            GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView, ViewPageType.EncryptionFilesResultView);
                        else
                            GoIntoView<EncryptionFilesResultViewModel>(ViewPageType.EncryptionFilesResultView);
                        break;
                    }
                    else
                    {
                        //если переход был не со страницы и при этом зашифрованны не были возвращемя к 
                        //выбору функции
                        ClearViewModelsCollection();
                        ActivateItem(_navigationPanelViewModel);
                    }
                    break;

                case ViewPageType.EncryptionFilesChoiceCertsView:
                    GoIntoView<EncryptionFilesChoiceCertsViewModel>(ViewPageType.EncryptionFilesChoiceCertsView);
                    break;

                case ViewPageType.NavigationPanelView:
                    ClearViewModelsCollection();
                    ActivateItem(_navigationPanelViewModel);
                    break;

                // In the verify cases below, the sender becomes the return page; GoIntoView(view,
                // senderView) writes it into ReceiverView only when the page is not already
                // cached.
                case ViewPageType.VerifyCertificateView:
                    switch (viewModel.SenderView)
                    {
                        // если проверяем подписи то переходим назад
                        case ViewPageType.EncryptionFilesChoiceCertsView:
                            GoIntoView<VerifySignedFilesViewModel>(ViewPageType.VerifyCertificateView, ViewPageType.EncryptionFilesChoiceCertsView);
                            break;

                        // если получен предварительный просмотр сертификата то переодим туда
                        case ViewPageType.PreviewCertificatesView:
                            GoIntoView<VerifyCertificateViewModel>(ViewPageType.VerifyCertificateView, ViewPageType.PreviewCertificatesView);
                            break;

                        //если был получен запрос на чтение закрытого ключа то переходим на верификацию сертификата
                        case ViewPageType.ReadPrivateKeyView:
                            GoIntoView<VerifyCertificateViewModel>(ViewPageType.VerifyCertificateView, ViewPageType.ReadPrivateKeyView);
                            break;

                        default:
                            GoIntoView<VerifyCertificateViewModel>(ViewPageType.VerifyCertificateView);
                            break;
                    }
                    break;

                case ViewPageType.ReviewCertificateView:
                    GoIntoView<ReviewCertificateViewModel>(ViewPageType.ReviewCertificateView,
                        viewModel.SenderView == ViewPageType.PreviewCertificatesView
                            ? ViewPageType.PreviewCertificatesView
                            : viewModel.SenderView);
                    break;

                // Coming from the navigation panel, keepAlive=false discards any cached encryption
                // page so the user starts fresh. From any other sender, the cached page and its
                // selections are reused.
                case ViewPageType.EncryptionFilesView:
                    if (viewModel.SenderView == ViewPageType.NavigationPanelView)
                    {
                        GoIntoView<EncryptionFilesViewModel>(ViewPageType.EncryptionFilesView, false);
                    }
                    else
                    {
                        GoIntoView<EncryptionFilesViewModel>(ViewPageType.EncryptionFilesView);
                    }
                    break;

                case ViewPageType.DecryptionView:
                    DecryptionFiles();
                    break;

                case ViewPageType.DecryptAndSignVerificationView:
                    DecriptionOrSignVerify();
                    break;

                // Asks for the key only when none is loaded and some selected path ends in ".p7e",
                // a case-sensitive match. Example: "a.p7e" and "b.txt" with no key leads to
                // ReadPrivateKeyView, which returns to DecryptionFilesResultView, while "a.P7E"
                // alone goes straight to the results.
                case ViewPageType.DecryptionFilesResultView:
                    //если проверяем файлы на расшифрование закрытым ключём то переходим на страницу результатов
                    var decryptionFilesViewModel = viewModel as DecryptionFilesViewModel;
                    if (PrivateKey == null && decryptionFilesViewModel != null && decryptionFilesViewModel.Files !=
                        null && decryptionFilesViewModel.Files.Any(f => f.Path.EndsWith(".p7e")))
                    {
                        GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView,
                            ViewPageType.DecryptionFilesResultView);
                    }
                    else
                    {
                        GoIntoView<DecryptionFilesResultViewModel>(ViewPageType.DecryptionFilesResultView);
                    }
                    break;

                // Asks for the key only when none is loaded, the page has files, and the page or
                // any file is flagged IsUsedPrivateKey. A null or empty file list goes straight to
                // the results.
                case ViewPageType.GetHashResultView:
                    var getHashViewModel = viewModel as GetHashViewModel;
                    if (PrivateKey == null && getHashViewModel != null && getHashViewModel.Files != null &&
                        getHashViewModel.Files.Any())
                    {
                        if (getHashViewModel.IsUsedPrivateKey ||
                            getHashViewModel.Files.Any(f => f.IsUsedPrivateKey))
                        {
                            GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView,
                                ViewPageType.GetHashResultView);
                        }
                        else
                        {
                            GoIntoView<GetHashResultViewModel>(ViewPageType.GetHashResultView);
                        }
                    }
                    else
                    {
                        GoIntoView<GetHashResultViewModel>(ViewPageType.GetHashResultView);
                    }
                    break;

                case ViewPageType.DecryptAndSignVerificationResultView:
                    var decryptAndSignVerviewModel = viewModel as DecryptAndSignVerificationViewModel;
                    if (PrivateKey == null && decryptAndSignVerviewModel != null && decryptAndSignVerviewModel.Files != null &&
                        decryptAndSignVerviewModel.Files.Any(f => f.Path.EndsWith(".p7e")))
                    {
                        GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView,
                            ViewPageType.DecryptAndSignVerificationResultView);
                    }
                    else
                    {
                        GoIntoView<DecryptAndSignVerificationResultViewModel>(ViewPageType.DecryptAndSignVerificationResultView);
                    }
                    break;

                case ViewPageType.VerifySignedFilesView:
                    GoIntoView<VerifySignedFilesViewModel>(ViewPageType.VerifySignedFilesView);
                    break;

                case ViewPageType.VerifySignedFilesResultView:
                    GoIntoView<VerifySignedFilesResultViewModel>(ViewPageType.VerifySignedFilesResultView);
                    break;

                case ViewPageType.SenderInfoView:
                    GoIntoView<SenderInfoViewModel>(ViewPageType.SenderInfoView, viewModel.SenderView);
                    break;

                case ViewPageType.SigningFilesView:
                    SignFiles();
                    break;

                case ViewPageType.SigningFilesTypeView:
                    GoIntoView<SigningFilesTypeViewModel>(ViewPageType.SigningFilesTypeView);
                    break;

                // Signing always needs a key, so an unloaded key always means the reading page
                // comes first, with SigningFilesResultView as the return target.
                case ViewPageType.SigningFilesResultView:
                    if (PrivateKey == null)
                    {
                        GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView, ViewPageType.SigningFilesResultView);
                    }
                    else
                    {
                        GoIntoView<SigningFilesResultViewModel>(ViewPageType.SigningFilesResultView);
                    }
                    break;

                case ViewPageType.ReadPrivateKeyView:
                    GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView);
                    break;

                case ViewPageType.GetHashView:
                    GoIntoView<GetHashViewModel>(ViewPageType.GetHashView);
                    break;

                case ViewPageType.ExportPrivateKeyView:
                    GoIntoView<ExportPrivateKeyViewModel>(ViewPageType.ExportPrivateKeyView);
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes each cached page through the conductor and then empties the cache. The navigation
        /// panel is not in the cache, so it survives this.
        /// </summary>
        private void ClearViewModelsCollection()
        {
            foreach (KeyValuePair<ViewPageType, ViewModelBase> keyValuePair in _viewModelsCollection)
            {
                DeactivateItem(keyValuePair.Value, true);
            }
            _viewModelsCollection.Clear();
        }

        #region  View locator events

        /// <summary>
        /// Wraps Caliburn's global LocateTypeForModelType so the default lookup runs first and the
        /// static ViewType is returned when it finds nothing. If ViewType is also null, the result
        /// stays null.
        /// </summary>
        private void ViewLocate()
        {
            if (ViewLocator.LocateTypeForModelType != null)
            {
                Func<Type, DependencyObject, object, Type> defaultLocator = ViewLocator.LocateTypeForModelType;

                //this approach gives the ability to overwrite and let the original assume responsibility
                //alternatively, one could simply skip this to replace the strategy
                ViewLocator.LocateTypeForModelType = (modelType, displayLocation, context) =>
                {
                    Type viewType = defaultLocator(modelType, displayLocation, context);
                    if (viewType == null)
                    {
                        viewType = ViewType;
                        defaultLocator(modelType, displayLocation, ConfigurationParametersViewModel);
                    }

                    return viewType;
                };
            }
        }

        #endregion

        /// <summary>
        /// Removes every page type other than the given one from the cache, without deactivating
        /// the removed pages. Example: for EncryptionFilesView with Encryption and ReadPrivateKey
        /// cached, only the Encryption page remains and is then reused.
        /// </summary>
        private void ClearViewsWithoutCurrent(ViewPageType view)
        {
            if (_viewModelsCollection == null || _viewModelsCollection.Count <= 0) return;
            var values = Enum.GetValues(typeof(ViewPageType));
            foreach (var val in values)
            {
                var viewPageType = val is ViewPageType
                                       ? (ViewPageType)val
                                       : ViewPageType.Default;
                if (viewPageType != view)
                {
                    _viewModelsCollection.Remove(viewPageType);
                }
            }
        }

        /// <summary>
        /// Wipes the whole repository and nulls the request keys, then seeds a new empty
        /// certificate list so KeyForCertStorage always points at a live item.
        /// </summary>
        private void ClearRepository()
        {
            RepositoryKey = null;
            _repository.ClearRepository();

            CertsForEncryptKey = null;
            NotEncryptedFilesKey = null;

            var certModelRep = _repository.AddRepositoryItem(new List<CertStorageItem>());
            KeyForCertStorage = certModelRep.RepositoryKey;
        }

        public void Hide()
        {
            if (Shell != null)
                Shell.Hide();
        }

        private void ActivateShell()
        {
            if (Shell != null)
            {
                Shell.Show();
                Shell.Activate();
                Shell.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// args[0] is skipped, args[1] is the operation switch and the remaining entries are paths.
        /// Example: {x, "-e", "a.txt", "b.txt"} sets "-e" and queues a.txt and b.txt. With fewer
        /// than two entries only the window is shown. While an operation runs, the question is
        /// shown and the process exits with code 1 whatever the answer.
        /// </summary>
        public void ProcessArguments(string[] args)
        {
            ActivateShell();

            if (args.Count() <= 1) return;
            if (_isCryptoOperationProcessing)
            {
                WpfMessageHelper.ShowQuestion(Resources.Warning, Resources.InfoExecutedOperation);
                Environment.Exit(1);
            }

            _cryptoOperationType = args[1];
            lock (_args)
            {
                // "-dv" requests add to the queued paths rather than replacing them, so several
                // decrypt/verify launches within the timer window are merged.
                if (_cryptoOperationType != "-dv")
                {
                    _args.Clear();
                }

                for (int i = 2; i < args.Count(); i++)
                {
                    _args.Add(args[i]);
                }
            }

            // Stop then Start restarts the one-second countdown, so OnTick runs once, a second
            // after the last request.
            _timerArgs.Stop();
            _timerArgs.Start();
        }

        /// <summary>
        /// The timer is one-shot, so this runs once per burst of requests. Any open message box is
        /// closed first. The route is then chosen from the entry that LastOrDefault yields from the
        /// cache.
        /// </summary>
        private void OnTick(object obj, ElapsedEventArgs args)
        {
            _timerArgs.Stop();

            if (_viewModelsCollection != null)
            {
                if (WpfMessageHelper.IsOpen)
                {
                    WpfMessageHelper.Close();
                }

                // With an empty cache this yields a default pair whose key is
                // default(ViewPageType). Unless the About dialog is open, that case falls to the
                // final else and opens the request without a question.
                var lastElement = _viewModelsCollection.LastOrDefault();
                // The user is asked before switching when the current page is not one of the input
                // pages listed, or when the About dialog is open. Declining leaves the paths
                // queued in _args.
                if ((lastElement.Key != ViewPageType.EncryptionFilesView &&
                     lastElement.Key != ViewPageType.SigningFilesView &&
                     lastElement.Key != ViewPageType.SigningFilesTypeView &&
                     lastElement.Key != ViewPageType.DecryptAndSignVerificationView &&
                     lastElement.Key != ViewPageType.VerifySignedFilesView &&
                     lastElement.Key != ViewPageType.PreviewCertificatesView &&
                     lastElement.Key != ViewPageType.DecryptionView &&
                     lastElement.Key != default(ViewPageType)) ||
                    AboutProgramViewModel != null)
                {
                    if (WpfMessageHelper.ShowQuestion(Resources.Warning, Resources.MSG50))
                    {
                        if (AboutProgramViewModel != null)
                        {
                            Application.Current.Dispatcher.Invoke(new System.Action(() => AboutProgramViewModel.CloseWindow()));
                            AboutProgramViewModel = null;
                        }
                        GoIntoCryptoView(TakeArgs(), _cryptoOperationType);
                    }
                }
                else if ((lastElement.Key == ViewPageType.EncryptionFilesView && _cryptoOperationType != "-e") ||
                         (lastElement.Key == ViewPageType.SigningFilesView && _cryptoOperationType != "-s"))
                {
                    if (WpfMessageHelper.ShowQuestion(Resources.Warning, Resources.MSG50))
                    {
                        GoIntoCryptoView(TakeArgs(), _cryptoOperationType);
                    }
                }
                else if ((lastElement.Key == ViewPageType.DecryptAndSignVerificationView && _cryptoOperationType != "-dv") ||
                         (lastElement.Key == ViewPageType.VerifySignedFilesView && _cryptoOperationType != "-dv") ||
                         (lastElement.Key == ViewPageType.DecryptionView && _cryptoOperationType != "-dv"))
                {
                    if (WpfMessageHelper.ShowQuestion(Resources.Warning, Resources.MSG50))
                    {
                        GoIntoCryptoView(TakeArgs(), _cryptoOperationType);
                    }
                }
                else
                {
                    // For the same kind of request, the paths already on the open decryption or
                    // verify page are added to the queue, so the new run covers the old and new
                    // files together.
                    if (lastElement.Value is DecryptionFilesViewModel)
                    {
                        lock (_args) _args.AddRange((from f in (lastElement.Value as DecryptionFilesViewModel).Files select f.Path).ToList());
                    }

                    if (lastElement.Value is VerifySignedFilesViewModel)
                    {
                        lock (_args) _args.AddRange((from f in (lastElement.Value as VerifySignedFilesViewModel).Files select f.Path).ToList());
                    }

                    GoIntoCryptoView(TakeArgs(), _cryptoOperationType);
                }
                // Window and handle work must run on the UI thread, so bringing the shell to the
                // front is marshalled through the dispatcher.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                var window = Window.GetWindow(Shell);
                                if (window != null)
                                {
                                    var interopHelper = new WindowInteropHelper(window);
                                    var hwnd = interopHelper.Handle;
                                    ForceWindowToForeground(hwnd);
                                }
                            }));
            }
        }

        /// <summary>
        /// Runs BringWindowToTop and then ShowWindow with SW_SHOW inside
        /// WindowHelper.AttachedThreadInputAction.
        /// </summary>
        public static void ForceWindowToForeground(IntPtr hwnd)
        {
            WindowHelper.AttachedThreadInputAction(() =>
            {
                WindowHelper.BringWindowToTop(hwnd);
                WindowHelper.ShowWindow(hwnd, SW_SHOW);
            });
        }

        /// <summary>
        /// The Win32 ShowWindow command value for SW_SHOW.
        /// </summary>
        public const uint SW_SHOW = 5;

        /// <summary>
        /// Copies and empties the queue in one locked step, so paths that arrive afterwards start a
        /// new batch.
        /// </summary>
        private List<string> TakeArgs()
        {
            lock (_args)
            {
                var taken = new List<string>(_args);
                _args.Clear();
                return taken;
            }
        }

        /// <summary>
        /// Resets the repository and stores a copy of the arguments under a new RepositoryKey, then
        /// empties the caller's list. Next it prunes the cache to the target page and opens that
        /// page. For "-rc" the switch itself is appended, so ["x.cer"] is stored as ["x.cer",
        /// "-rc"]. An unknown switch still resets the repository and stores the arguments, but
        /// opens no page.
        /// </summary>
        private void GoIntoCryptoView(ICollection<string> argumentsList, string cryptoOperationType)
        {
            ClearRepository();
            if (cryptoOperationType == "-rc")
            {
                argumentsList.Add(cryptoOperationType);
            }
            var repItem = _repository.AddRepositoryItem(new List<string>(argumentsList));
            RepositoryKey = repItem.RepositoryKey;
            argumentsList.Clear();
            switch (cryptoOperationType)
            {
                case "-e":
                    ClearViewsWithoutCurrent(ViewPageType.EncryptionFilesView);
                    Encryption();
                    break;

                case "-s":
                    ClearViewsWithoutCurrent(ViewPageType.SigningFilesView);
                    SignFiles();
                    break;

                case "-dv":
                    ClearViewsWithoutCurrent(ViewPageType.DecryptAndSignVerificationView);
                    DecriptionOrSignVerify();
                    break;

                case "-c":
                    ClearViewsWithoutCurrent(ViewPageType.PreviewCertificatesView);
                    PreviewCertificates();
                    break;

                case "-rc":
                    ClearViewsWithoutCurrent(ViewPageType.PreviewCertificatesView);
                    PreviewCertificates();
                    break;
            }
        }

        #region InitCryptoCore

        /// <summary>
        /// Reached from InitUpdate's background task, so the busy flags are set off the UI thread.
        /// The crypto core is created on a separate task, and EndInitCryptoCore is invoked on the
        /// dispatcher when it succeeds. Any failure is logged and shown, and the process exits with
        /// code 1.
        /// </summary>
        private void InitCryptoCore()
        {
            var task = new Task(() =>
            {
                try
                {
                    CryptoCore.Instance.Created();
                    Application.Current.Dispatcher.Invoke(new System.Action(EndInitCryptoCore));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    WpfMessageHelper.ShowError(Resources.Error, Resources.Error + @": " + ex.Message);
                    Environment.Exit(1);
                }
            });
            IsBusy = true;
            BusyContent = Resources.CtyptoLibraryInit;
            task.Start();
        }

        private void StartDownload()
        {
            BusyContent = Resources.UpdaterStartDownload;
        }

        #endregion

        #region InitUpdater

        /// <summary>
        /// Turns on the busy indicator and disables the context menu, then starts crypto-core
        /// creation. After a one-second pause it runs the updater on the same background task, so
        /// the update check overlaps crypto initialization.
        /// </summary>
        private void InitUpdate()
        {
            var task = new Task(() =>
            {
                try
                {
                    InitCryptoCore();
                    
                    //Start First check for updates
                    Thread.Sleep(1000);
                    Updater.Updater.RunUpdate();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    WpfMessageHelper.ShowError(Resources.Error, Resources.Error+": "+ex.Message);
                    Environment.Exit(1);
                }
            });
            IsBusy = true;
            BusyContent = Resources.UpdaterInit;
            IsContextMenuEnabled = false;

            task.Start();
        }

        /// <summary>
        /// User-triggered check. It runs the update when one exists; otherwise it reports that the
        /// software is current or that the server is unreachable. It then reuses EndInitCryptoCore
        /// to clear the busy state and rebuild the status bar, and any exception ends the process
        /// with code 1.
        /// </summary>
        public void CheckUpdates()
        {
            ActivateShell();
            var task = new Task(() =>
            {
                try
                {
                    var isExistsUpdates = Updater.Updater.IsExistsUpdates();
                    if (isExistsUpdates)
                    {
                        Updater.Updater.RunUpdate();
                    }
                    else if (Updater.Updater.IsUpdateServerAvailable())
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            WpfMessageHelper.ShowInformation(Resources.Information, Resources.MSG34);
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.UpdateConnectionLoose);
                        }));
                    }

                    Application.Current.Dispatcher.Invoke(new System.Action(EndInitCryptoCore));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    WpfMessageHelper.ShowError(Resources.Error, Resources.Error + "\r\n"+ex.Message);
                    Environment.Exit(1);
                }
            });
            IsBusy = true;
            BusyContent = Resources.UpdaterInit;
            IsContextMenuEnabled = false;

            task.Start();
        }

        #endregion

        /// <summary>
        /// Runs on the UI dispatcher. It clears the busy indicator and replaces the status bar with
        /// a new instance, which queries for updates only when the server is reachable. Re-reading
        /// IsTopMenuEnabled at the end may turn the context menu back off if a page is active.
        /// </summary>
        private void EndInitCryptoCore()
        {
            IsBusy = false;
            BusyContent = string.Empty;

            StatusBarViewModel = new StatusBarViewModel();
            //IsUpdatesAvailable
            if (Updater.Updater.IsUpdateServerAvailable())
            {
                StatusBarViewModel.IsUpdatesAvailable = Updater.Updater.IsExistsUpdates();
            }

            IsContextMenuEnabled = true;
            NotifyOfPropertyChange(() => IsTopMenuEnabled);
        }

        #endregion

        #region Events

        protected override void OnActivate()
        {
            DisplayName = Resources.ShellDisplayName;
            base.OnActivate();
        }

        /// <summary>
        /// The About dialog is kept in a field so OnTick can close it before handling a
        /// command-line request. ShowDialog blocks until the dialog closes.
        /// </summary>
        public void AboutProgram()
        {
            if (_windowManager == null) return;

            ActivateShell();
            AboutProgramViewModel = new AboutProgramViewModel();
            IsContextMenuEnabled = false;
            _windowManager.ShowDialog(AboutProgramViewModel);
        }

        public void GetHash()
        {
            GoIntoView<GetHashViewModel>(ViewPageType.GetHashView);
        }

        public void VarifySignFiles()
        {
            GoIntoView<VerifySignedFilesViewModel>(ViewPageType.VerifySignedFilesView);
        }

        public void ReadPrivateKey()
        {
            GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView);
        }

        /// <summary>
        /// Without a loaded key, the reading page opens first and is given ExportPrivateKeyView as
        /// its return target.
        /// </summary>
        public void ExportPrivateKey()
        {
            if (PrivateKey == null)
            {
                GoIntoView<ReadPrivateKeyViewModel>(ViewPageType.ReadPrivateKeyView, ViewPageType.ExportPrivateKeyView);
            }
            else
            {
                GoIntoView<ExportPrivateKeyViewModel>(ViewPageType.ExportPrivateKeyView);
            }
        }

        public void ChangePrivateKey()
        {
            GoIntoView<ChangePrivateKeyPasswordViewModel>(ViewPageType.ChangePrivatePasswordView);
        }

        public void DeletePrivateKey()
        {
            GoIntoView<DeletePrivateKeyPasswordViewModel>(ViewPageType.DeletePrivatePasswordView);
        }

        public void DecriptionOrSignVerify()
        {
            GoIntoView<DecryptAndSignVerificationViewModel>(ViewPageType.DecryptAndSignVerificationView);
        }

        public void DecryptionFiles()
        {
            GoIntoView<DecryptionFilesViewModel>(ViewPageType.DecryptionView);
        }

        /// <summary>
        /// Always builds a new, non-KeepAlive encryption page, whereas Encryption below reuses a
        /// cached one.
        /// </summary>
        public void EncryptionFiles()
        {
            GoIntoView<EncryptionFilesViewModel>(ViewPageType.EncryptionFilesView, false);
        }

        public void Encryption()
        {
            GoIntoView<EncryptionFilesViewModel>(ViewPageType.EncryptionFilesView);
        }

        public void ExportCertificate()
        {
            GoIntoView<PreviewCertificatesViewModel>(ViewPageType.PreviewCertificatesView);
        }

        /// <summary>
        /// Stores the ImportCerts command under RepositoryKey before opening the certificate
        /// preview. ExportCertificate opens the same page without changing the key.
        /// </summary>
        public void ImportCertificate()
        {
            var certModelRep = _repository.AddRepositoryItem(StartUpCommand.ImportCerts);
            RepositoryKey = certModelRep.RepositoryKey;

            GoIntoView<PreviewCertificatesViewModel>(ViewPageType.PreviewCertificatesView);
        }

        public void SignFiles()
        {
            GoIntoView<SigningFilesViewModel>(ViewPageType.SigningFilesView);
        }

        public void GenerateKey()
        {
            GoIntoView<GenKeyViewModel>(ViewPageType.GenKeyView);
        }

        public void ShowSettings()
        {
            ActivateShell();
            GoIntoView<ConfigurationMainViewModel>(ViewPageType.ConfigurationMainView);
        }

        public void ShowLicense()
        {
            LicenseProxyVisual licenseProxy = new LicenseProxyVisual();
            licenseProxy.GetLicenseForm().ShowDialog();
        }

        /// <summary>
        /// Process.Start on the .chm path relies on the shell's file association. A missing file or
        /// a missing handler is shown as an error message instead of crashing.
        /// </summary>
        public void OpenHelp()
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string helpFile = Path.Combine(baseDir, "BrisaNex_UG.chm");
                Process.Start(helpFile);
            }
            catch (Exception ex)
            {
                WpfMessageHelper.ShowError(Resources.Error, ex.Message);
            }
        }

        /// <summary>
        /// Order matters: the window is prepared for shutdown first, then the ActiveItem watcher is
        /// detached, and the application ends last.
        /// </summary>
        public void CloseApplication()
        {
            Shell.PrepareForShutdown();
            Dispose();
            Application.Current.Shutdown();
        }

        public void ShowApplication()
        {
            Shell.Show();
            Shell.WindowState = WindowState.Normal;
        }

        private void OnShellViewModelPropertyChanged
            (object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActiveItem":
                    NotifyOfPropertyChange(() => IsTopMenuEnabled);
                    break;
            }
        }

        public void PreviewCertificates()
        {
            GoIntoView<PreviewCertificatesViewModel>(ViewPageType.PreviewCertificatesView);
        }

        #endregion

        #region GoIntoView Functions

        /// <summary>
        /// Reaching the key-generation result closes and discards the three wizard pages, so the
        /// next GenerateKey starts with new pages.
        /// </summary>
        private void CheckGenKeyResult(ViewPageType view)
        {
            if (view == ViewPageType.GenKeyResultView)
            {
                if (_viewModelsCollection.ContainsKey(ViewPageType.GenKeyPrivateKeyParamsView))
                {
                    DeactivateItem(_viewModelsCollection[ViewPageType.GenKeyPrivateKeyParamsView], true);
                    _viewModelsCollection.Remove(ViewPageType.GenKeyPrivateKeyParamsView);
                }

                if (_viewModelsCollection.ContainsKey(ViewPageType.GenKeyCertParamsView))
                {
                    DeactivateItem(_viewModelsCollection[ViewPageType.GenKeyCertParamsView], true);
                    _viewModelsCollection.Remove(ViewPageType.GenKeyCertParamsView);
                }

                if (_viewModelsCollection.ContainsKey(ViewPageType.GenKeyView))
                {
                    DeactivateItem(_viewModelsCollection[ViewPageType.GenKeyView], true);
                    _viewModelsCollection.Remove(ViewPageType.GenKeyView);
                }
            }
        }

        /// <summary>
        /// Creates the page only when it is not cached. The non-closing deactivate followed by
        /// ActivateItem makes an already active page go through deactivation and activation again,
        /// while any other page is simply swapped in.
        /// </summary>
        private void GoIntoView<T>(ViewPageType view) where T : ViewModelBase, new()
        {
            if (!_viewModelsCollection.ContainsKey(view))
            {
                var viewModelBase = new T();
                _viewModelsCollection.Add(view, viewModelBase);
            }

            CheckGenKeyResult(view);
            DeactivateItem(_viewModelsCollection[view], false);
            ActivateItem(_viewModelsCollection[view]);
        }

        /// <summary>
        /// The second argument becomes the new page's ReceiverView, which is its return target. A
        /// page already in the cache keeps its old target.
        /// </summary>
        private void GoIntoView<T>(ViewPageType view, ViewPageType senderView) where T : ViewModelBase, new()
        {
            if (!_viewModelsCollection.ContainsKey(view))
            {
                var viewModelBase = new T
                {
                    ReceiverView = senderView
                };
                _viewModelsCollection.Add(view, viewModelBase);
            }

            CheckGenKeyResult(view);
            DeactivateItem(_viewModelsCollection[view], false);
            ActivateItem(_viewModelsCollection[view]);
        }

        /// <summary>
        /// keepAlive=false drops any cached page first, so a new instance is always built with
        /// KeepAlive off and Handle will discard it when it navigates away. keepAlive=true reuses a
        /// cached page if there is one.
        /// </summary>
        private void GoIntoView<T>(ViewPageType view, bool keepAlive) where T : ViewModelBase, new()
        {
            if (!keepAlive)
            {
                if (_viewModelsCollection.ContainsKey(view))
                {
                    _viewModelsCollection.Remove(view);
                }
            }

            if (!_viewModelsCollection.ContainsKey(view))
            {
                var viewModelBase = new T
                {
                    KeepAlive = keepAlive
                };
                _viewModelsCollection.Add(view, viewModelBase);
            }

            CheckGenKeyResult(view);
            DeactivateItem(_viewModelsCollection[view], false);
            ActivateItem(_viewModelsCollection[view]);
        }

        #endregion
    }
}
