/*
 * Runs the last page of key generation. On its first activation it reads the GenKeyInfo gathered
 * by earlier pages and carries out four stages in sequence: generate the key, record the key,
 * build the certificate request or requests, and write them as .p10 files. Each stage is a task
 * started from the previous task's continuation and reports through its own TaskState property. On
 * failure a stage clears IsSuccess and adds text to DetailText; later stages check IsSuccess first
 * and mark themselves as errors without doing work. When the chain ends, IsFree becomes true and
 * ResultText shows success or failure, and ViewAppForm can open Explorer on the written signing
 * request.
 */
using System.Windows;
using BrisaNex.Models.Common;
using BrisaNex.Models.GeneratingKey;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.ViewModels.Base;
using PelleNia;
using BrisaNex.CryptoLibrary;
using System;
using System.Threading.Tasks;
using System.IO;
using BrisaNex.LocalConverters;
using BrisaNex.Properties;

namespace BrisaNex.ViewModels.GeneratingKey
{
    public class GenKeyResultViewModel : ViewModelBase
    {
        #region Константы

        /// <summary>
        /// File name used both in the chosen folder and in the root of a device whose name is a
        /// rooted path; a file already there stops the recording.
        /// </summary>
        private const string KeyFileName = "Key-6.dat";
        private const string P10Ext = ".p10";
        /// <summary>
        /// With a separate encryption certificate the files are REQ-SIGN-xxxxxxx.p10 and
        /// REQ-ENCRYPT-xxxxxxx.p10; otherwise there is a single REQ-xxxxxxx.p10. Here xxxxxxx is
        /// the 7-character string from StringHelper.GetRandomString.
        /// </summary>
        private const string ReqS = "REQ-SIGN-";
        private const string ReqE = "REQ-ENCRYPT-";
        private const string Req = "REQ-";
        #endregion
        #region Свойства
        /// <summary>
        /// Set from the repository on first activation; all four stages read their parameters from
        /// it.
        /// </summary>
        private GenKeyInfo _data;

        private TaskState _genKeyState;
        private TaskState _recordingKeyState;
        private TaskState _genAppFormSate;
        private TaskState _recordingAppFormState;

        private bool _isFree;
        /// <summary>
        /// Starts true and is only ever set to false during a run, so it records whether any stage
        /// has failed.
        /// </summary>
        private bool _isSuccess = true;
        private string _resultText = string.Empty;
        private string _detailText = string.Empty;
        /// <summary>
        /// Path of the signing request file, set in RecordingAppForm just before the file is
        /// written; LinkVisibility and ViewAppForm both depend on it being non-empty.
        /// </summary>
        private string _filePathToOpen;

        #endregion

        public GenKeyResultViewModel()
        {
            SenderView = ViewPageType.GenKeyResultView;
            // KeepAlive false marks that the stages have not run yet; OnActivate checks it.
            KeepAlive = false;
        }

        #region Методы
        public void ViewAppForm()
        {
            // Nothing happens until a signing request path is set and that file exists on disk.
            if (string.IsNullOrEmpty(_filePathToOpen))
            {
                return;
            }
            if (!File.Exists(_filePathToOpen))
            {
                return;
            }
            // The /select switch makes Explorer open the containing folder with the file
            // highlighted; the quotes keep a path with spaces whole, e.g. /select, "C:\Req
            // Files\REQ-abc.p10".
            string arg = "/select, \"" + _filePathToOpen + "\"";
            System.Diagnostics.Process.Start("explorer.exe", arg);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // KeepAlive is set to true before the stages start, so later activations of this
            // instance do not generate a second key; ExecuteCloseCommand resets it to false.
            if (!KeepAlive)
            {
                KeepAlive = true;
                var repositoryItem = Repository.GetRepositoryItem<GenKeyInfo>(ShellViewModel.RepositoryKey);
                if (repositoryItem != null)
                    this._data = repositoryItem.Value;
                // Each continuation creates and starts the next stage, passing the previous result
                // as the task state, so the stages never overlap. Only a null key from GenKey ends
                // the chain early. After that point the remaining stages always start, even on
                // failure, and record themselves as errors.
                Task<CPrivateKey> t = new Task<CPrivateKey>(GenKey);
                t.ContinueWith((task) =>
                {
                    // When GenKey returns null, the page is freed without setting ResultText,
                    // which keeps its initial empty value.
                    if (task.Result != null)
                    {
                        var subT = new Task<CPrivateKey>(RecordingKey, task.Result);
                        subT.ContinueWith((subTask) =>
                        {
                            var subT2 = new Task<Tuple<byte[], byte[]>>(GenAppForm, subTask.Result);
                            subT2.ContinueWith(formTask =>
                            {
                                Task subT3 = new Task(RecordingAppForm, formTask.Result);
                                subT3.ContinueWith(appFormTask =>
                                {
                                    // Runs after the last stage whatever its outcome; ResultText
                                    // follows the shared IsSuccess flag.
                                    IsFree = true;
                                    ResultText = IsSuccess ? Resources.OperationSuccess : Resources.MSG11;
                                });
                                subT3.Start();
                            });
                            subT2.Start();
                        });
                        subT.Start();
                    }
                    else
                    {
                        IsFree = true;
                        return;
                    }
                });
                t.Start();
            }
        }

        /// <summary>
        /// Генерация ключа
        /// </summary>
        private CPrivateKey GenKey()
        {
            // For a PKCS#11 device, the key is generated on the device, identified by type id and
            // id and protected by the password. Otherwise it is generated by GenerateKey without a
            // device. Both key sizes come from the sign and encryption bit amounts through
            // ConvertToInt.
            GenKeyState = TaskState.TaskProgress;
            OperationResult<CPrivateKey> operationResult;

            if (_data.PrivateKeyParams.IsPkcs11)
                operationResult = CryptoCore.Instance.GeneratePrivateKeyOnDevice(_data.PrivateKeyParams.DeviceTypeId, _data.PrivateKeyParams.DeviceId, _data.PrivateKeyParams.Password, false,
                                                                                 _data.SignBitAmount.ConvertToInt(), false, _data.EncBitAmount.ConvertToInt());
            else
                operationResult = CryptoCore.Instance.GenerateKey(false, _data.SignBitAmount.ConvertToInt(), false, _data.EncBitAmount.ConvertToInt());
            
            // A non-blank ErrKey signals failure: its ErrMessage is appended to DetailText and
            // null is returned, which ends the chain in OnActivate.
            if (!string.IsNullOrWhiteSpace(operationResult.ErrKey))
            {
                GenKeyState = TaskState.TaskError;
                IsSuccess = false;
                DetailText = DetailText + Environment.NewLine + operationResult.ErrMessage;
                return null;
            }
            GenKeyState = TaskState.TaskSuccessfullyCompleted;
            return operationResult.Value;
        }

        /// <summary>
        /// запись ключа
        /// </summary>
        /// <param name="data">ключ</param>
        private CPrivateKey RecordingKey(object data)
        {
            // A stage that starts after an earlier failure only marks itself as an error.
            if (!IsSuccess)
            {
                RecordingKeyState = TaskState.TaskError;
                return null;
            }
            RecordingKeyState = TaskState.TaskProgress;

            var key = data as CPrivateKey;
            // A null key or missing PrivateKeyParams is reported by logging a new
            // InvalidCastException and appending its message to DetailText.
            if ((key == null) || (_data.PrivateKeyParams == null))
            {
                var e = new InvalidCastException();
                Logger.Error(e);
                RecordingKeyState = TaskState.TaskError;
                IsSuccess = false;
                DetailText = DetailText + Environment.NewLine + e.Message;
                return null;
            }

            // The key is exported to PFX bytes, protected by the private-key password, before any
            // file is touched, so an export error leaves the folder unchanged.
            if (_data.PrivateKeyParams.IsLocalDrive)
            {
                byte[] keyStream;
                try
                {
                    keyStream = key.SaveToPfx(_data.PrivateKeyParams.Password);
                }
                catch (OblaNoException exc)
                {
                    Logger.Error(exc);
                    RecordingKeyState = TaskState.TaskError;
                    IsSuccess = false;
                    DetailText = DetailText + Environment.NewLine + exc.Message;
                    return null;
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    RecordingKeyState = TaskState.TaskError;
                    IsSuccess = false;
                    DetailText = DetailText + Environment.NewLine + e.Message;
                    return null;
                }
                string path = _data.PrivateKeyParams.Path;
                string fullFilePath = Path.Combine(path, KeyFileName);
                // An existing Key-6.dat is never overwritten: the error is shown and the
                // CanceledByUser text is added to DetailText. For Path "C:\Keys", the file checked
                // and written is "C:\Keys\Key-6.dat".
                if (File.Exists(fullFilePath))
                {
                    WpfMessageHelper.ShowError(Resources.Error, string.Format(Resources.MSG52_4, KeyFileName, path));
                    RecordingKeyState = TaskState.TaskError;
                    IsSuccess = false;
                    DetailText += Resources.CanceledByUser;
                    return null;
                }
                try
                {
                    File.WriteAllBytes(fullFilePath, keyStream);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    RecordingKeyState = TaskState.TaskError;
                    IsSuccess = false;
                    DetailText = DetailText + Environment.NewLine + ex.Message;
                    return null;
                }
                // Assigned rather than appended; on this path no earlier stage has written to
                // DetailText, because stages write to it only on failure.
                DetailText = string.Format("- {0} '{1}'.", Resources.MSG54, fullFilePath);
            }
            else
            {
                // For a device whose name is a rooted path, such as a drive root, the same
                // existing-file check runs on DeviceName plus Key-6.dat before anything is
                // written.
                if (!string.IsNullOrEmpty(_data.PrivateKeyParams.DeviceName) && Path.IsPathRooted(_data.PrivateKeyParams.DeviceName))
                {
                    var keyFileName = Path.Combine(_data.PrivateKeyParams.DeviceName, KeyFileName);
                    if (File.Exists(keyFileName))
                    {
                        string errMessage = string.Format(Resources.MSG52_4, KeyFileName, _data.PrivateKeyParams.DeviceName);
                        WpfMessageHelper.ShowError(Resources.Error, errMessage);
                        RecordingKeyState = TaskState.TaskError;
                        IsSuccess = false;
                        DetailText += errMessage;
                        return null;
                    }
                }

                // Non-PKCS#11 devices receive the key through WritePrivateKey with the login
                // password and the key password. For PKCS#11 the key was already generated on the
                // device in GenKey, so only the success text is set.
                if (!_data.PrivateKeyParams.IsPkcs11)
                {
                    var operationResult = CryptoCore.Instance.WritePrivateKey(key, _data.PrivateKeyParams.DeviceTypeId,
                                                                              _data.PrivateKeyParams.DeviceId, _data.PrivateKeyParams.LoginPassword,
                                                                              _data.PrivateKeyParams.Password);
                    if (!string.IsNullOrWhiteSpace(operationResult.ErrKey))
                    {
                        RecordingKeyState = TaskState.TaskError;
                        IsSuccess = false;
                        DetailText = DetailText + Environment.NewLine + operationResult.ErrMessage;
                        return null;
                    }
                    DetailText = string.Format("- {0} '{1}'.", Resources.MSG54, Path.Combine(_data.PrivateKeyParams.DeviceName, KeyFileName));
                }
                else
                    DetailText = string.Format("- {0} '{1}'.", Resources.MSG54, _data.PrivateKeyParams.DeviceName);

            }
            RecordingKeyState = TaskState.TaskSuccessfullyCompleted;
            return key;
        }

        /// <summary>
        /// Генерация заявки
        /// </summary>
        /// <param name="data">ключ</param>
        private Tuple<byte[], byte[]> GenAppForm(object data)
        {
            if (!IsSuccess)
            {
                GenAppFormState = TaskState.TaskError;
                return null;
            }

            var key = data as CPrivateKey;
            if (key == null)
            {
                var e = new InvalidCastException();
                Logger.Error(e);
                GenAppFormState = TaskState.TaskError;
                IsSuccess = false;
                DetailText = DetailText + Environment.NewLine + e.Message;
                return null;
            }
            GenAppFormState = TaskState.TaskProgress;

            //запрос на сертификат подписи
            OperationResult<byte[]> signReq;
            //запрос на сертификат шифрования
            OperationResult<byte[]> encReq = null;
            // Without a separate encryption certificate, one request of usage Any is built.
            // Otherwise two requests, Sign and Encrypt, are built from the same key and
            // certificate parameters, and the encryption request's error is checked before the
            // signing one.
            if (!_data.NeedEncCert)
                signReq = CryptoCore.Instance.GenCertRequest(key, UsageTypes.Any, _data.CertParams);
            else
            {
                signReq = CryptoCore.Instance.GenCertRequest(key, UsageTypes.Sign, _data.CertParams);
                encReq = CryptoCore.Instance.GenCertRequest(key, UsageTypes.Encrypt, _data.CertParams);
                if (!string.IsNullOrWhiteSpace(encReq.ErrKey))
                {
                    GenAppFormState = TaskState.TaskError;
                    IsSuccess = false;
                    DetailText += encReq.ErrMessage;
                    return null;
                }
            }
            if (!string.IsNullOrWhiteSpace(signReq.ErrKey))
            {
                GenAppFormState = TaskState.TaskError;
                IsSuccess = false;
                DetailText += signReq.ErrMessage;
                return null;
            }
            GenAppFormState = TaskState.TaskSuccessfullyCompleted;
            // Item1 holds the signing (or single) request; Item2 holds the encryption request, or
            // null when only one was built.
            return new Tuple<byte[], byte[]>(signReq.Value, encReq == null ? null : encReq.Value);
        }

        private void RecordingAppForm(object data)
        {
            if (!IsSuccess)
            {
                RecordingAppFormState = TaskState.TaskError;
                return;
            }
            RecordingAppFormState = TaskState.TaskProgress;

            var t = data as Tuple<byte[], byte[]>;
            // The data is rejected when the tuple is missing, the first request is null or empty,
            // or an encryption request is required but is null or empty.
            if ((t == null) || (t.Item1 == null) || (t.Item1 != null && t.Item1.Length == 0) ||
                (_data.NeedEncCert && t.Item2 == null) || (_data.NeedEncCert && t.Item2 != null && t.Item2.Length == 0))
            {
                var e = new InvalidCastException();
                Logger.Error(e);
                RecordingAppFormState = TaskState.TaskError;
                IsSuccess = false;
                DetailText = DetailText + Environment.NewLine + e.Message;
                return;
            }
            // Request files go to the Catalog stored in GenKeyInfo, which this page reads but does
            // not set.
            string catalog = _data.Catalog;
            try
            {
                string signFilePath = Path.Combine(catalog, (_data.NeedEncCert ? ReqS : Req) + StringHelper.GetRandomString(7) + P10Ext);
                // A random name can still collide with an existing file. In that case the user is
                // asked whether to overwrite it, and declining cancels the stage with the
                // CanceledByUser text.
                if (File.Exists(signFilePath))
                {
                    if (WpfMessageHelper.ShowQuestion(Resources.Warning, string.Format("{0} '{1}' {2} '{3}'. {4}?", Resources.MSG52_1, signFilePath, Resources.MSG52_2, catalog, Resources.MSG52_3)))
                    {
                        // The path is stored before writing so the link can appear. Assigning
                        // LinkVisibility only raises its change notification; the getter reports
                        // Visible once this path is set.
                        _filePathToOpen = signFilePath;
                        LinkVisibility = Visibility.Hidden;
                        File.WriteAllBytes(signFilePath, t.Item1);
                    }
                    else
                    {
                        RecordingAppFormState = TaskState.TaskError;
                        IsSuccess = false;
                        DetailText += Resources.CanceledByUser;
                        return;
                    }
                }
                else
                {
                    _filePathToOpen = signFilePath;
                    LinkVisibility = Visibility.Hidden;
                    File.WriteAllBytes(signFilePath, t.Item1);
                }
                // Each written file adds a "- text 'path'." line to DetailText, after the key line
                // left by RecordingKey.
                DetailText = DetailText + Environment.NewLine + string.Format("- {0} '{1}'.", Resources.MSG56, signFilePath);

                if (_data.NeedEncCert)
                {
                    string exchFilePath = Path.Combine(catalog, ReqE + StringHelper.GetRandomString(7) + P10Ext);
                    if (File.Exists(exchFilePath))
                    {
                        if (WpfMessageHelper.ShowQuestion(Resources.Warning, string.Format("{0} '{1}' {2} '{3}'. {4}?", Resources.MSG52_1, exchFilePath, Resources.MSG52_2, catalog, Resources.MSG52_3)))
                        {
                            if (t.Item2 != null)
                                File.WriteAllBytes(exchFilePath, t.Item2);
                        }
                        else
                        {
                            RecordingAppFormState = TaskState.TaskError;
                            IsSuccess = false;
                            DetailText += Resources.CanceledByUser;
                            return;
                        }
                    }
                    else
                        File.WriteAllBytes(exchFilePath, t.Item2);
                    DetailText = DetailText + Environment.NewLine + string.Format("- {0} '{1}'.", Resources.MSG55, exchFilePath);
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Logger.Error(e);
                RecordingAppFormState = TaskState.TaskError;
                IsSuccess = false;
                // Only the part of the message from its first quote onward is kept. For example,
                // "Could not find a part of the path 'C:\Req\REQ-abc.p10'." becomes
                // "'C:\Req\REQ-abc.p10'." after the DirectoryNotFound text; without a quote, the
                // whole message is used.
                var quoteIndex = e.Message.IndexOf('\'');
                var message = quoteIndex >= 0 ? e.Message.Substring(quoteIndex) : e.Message;
                DetailText = DetailText + Environment.NewLine + Resources.DirectoryNotFound + " " + message;
                return;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                RecordingAppFormState = TaskState.TaskError;
                IsSuccess = false;
                DetailText = DetailText + Environment.NewLine + e.Message;
                return;
            }
            RecordingAppFormState = TaskState.TaskSuccessfullyCompleted;
        }

        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        public void ExecuteCloseCommand()
        {
            // Closing targets the navigation panel and resets KeepAlive to false, the value
            // OnActivate treats as stages not yet run.
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }

        public override void DeactivateItem(Caliburn.Micro.IScreen item, bool close)
        {
            // After the base deactivation, finalization of this object is suppressed and a full
            // garbage collection is forced.
            base.DeactivateItem(item, close);
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        public TaskState GenKeyState
        {
            get { return _genKeyState; }
            set
            {
                // The state setters skip equal values, so setting a stage to the state it already
                // has raises no notification.
                if (value == _genKeyState) return;
                _genKeyState = value;
                NotifyOfPropertyChange(() => GenKeyState);
            }
        }
        public TaskState RecordingKeyState
        {
            get { return _recordingKeyState; }
            set
            {
                if (value == _recordingKeyState) return;
                _recordingKeyState = value;
                NotifyOfPropertyChange(() => RecordingKeyState);
            }
        }

        public TaskState GenAppFormState
        {
            get { return _genAppFormSate; }
            set
            {
                if (value == _genAppFormSate) return;
                _genAppFormSate = value;
                NotifyOfPropertyChange(() => GenAppFormState);
            }
        }
        public TaskState RecordingAppFormState
        {
            get { return _recordingAppFormState; }
            set
            {
                if (value == _recordingAppFormState) return;
                _recordingAppFormState = value;
                NotifyOfPropertyChange(() => RecordingAppFormState);
            }
        }

        public bool IsFree
        {
            get { return _isFree; }
            set
            {
                // IsFree and IsSuccess also raise LinkVisibility, so the link is re-evaluated when
                // the run ends or a stage fails.
                if (value == _isFree) return;
                _isFree = value;
                NotifyOfPropertyChange(() => IsFree);
                NotifyOfPropertyChange(() => LinkVisibility);
            }
        }
        public bool IsSuccess
        {
            get { return _isSuccess; }
            set
            {
                if (value == _isSuccess) return;
                _isSuccess = value;
                NotifyOfPropertyChange(() => IsSuccess);
                NotifyOfPropertyChange(() => LinkVisibility);
            }
        }
        public string ResultText
        {
            get { return _resultText; }
            set
            {
                if (value == _resultText) return;
                _resultText = value;
                NotifyOfPropertyChange(() => ResultText);
            }
        }
        public string DetailText
        {
            get { return _detailText; }
            set
            {
                if (value == _detailText) return;
                _detailText = value;
                NotifyOfPropertyChange(() => DetailText);
            }
        }

        public Visibility LinkVisibility
        {
            get
            {
                // Visibility depends only on _filePathToOpen; the setter ignores its value and
                // just raises the notification.
                if (string.IsNullOrEmpty(_filePathToOpen))
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
            set
            {
                NotifyOfPropertyChange(() => LinkVisibility);
            }
        }
        #endregion
    }
}
