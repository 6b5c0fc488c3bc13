using BrisaNex.Models.Common;
using Microsoft.Win32;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.Base
{
    /// <summary>
    /// A page that works with a private key on a chosen place: the file system or a key medium.
    /// The settings, set before LoadDevices, say which places are offered; ExecuteOkCommand runs
    /// the page's operation.
    /// </summary>
    public abstract class PrivateKeyViewModelBase : ViewModelBase
    {
        private object _currentDevice;
        private string _privateKeyPassword;
        private string _loginPassword;
        private bool _isBusy;
        private bool _isLocalDrive;
        private string _keyFilePath;
        private string _errorMessage;

        protected PrivateKeyViewModelBase()
        {
            Model = new PrivateKeyModel();
            Devices = new BindableCollection<object>();
        }

        /// <summary>
        /// The file system (a key file in a folder) is offered.
        /// </summary>
        public bool IsLoadFileSystem { get; set; }

        /// <summary>
        /// Key media (PKCS#11 tokens) are offered.
        /// </summary>
        public bool WithPkcs11 { get; set; }

        /// <summary>
        /// Key media without a key are offered too (to write one); otherwise only those that hold
        /// a key.
        /// </summary>
        public bool Pkcs11Stub { get; set; }

        /// <summary>
        /// Only key media are offered, not the file system.
        /// </summary>
        public bool OnlyPkcs11 { get; set; }

        public PrivateKeyModel Model { get; private set; }

        /// <summary>
        /// The places offered: PrivateKeyModel.FileSystem and the Device of each key medium.
        /// </summary>
        public BindableCollection<object> Devices { get; private set; }

        /// <summary>
        /// The chosen place; choosing the file system sets IsLocalDrive.
        /// </summary>
        public object CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                _currentDevice = value;
                NotifyOfPropertyChange(() => CurrentDevice);
                IsLocalDrive = value == PrivateKeyModel.FileSystem;
            }
        }

        public string PrivateKeyPassword
        {
            get { return _privateKeyPassword; }
            set
            {
                _privateKeyPassword = value;
                NotifyOfPropertyChange(() => PrivateKeyPassword);
            }
        }

        /// <summary>
        /// The PIN that opens a PKCS#11 token.
        /// </summary>
        public string LoginPassword
        {
            get { return _loginPassword; }
            set
            {
                _loginPassword = value;
                NotifyOfPropertyChange(() => LoginPassword);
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

        /// <summary>
        /// The key goes to (or comes from) the file system rather than a key medium.
        /// </summary>
        public virtual bool IsLocalDrive
        {
            get { return _isLocalDrive; }
            set
            {
                _isLocalDrive = value;
                NotifyOfPropertyChange(() => IsLocalDrive);
            }
        }

        /// <summary>
        /// The key file (Key-6.dat) when the key is in the file system.
        /// </summary>
        public string KeyFilePath
        {
            get { return _keyFilePath; }
            set
            {
                _keyFilePath = value;
                NotifyOfPropertyChange(() => KeyFilePath);
            }
        }

        /// <summary>
        /// Why the last operation failed, shown on the page.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        public void ChooseKeyFile()
        {
            var dialog = new OpenFileDialog { FileName = KeyFilePath ?? "Key-6.dat" };
            if (dialog.ShowDialog() == true)
                KeyFilePath = dialog.FileName;
        }

        /// <summary>
        /// Lists the places the settings offer again; the choice is cleared.
        /// </summary>
        public void LoadDevices()
        {
            Devices.Clear();
            if (IsLoadFileSystem && !OnlyPkcs11)
                Devices.Add(PrivateKeyModel.FileSystem);
            if (WithPkcs11 || OnlyPkcs11)
                foreach (var device in Model.GetDevices(Pkcs11Stub))
                    Devices.Add(device);
            CurrentDevice = null;
        }

        public void ExecuteOkCommand()
        {
            OperateWithPrivateKey();
        }

        public virtual void ExecuteCloseCommand()
        {
            Close();
        }

        /// <summary>
        /// Forgets the passwords and hands the page back to the shell (ReceiverView).
        /// </summary>
        protected virtual void Close()
        {
            ClearObjects();
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }

        protected virtual void ClearObjects()
        {
            PrivateKeyPassword = null;
            LoginPassword = null;
        }

        protected abstract void OperateWithPrivateKey();
    }
}
