/*
 * Changes the password of a private key held in a key file or on a key medium.
 * OperateWithPrivateKey checks the inputs on the UI thread, copies them into locals and runs the
 * CryptoCore work on a task. The result comes back on the UI thread, which closes the page on
 * success or shows the error text.
 */
using System.IO;
using System.Threading.Tasks;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using Caliburn.Micro;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// Gives the private key of a key file or a key medium a new password; the key file is
    /// written again under the new one.
    /// </summary>
    public class ChangePrivateKeyPasswordViewModel : PrivateKeyViewModelBase
    {
        public ChangePrivateKeyPasswordViewModel()
        {
            SenderView = ViewPageType.ChangePrivatePasswordView;
            ReceiverView = ViewPageType.NavigationPanelView;
            IsLoadFileSystem = true;
            WithPkcs11 = true;
            // The devices are loaded before CurrentDevice is set, and the page starts on the
            // file-system choice.
            LoadDevices();
            CurrentDevice = PrivateKeyModel.FileSystem;
        }

        public string NewPassword { get; set; }

        public string NewPasswordConfirm { get; set; }

        protected override void OperateWithPrivateKey()
        {
            var device = CurrentDevice as Device;
            // A missing device, or a key file that does not exist when the local drive is chosen,
            // is rejected before any password check.
            if (device == null || (IsLocalDrive && !File.Exists(KeyFilePath)))
                ErrorMessage = Resources.MSG2;
            else if (string.IsNullOrEmpty(PrivateKeyPassword) || string.IsNullOrEmpty(NewPassword))
                ErrorMessage = Resources.MSG1;
            else if (NewPassword != NewPasswordConfirm)
                ErrorMessage = Resources.MSG51;
            else
            {
                // The bound values are copied into locals so the task works on the values of this
                // click, even if the fields change while it runs.
                var path = KeyFilePath;
                var password = PrivateKeyPassword;
                var newPassword = NewPassword;
                var login = LoginPassword;
                var isLocalDrive = IsLocalDrive;
                IsBusy = true;
                ErrorMessage = null;
                Task.Run(() =>
                {
                    string errKey, errMessage;
                    if (isLocalDrive)
                    {
                        var key = CryptoCore.Instance.ReadPrivateKey(File.ReadAllBytes(path), password);
                        // The key is re-exported only after a successful read, and the file is
                        // overwritten only when the export gave bytes, so a failed step leaves the
                        // old key file in place.
                        var file = key.Value == null ? null : CryptoCore.Instance.ExportPrivateKey(key.Value, newPassword);
                        if (file != null && file.Value != null)
                            File.WriteAllBytes(path, file.Value);
                        // When the export was never tried, the read's error is reported; otherwise
                        // the export's.
                        errKey = file == null ? key.ErrKey : file.ErrKey;
                        errMessage = file == null ? key.ErrMessage : file.ErrMessage;
                    }
                    else
                    {
                        var result = CryptoCore.Instance.ChangePrivateKeyPassword(device.DeviceTypeId, device.DeviceId, login, password, newPassword);
                        errKey = result.ErrKey;
                        errMessage = result.ErrMessage;
                    }
                    // The outcome is applied on the UI thread, since IsBusy and ErrorMessage are
                    // bound to the view.
                    Execute.OnUIThread(() =>
                    {
                        IsBusy = false;
                        if (string.IsNullOrEmpty(errKey))
                            Close();
                        else
                            ErrorMessage = ErrorText(errKey, errMessage, "ReadPrivateKey");
                    });
                });
            }
        }

        protected override void ClearObjects()
        {
            base.ClearObjects();
            // Both new-password fields are cleared along with the fields the base class clears.
            NewPassword = NewPasswordConfirm = null;
        }
    }
}
