using System.IO;
using System.Threading.Tasks;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using Caliburn.Micro;
using PelleNia;

namespace BrisaNex.ViewModels
{
    /// <summary>
    /// Reads the private key from a key file or a key medium with its password into
    /// ShellViewModel.PrivateKey (and its certificate into Certificate), then hands on to its
    /// receiver: the page that needed the key, or from the menu the check of the key's
    /// certificate. A failure is shown in ErrorMessage.
    /// </summary>
    public class ReadPrivateKeyViewModel : PrivateKeyViewModelBase
    {
        public ReadPrivateKeyViewModel()
        {
            SenderView = ViewPageType.ReadPrivateKeyView;
            IsLoadFileSystem = true;
            WithPkcs11 = true;
            LoadDevices();
            CurrentDevice = PrivateKeyModel.FileSystem;
        }

        protected override void OperateWithPrivateKey()
        {
            var device = CurrentDevice as Device;
            if (device == null || (IsLocalDrive && !File.Exists(KeyFilePath)))
            {
                ErrorMessage = Resources.MSG2;
                return;
            }
            if (string.IsNullOrEmpty(PrivateKeyPassword))
            {
                ErrorMessage = Resources.MSG1;
                return;
            }

            var path = KeyFilePath;
            var password = PrivateKeyPassword;
            var login = LoginPassword;
            var isLocalDrive = IsLocalDrive;
            IsBusy = true;
            ErrorMessage = null;
            Task.Run(() =>
            {
                var result = isLocalDrive
                    ? CryptoCore.Instance.ReadPrivateKey(File.ReadAllBytes(path), password)
                    : CryptoCore.Instance.ReadPrivateKeyFromDevice(device.DeviceTypeId, device.DeviceId, login, password);
                Execute.OnUIThread(() =>
                {
                    if (!string.IsNullOrEmpty(result.ErrKey))
                        ErrorMessage = ErrorText(result.ErrKey, result.ErrMessage, "ReadPrivateKey");
                    else
                    {
                        ShellViewModel.PrivateKey = result.Value;
                        ShellViewModel.Certificate = result.Value.SignCertificate;
                        if (ReceiverView == ViewPageType.Default)
                            ReceiverView = ShellViewModel.Certificate == null ? ViewPageType.NavigationPanelView : ViewPageType.VerifyCertificateView;
                        Close();
                    }
                    // Busy until the outcome is shown: a caller waiting on IsBusy sees the whole of it.
                    IsBusy = false;
                });
            });
        }

        /// <summary>
        /// Without a key the job that needed it is not done.
        /// </summary>
        public override void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            Close();
        }
    }
}
