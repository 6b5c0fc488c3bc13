/*
 * Collects where a newly generated private key will be kept and the password that protects it, as
 * one page of a multi-step key-generation sequence. The user picks either a local folder (Catalog,
 * chosen through a folder dialog) or a device from the list that LoadDevices fills, and types the
 * password twice. ExecuteNextCommand first runs CheckCorrectInputData. It then runs
 * SaveDataToRepos, which writes the choices into the PrivateKeyParams of the shared GenKeyInfo
 * repository item. Only if both succeed does it publish itself with ReceiverView set to the result
 * page. The back and close commands publish the same way, with other target pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BrisaNex.Infrastructure.VistaFolderBrowserDialog;
using BrisaNex.Models.Common;
using BrisaNex.Models.GeneratingKey;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using BrisaNex.ViewModels.Base;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Properties;

namespace BrisaNex.ViewModels.GeneratingKey
{
    public class GenKeyPrivateKeyParamsViewModel : PrivateKeyViewModelBase
    {
        #region Свойства

        /// <summary>
        /// Second entry of the password; CheckCorrectInputData requires it to equal
        /// PrivateKeyPassword exactly.
        /// </summary>
        private string _privateKeyPasswordConfirm;
        private bool _isLocalDrive;
        /// <summary>
        /// Starts at the user's documents folder (Environment.SpecialFolder.Personal) and changes
        /// only when the folder dialog returns true.
        /// </summary>
        private string _catalog = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private int _deviceId = 0;

        #endregion
        #region Конструктор

        public GenKeyPrivateKeyParamsViewModel()
        {
            // These base-class flags are set before the first LoadDevices call below;
            // ExecuteRefreshCommand later repeats only the LoadDevices call.
            IsLoadFileSystem = true;
            WithPkcs11 = true;
            Pkcs11Stub = true;
            OnlyPkcs11 = false;
            LoadDevices();
        }
        #endregion

        #region Методы
        /// <summary>
        /// Подтверждение пароля
        /// </summary>
        public string PrivateKeyPasswordConfirm
        {
            get { return _privateKeyPasswordConfirm; }
            set
            {
                // Null is stored as an empty string, so the null assigned in ClearObjects leaves
                // the confirmation as "" rather than null.
                _privateKeyPasswordConfirm = value ?? String.Empty;
                NotifyOfPropertyChange(() => PrivateKeyPasswordConfirm);
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // KeepAlive stays true while moving forward or back through the pages; only
            // ExecuteCloseCommand sets it to false.
            KeepAlive = true;
            SenderView = ViewPageType.GenKeyPrivateKeyParamsView;
            ReceiverView = ViewPageType.NavigationPanelView;
        }

        /// <summary>
        /// Закрытие формы
        /// </summary>
        public override void ExecuteCloseCommand()
        {
            // Closing targets the navigation panel with KeepAlive false; when no event aggregator
            // is set, nothing is published and the page stays where it is.
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }
        /// <summary>
        /// возврашение к предыдущей вьюшке
        /// </summary>
        public void ExecuteBackCommand()
        {
            KeepAlive = true;
            // Back targets the certificate-parameters page and keeps KeepAlive true, as forward
            // navigation does.
            ReceiverView = ViewPageType.GenKeyCertParamsView;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }

        public override void DeactivateItem(Caliburn.Micro.IScreen item, bool close)
        {
            base.DeactivateItem(item, close);
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        protected override void OperateWithPrivateKey()
        {
            // Here handling the private key only means moving on; all checks and saving happen in
            // ExecuteNextCommand.
            ExecuteNextCommand();
        }

        protected override void ClearObjects()
        {
            base.ClearObjects();
            // Both passwords are cleared after the base cleanup; the confirmation becomes ""
            // through its setter.
            PrivateKeyPasswordConfirm = null;
            PrivateKeyPassword = null;
        }

        public void ExecuteRefreshCommand()
        {
            LoadDevices();
        }

        /// <summary>
        /// показать диалоговое окно с выбором папки в проводнике, все окно сам делает
        /// </summary>
        public void OpenFolderExplorer()
        {
            var dlg = new VistaFolderBrowserDialog
            {
                UseDescriptionForTitle = true,
                ShowNewFolderButton = true,
                Description = Resources.Open
            };
            // The dialog is owned by the application's main window; Catalog changes only when
            // ShowDialog returns true, so cancelling or closing the dialog keeps the previous
            // folder.
            var result = dlg.ShowDialog(Application.Current.MainWindow);
            if (result == true)
                Catalog = dlg.SelectedPath;
        }

        /// <summary>
        /// Returns false only when an exception is caught, after logging it and showing an error. A
        /// KeyNotFoundException shows the DataLeakage text, and any other exception shows its own
        /// message. If the repository item is absent, nothing is stored and true is still returned.
        /// </summary>
        private bool SaveDataToRepos()
        {
            bool result = true;
            try
            {
                var repositoryItem = Repository.GetRepositoryItem<GenKeyInfo>(ShellViewModel.RepositoryKey);
                if (repositoryItem != null)
                {
                    // Reusing an existing PrivateKeyParams keeps any values already in it, such as
                    // device fields left from an earlier visit when the local-folder branch is
                    // taken now.
                    PrivateKeyParams pkParams = repositoryItem.Value.PrivateKeyParams ?? new PrivateKeyParams();
                    pkParams.LoginPassword = LoginPassword;
                    pkParams.Password = PrivateKeyPassword;
                    pkParams.IsLocalDrive = IsLocalDrive;
                    // Local storage records only the folder. Device storage copies the device's
                    // id, type id, name and PKCS#11 flag, but only when CurrentDevice is a Device;
                    // otherwise those fields keep what they held.
                    if (IsLocalDrive)
                        pkParams.Path = Catalog;
                    else
                    {
                        var device = CurrentDevice as Device;
                        if (device != null)
                        {
                            pkParams.DeviceId = device.DeviceId;
                            pkParams.DeviceTypeId = device.DeviceTypeId;
                            pkParams.DeviceName = device.DeviceName;
                            pkParams.IsPkcs11 = device.IsPkcs11;
                        }
                    }
                    repositoryItem.Value.PrivateKeyParams = pkParams;
                }
            }
            catch (KeyNotFoundException e)
            {
                result = false;
                Logger.Error(e);
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.DataLeakage);
            }
            catch (Exception e)
            {
                result = false;
                Logger.Error(e);
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + e.Message);
            }
            return result;
        }

        /// <summary>
        /// следующая вьюха
        /// </summary>
        public void ExecuteNextCommand()
        {
            //сперва проверить правильность данных
            var result = CheckCorrectInputData();
            // Validation and saving both show their own error messages, so a failure here just
            // stops without navigating.
            if (!result)
                return;

            //сохранить введноые данные
            if (!SaveDataToRepos())
                return;
            // Reached only after both steps succeed; publishing this instance with ReceiverView
            // set to GenKeyResultView requests the result page.
            KeepAlive = true;
            ReceiverView = ViewPageType.GenKeyResultView;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }
        /// <summary>
        /// Проверка корректности введеных данных
        /// </summary>
        private bool CheckCorrectInputData()
        {
            // Checks run in order and only the first failure is reported. A device must be
            // selected even when the local folder is chosen, the password must not be blank, and
            // the confirmation must match. For device storage, a device whose name is a rooted
            // path must also be a ready drive.
            bool result = true;
            if (CurrentDevice == null)
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.NoSelectDiskDrive);
                result = false;
            }
            else if (string.IsNullOrWhiteSpace(PrivateKeyPassword))
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.NeedWritePass);
                result = false;
            }
            else if (PrivateKeyPassword != PrivateKeyPasswordConfirm)
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.MSG51);
                result = false;
            }
            else if (!IsLocalDrive)
            {
                var device = CurrentDevice as Device;
                // Only device names that are rooted paths, such as "E:\", are matched against
                // drives; any other name skips the readiness check.
                if ((device != null) && !string.IsNullOrEmpty(device.DeviceName) && Path.IsPathRooted(device.DeviceName))
                {
                    foreach (var drive in DriveInfo.GetDrives())
                    {
                        // ToUpper makes the match case-insensitive: a device named "e:\" matches
                        // the drive root "E:\". If that drive is not ready, the error names the
                        // device and its type description.
                        if (drive.RootDirectory.ToString().ToUpper() == device.DeviceName.ToUpper() && !drive.IsReady)
                        {
                            WpfMessageHelper.ShowError(Resources.Error, string.Format(Resources.NeedReadablyDrive, device.DeviceName, device.DeviceTypeDescription));
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Хранить ключ на локальном диске
        /// </summary>
        public override bool IsLocalDrive
        {
            get { return _isLocalDrive; }
            set
            {
                // Equal values return early so no change notification is raised; Catalog and
                // DeviceId follow the same pattern.
                if (value == _isLocalDrive) return;
                _isLocalDrive = value;
                NotifyOfPropertyChange(() => IsLocalDrive);
            }
        }
        /// <summary>
        /// папка для сохранения
        /// </summary>
        public string Catalog
        {
            get { return _catalog; }
            set
            {
                if (value == _catalog) return;
                _catalog = value;
                NotifyOfPropertyChange(() => Catalog);
            }
        }
        /// <summary>
        /// ид диска
        /// </summary>
        public int DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (value == _deviceId) return;
                _deviceId = value;
                NotifyOfPropertyChange(() => DeviceId);
            }
        }

        #endregion
    }
}
