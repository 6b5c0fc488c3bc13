/*
 * Saves the private key held in ShellViewModel.PrivateKey under a new password, either as a key
 * file at a path the user picks or on a key medium through CryptoCore. Unlike the password change,
 * the work runs on the UI thread and closes the page on success.
 */
using System.IO;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using Microsoft.Win32;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// Writes the private key read in this session (ShellViewModel.PrivateKey) under a password:
    /// to a key file the user names, or onto a key medium.
    /// </summary>
    public class ExportPrivateKeyViewModel : PrivateKeyViewModelBase
    {
        public ExportPrivateKeyViewModel()
        {
            SenderView = ViewPageType.ExportPrivateKeyView;
            ReceiverView = ViewPageType.NavigationPanelView;
            IsLoadFileSystem = true;
            WithPkcs11 = true;
            Pkcs11Stub = true;
            LoadDevices();
            CurrentDevice = PrivateKeyModel.FileSystem;
        }

        public string PrivateKeyPasswordConfirm { get; set; }

        public void ChooseExportFile()
        {
            // The dialog suggests Key-6.dat; the chosen path goes to KeyFilePath, and a cancelled
            // dialog leaves it as it was.
            var dialog = new SaveFileDialog { FileName = "Key-6.dat" };
            if (dialog.ShowDialog() == true)
                KeyFilePath = dialog.FileName;
        }

        protected override void OperateWithPrivateKey()
        {
            var device = CurrentDevice as Device;
            var key = ShellViewModel.PrivateKey;
            // No device, no key read in this session, or no file path for the local drive all give
            // the same drive error.
            if (device == null || key == null || (IsLocalDrive && string.IsNullOrWhiteSpace(KeyFilePath)))
            {
                ErrorMessage = Resources.NoSelectDiskDrive;
                return;
            }
            if (string.IsNullOrEmpty(PrivateKeyPassword) || PrivateKeyPassword != PrivateKeyPasswordConfirm)
            {
                // An empty password is reported first; a non-empty one that differs from its
                // confirmation gives the mismatch message.
                ErrorMessage = string.IsNullOrEmpty(PrivateKeyPassword) ? Resources.MSG1 : Resources.MSG51;
                return;
            }

            string errKey, errMessage;
            if (IsLocalDrive)
            {
                var result = CryptoCore.Instance.ExportPrivateKey(key, PrivateKeyPassword);
                // The file is written only when the export gave bytes; otherwise the error key
                // explains why.
                if (result.Value != null)
                    File.WriteAllBytes(KeyFilePath, result.Value);
                errKey = result.ErrKey;
                errMessage = result.ErrMessage;
            }
            else
            {
                var result = CryptoCore.Instance.WritePrivateKey(key, device.DeviceTypeId, device.DeviceId, LoginPassword, PrivateKeyPassword);
                errKey = result.ErrKey;
                errMessage = result.ErrMessage;
            }
            if (string.IsNullOrEmpty(errKey))
                Close();
            else
                ErrorMessage = ErrorText(errKey, errMessage, "WritePrivateKey");
        }
    }
}
