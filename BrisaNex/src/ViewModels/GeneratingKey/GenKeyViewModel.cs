#region using

using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Models.GeneratingKey;
using BrisaNex.Properties;
using BrisaNex.Repository;
using BrisaNex.ViewModels.Base;
using Caliburn.Micro;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Infrastructure;

#endregion

namespace BrisaNex.ViewModels.GeneratingKey
{
    /// <summary>
    /// Wizard step that collects key-generation settings and stores them in the repository entry
    /// keyed by ShellViewModel.RepositoryKey, then sends the shell on to the certificate-parameters
    /// step.
    /// </summary>
    public class GenKeyViewModel : ViewModelBase
    {
        #region Свойства
        private Algorithm _selectedAlgorithm;
        private bool _needEncCert = true;
        /// <summary>
        /// Defaults must be members of SignBitAmounts and EncBitAmounts, otherwise the combo boxes
        /// start with no visible selection.
        /// </summary>
        private BitAmount _selectedSignBitAmount = BitAmount.bits257;
        private BitAmount _selectedEncBitAmount = BitAmount.bits431;
        /// <summary>
        /// Starts at the user's documents folder so the wizard always has a usable default output
        /// path.
        /// </summary>
        private string _catalog = Environment.GetFolderPath(Environment.SpecialFolder.Personal);


        public GenKeyViewModel()
        {
            SenderView = ViewPageType.GenKeyView;
            // KeepAlive false on creation; ExecuteNextCommand sets it true so the shell keeps this
            // screen when moving forward.
            KeepAlive = false;
        }

        /// <summary>
        /// Список алгоритмов
        /// </summary>
        /// 
        public ObservableCollection<Algorithm> Algorithms
        {
            // A new collection is built on every read, so a binding that reads it twice gets two
            // distinct instances with equal contents.
            get { return new ObservableCollection<Algorithm> { Algorithm.DSTU41452002 }; }
        }
        /// <summary>
        /// Выбранный алгоритм
        /// </summary>
        /// 
        public Algorithm SelectedAlgorithm
        {
            get
            {
                return _selectedAlgorithm;
            }
            set
            {
                // Equality guard stops re-raising PropertyChanged when a binding writes back the
                // same value.
                if (_selectedAlgorithm == value)
                    return;
                _selectedAlgorithm = value;
                NotifyOfPropertyChange(() => SelectedAlgorithm);
            }
        }
        /// <summary>
        /// Нужен ли сертификат на шифрование?
        /// </summary>
        /// 
        public bool NeedEncCert
        {
            get
            {
                return _needEncCert;
            }
            set
            {
                if (value == _needEncCert)
                    return;
                _needEncCert = value;
                NotifyOfPropertyChange(() => NeedEncCert);
            }
        }

        /// <summary>
        /// Список разрядностей для интегрированного сертификата / для сертификата на подпись.
        /// </summary>
        /// 
        public ObservableCollection<BitAmount> SignBitAmounts
        {
            get { return new ObservableCollection<BitAmount> { BitAmount.bits167, BitAmount.bits193, BitAmount.bits257, BitAmount.bits431 }; }
        }
        /// <summary>
        /// Выбранная разрядность ключей алгоритма подписи (в бит)
        /// </summary>
        /// 
        public BitAmount SelectedSignBitAmount
        {
            get
            {
                return _selectedSignBitAmount;
            }
            set
            {
                if (_selectedSignBitAmount == value)
                    return;
                _selectedSignBitAmount = value;
                NotifyOfPropertyChange(() => SelectedSignBitAmount);
            }
        }

        /// <summary>
        /// Список разрядностей для интегрированного сертификата / для сертификата на шифрование
        /// </summary>
        /// 
        public ObservableCollection<BitAmount> EncBitAmounts
        {
            get { return new ObservableCollection<BitAmount> { BitAmount.bits167, BitAmount.bits193, BitAmount.bits257, BitAmount.bits431 }; }
        }
        /// <summary>
        /// Выбранная разрядность ключей алгоритма шифрования (в бит)
        /// </summary>
        /// 
        public BitAmount SelectedEncBitAmount
        {
            get
            {
                return _selectedEncBitAmount;
            }
            set
            {
                if (_selectedEncBitAmount == value)
                    return;
                _selectedEncBitAmount = value;
                NotifyOfPropertyChange(() => SelectedEncBitAmount);
            }
        }

        /// <summary>
        /// Папка, куда записываются ключи
        /// </summary>
        /// 
        public string Catalog
        {
            get
            {
                return _catalog;
            }
            set
            {
                if (value == _catalog)
                    return;
                _catalog = value;
                NotifyOfPropertyChange(() => Catalog);
            }
        }

        #endregion
        #region Команды

        /// <summary>
        /// Команда выбора папки
        /// </summary>
        /// 
        public void OpenFolderExplorer()
        {
            Infrastructure.VistaFolderBrowserDialog.VistaFolderBrowserDialog dialog = new Infrastructure.VistaFolderBrowserDialog.VistaFolderBrowserDialog
            {
                UseDescriptionForTitle = true,
                ShowNewFolderButton = true,
                Description = Resources.Open
            };
            // ShowDialog returns bool?, so the comparison with true also treats a null result as a
            // cancel and leaves Catalog unchanged.
            if (dialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                Catalog = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Закрытие окна ввода данных для генерации ключей
        /// </summary>

        public void ExecuteCloseCommand()
        {
            // Publishing this view model is how the shell learns to switch to ReceiverView;
            // without the publish the screen stays put.
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }
        /// <summary>
        /// Сохранение данных в репозиторий и переход к следующему этапу
        /// </summary>
        /// 

        private bool SaveDataToRepos()
        {
            try
            {
                // A blank key or a key whose entry is gone both lead to a fresh entry and a new
                // RepositoryKey.
                if (string.IsNullOrWhiteSpace(ShellViewModel.RepositoryKey) || Repository.GetRepositoryItem<GenKeyInfo>(ShellViewModel.RepositoryKey) == null)
                {
                    var genInfo = new GenKeyInfo(SelectedAlgorithm,
                                                 NeedEncCert,
                                                 SelectedSignBitAmount,
                                                 SelectedEncBitAmount, Catalog);
                    IRepositoryItem<GenKeyInfo> item;
                    item = Repository.AddRepositoryItem(genInfo);
                    ShellViewModel.RepositoryKey = item.RepositoryKey;
                }
                else
                {
                    // Edits the stored object directly; no write-back call follows, so the
                    // repository must return the live instance for these edits to stick.
                    GenKeyInfo info = Repository.GetRepositoryItem<GenKeyInfo>(ShellViewModel.RepositoryKey).Value;
                    info.Algorithm = SelectedAlgorithm;
                    info.NeedEncCert = NeedEncCert;
                    info.SignBitAmount = SelectedSignBitAmount;
                    info.EncBitAmount = SelectedEncBitAmount;
                    info.Catalog = Catalog;
                }

            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                Logger.Error(ex);
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.DataLeakage);
                ExecuteCloseCommand();
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + ex.Message);
                ExecuteCloseCommand();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверка пути для записи ключей
        /// </summary>
        /// <returns></returns>
        /// 
        private bool CheckCatalog()
        {
            bool check = true;
            try
            {
                //Если пользователем был введен не абсолютный путь, то составляем абсолютный путь
                if (!string.IsNullOrWhiteSpace(Catalog))
                {

                    // A leading backslash is rooted on the current drive, so it is appended to the
                    // documents path by concatenation, e.g. "\keys" becomes "...\Documents\keys".
                    // Path.Combine would keep only "\keys". A UNC path (\\server\share) stays as it is.
                    if (Catalog.StartsWith("\\") && !Catalog.StartsWith("\\\\"))
                    {
                        Catalog = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Catalog;
                    }
                    else if (!Path.IsPathRooted(Catalog))
                    {
                        // A relative name such as "keys" becomes "...\Documents\keys".
                        Catalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Catalog);
                    }


                    //Если такой директории не существует - создаем ее
                    if (!Directory.Exists(Catalog))
                    {
                        // CreateDirectory also makes missing parent folders, so nested relative
                        // paths work in one step.
                        Directory.CreateDirectory(Catalog);
                    }
                }
                else
                {
                    Logger.Error(new Exception(Resources.NotChooseCatalog));
                    check = false;
                    WpfMessageHelper.ShowError(Resources.Error, Resources.NotChooseCatalog);
                }
                
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                check = false;
                // Matched against the message text, so the special UNC hint appears only when the
                // framework's message contains "UNC".
                if (ex.Message.Contains("UNC"))
                {
                    WpfMessageHelper.ShowError(Resources.Error, Resources.MSG15 + Resources.InvalidPathUNC);
                }
                else
                {
                    WpfMessageHelper.ShowError(Resources.Error, Resources.MSG15 + ex.Message);
                }
            }
            return check;
        }

        /// <summary>
        /// Переход к вводу данных сертификата
        /// </summary>
        /// 
        public void ExecuteNextCommand()
        {
            // Folder checks run before saving, so an invalid path never reaches the repository.
            if (CheckCatalog())
            {
                // SaveDataToRepos calls ExecuteCloseCommand on failure, and the move to the next
                // view is not published then.
                if (!SaveDataToRepos())
                    return;
                ReceiverView = ViewPageType.GenKeyCertParamsView;
                KeepAlive = true;
                if (EventAggregator != null)
                    EventAggregator.Publish(this);
            }
        }
        #endregion
        #region Прочее
        /// <summary>
        /// When a particular screen is closed (in whole or in part).
        /// </summary>
        /// <param name="close">Inidicates whether or not this instance is being closed.</param>
        /// <param name="item">ViewModel</param>
        /// 
        public override void DeactivateItem(IScreen item, bool close)
        {
            base.DeactivateItem(item, close);
            // Forces a full collection each time a screen is deactivated.
            GC.SuppressFinalize(this);
            GC.Collect();
        }
        #endregion
    }
}
