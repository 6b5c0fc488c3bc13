/*
 * Deletes a private key from a selected device after the user enters its password. The constructor
 * sets the base class's device-source flags and loads devices. Activation keeps the screen alive
 * and records its sender and receiver views. OperateWithPrivateKey validates the input, then calls
 * Model.DeleteKey on a background task with IsBusy raised.
 */
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Models;
using BrisaNex.Models.Common;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewsHelpers;
using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace BrisaNex.ViewModels
{
    public class DeletePrivateKeyPasswordViewModel : PrivateKeyViewModelBase
    {
        public DeletePrivateKeyPasswordViewModel()
        {
            IsLoadFileSystem = false;
            WithPkcs11 = true;
            Pkcs11Stub = false;
            OnlyPkcs11 = true;
            // Called after the flags above are set.
            LoadDevices();
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            KeepAlive = true;
            SenderView = ViewPageType.DeletePrivatePasswordView;
            ReceiverView = ViewPageType.NavigationPanelView;
        }
        public override void ExecuteCloseCommand()
        {
            Close();
        }
        public override void DeactivateItem(Caliburn.Micro.IScreen item, bool close)
        {
            base.DeactivateItem(item, close);
            GC.SuppressFinalize(this);
            GC.Collect();
        }
        protected override void Close()
        {
            // Clears the KeepAlive set in OnActivate before the base close runs.
            KeepAlive = false;
            base.Close();
        }
        protected override void OperateWithPrivateKey()
        {
            var success = CheckCorrectInputData();
            if (!success)
                return;

            // A selection that is not a Device makes the cast give null, so this returns without
            // showing a message.
            var currentDevice = CurrentDevice as BrisaNex.Models.Common.Device;
            if (currentDevice == null)
                return;

            // The screen closes only when DeleteKey returns true; on false it stays open with
            // IsBusy cleared.
            var task = new Task(() =>
            {
                var result = Model.DeleteKey(currentDevice, PrivateKeyPassword);
                IsBusy = false;
                if (result)
                    Close();
                return;
            });
            // IsBusy is raised before Start, so the task cannot clear it before it is set.
            IsBusy = true;
            task.Start();
        }

        private bool CheckCorrectInputData()
        {
            // Only one error is shown: the device is checked first, then the password.
            var result = true;
            if (CurrentDevice == null)
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.NoSelectDeleteKey);
                result = false;
            }
            else if (String.IsNullOrWhiteSpace(PrivateKeyPassword))
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG1);
                result = false;
            }

            return result;
        }
    }
}
