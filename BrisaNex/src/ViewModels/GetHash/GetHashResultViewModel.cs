/*
 * Computes a hash for each file in a list handed over through the repository and writes the
 * results to a CSV file. On its first activation it reads a tuple of the file list, a flag and an
 * output folder from the repository under ShellViewModel.RepositoryKey, and then starts the
 * hashing. Hashing runs on a background task that reads each file whole, passes the bytes and
 * ShellViewModel.PrivateKey to CryptoCore, and adds every file, whether it succeeded or failed, to
 * FilesWithHash. IsBusy is published as true before the task starts and as false on the UI thread
 * when the task ends, and the CSV file is written then.
 */
#region using

using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;
using BrisaNex.CryptoLibrary;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Models;
using BrisaNex.Properties;
using BrisaNex.Repository;
using BrisaNex.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

#endregion

namespace BrisaNex.ViewModels.GetHash
{
    public class GetHashResultViewModel : ViewModelBase
    {
        #region Свойства

        /// <summary>
        /// Starts as false; GetHash sets it to true, and the end of BackgroundStart sets it back to
        /// false.
        /// </summary>
        private bool _isBusy = false;

        public GetHashResultViewModel()
        {
            SenderView = ViewPageType.GetHashResultView;
            // KeepAlive begins as false, which lets the first OnActivate load the data and start
            // hashing.
            KeepAlive = false;
        }

        /// <summary>
        /// Занят ли модуль на данный момент?
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // A change notification is raised only when the value really changes.
                if (value != _isBusy)
                {
                    _isBusy = value;
                    NotifyOfPropertyChange(() => IsBusy);                    
                }
            }
        }
        /// <summary>
        /// Каталог, где хранятся выбранные для получения хеша файлы
        /// </summary>
        /// 
        public string SeparateCatalog { get; set; }
        /// <summary>
        /// Есть ли выбранный для операции сертификат в репозитории?
        /// </summary>
        /// 
        public bool IsUsedPrivateKey { get; set; }
        
        /// <summary>
        /// Файлы, для которых будет проведена операция
        /// </summary>
        /// 
        public BindableCollection<HashFileModel> Files { get; set; }

        /// <summary>
        /// Обработанные файлы
        /// </summary>
        /// 
        public BindableCollection<HashFileModel> FilesWithHash { get; set; }
        #endregion

        #region Методы

        protected override void OnActivate()
        {
            base.OnActivate();

            // KeepAlive is set to true at once, so a later reactivation does not reload the files
            // or hash them again until Close sets it back to false.
            if (!KeepAlive)
            {
                KeepAlive = true;
                // The tuple holds the file list, the IsUsedPrivateKey flag and the output folder,
                // in that order.
                var item = Repository.GetRepositoryItem<Tuple<BindableCollection<HashFileModel>, bool, string>>(ShellViewModel.RepositoryKey);
                foreach (HashFileModel hashFile in item.Value.Item1)
                {
                    // Selection is cleared on every file before the list is shown on this screen.
                    hashFile.IsSelected = false;
                }
                Files = item.Value.Item1;
                IsUsedPrivateKey = item.Value.Item2;
                SeparateCatalog = item.Value.Item3;
                BeginGetHash();
            }
        }

        /// <summary>
        /// Получение хеша(-ей)
        /// </summary>
        private void GetHash()
        {
            Task task = new Task(() =>
                                     {
                                         BackgroundStart(Files, FilesWithHash);
                                     });
            // IsBusy is set and published before Start, so the busy state is sent before any work
            // begins.
            IsBusy = true;
            if (EventAggregator != null)
                EventAggregator.Publish(IsBusy);
            task.Start();
        }

        /// <summary>
        /// Метод обрабатывающий процесс получения хеша
        /// </summary>
        /// <param name="files">Локальная коллекция файлов, для которых выполняется операция</param>
        /// <param name="filesWithHash">Коллекция обработанных файлов</param>
        private void BackgroundStart(IEnumerable<HashFileModel> files, BindableCollection<HashFileModel> filesWithHash)
        {
            foreach (HashFileModel file in files)
            {
                byte[] buffer;
                try
                {
                    // Each file is read into memory whole before it is hashed.
                    buffer = File.ReadAllBytes(file.Path);
                }
                catch (OutOfMemoryException ex)
                {
                    // Running out of memory gets its own message resource instead of the exception
                    // text; the file is recorded as an error and the loop moves on.
                    Logger.Error(ex);
                    HashFileModel hashFile1 = file;
                    hashFile1.ErrorMessage = string.Format("{0} {1}", Resources.MSG11, Resources.OutOfMemoryException);
                    hashFile1.State = FileState.Error;
                    filesWithHash.Add(hashFile1);
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other read failure records MSG11 and the exception message on the file,
                    // then moves on to the next file.
                    Logger.Error(ex);
                    HashFileModel hashFile1 = file;
                    hashFile1.ErrorMessage = string.Format("{0} {1}", Resources.MSG11, ex.Message);
                    hashFile1.State = FileState.Error;
                    filesWithHash.Add(hashFile1);
                    continue;
                }
                finally
                {
                    // The finally block runs on every path, including the continue in the catch
                    // blocks, so a collection is forced after every read.
                    GC.Collect();
                }

                OperationResult<byte[]> result = CryptoCore.Instance.GetHash(buffer, ShellViewModel.PrivateKey);

                // An empty ErrKey means success and the returned bytes become the file's hash;
                // otherwise ErrMessage is stored and the file is marked as an error.
                if (string.IsNullOrWhiteSpace(result.ErrKey))
                {
                    file.Hash = result.Value;
                    file.State = FileState.Processed;
                }
                else
                {
                    file.ErrorMessage = string.Format("{0} {1}", Resources.MSG11, result.ErrMessage);
                    file.State = FileState.Error;
                }
                    
                GC.Collect();
                // Every file that got past the read step is added to the results, failed or not.
                filesWithHash.Add(file);
            }

            // The end of the work is sent to the UI thread, so resetting IsBusy, publishing it and
            // writing the CSV all happen there after every file has been handled.
            Execute.OnUIThread(new Action(() =>
                    {
                        IsBusy = false;
                        if (EventAggregator != null)
                            EventAggregator.Publish(IsBusy);
                        CreateCsvFile();
                    }));
        }

        private void CreateCsvFile()
        {
            // No CSV is written when no output folder was given.
            if (!string.IsNullOrWhiteSpace(SeparateCatalog))
            {
                try
                {
                    string path = FileHelper.TryGetName(Path.Combine(SeparateCatalog, "HashResult.csv"));
                    // The file is overwritten rather than appended to, and is written with code
                    // page 1251.
                    using (StreamWriter writer = new StreamWriter(path, false, Encoding.GetEncoding(1251)))
                    {
                        // The nine slots alternate five values with four list separators taken
                        // from the current culture, e.g. with ";" a row reads
                        // "a.txt;C:\a.txt;state;hex;base64".
                        const string pattern = "{0}{1}{2}{3}{4}{5}{6}{7}{8}";
                        writer.WriteLine(pattern, Resources.FileName, CultureInfo.CurrentCulture.TextInfo.ListSeparator, Resources.Path, CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                                         Resources.State, CultureInfo.CurrentCulture.TextInfo.ListSeparator, Resources.Hash, CultureInfo.CurrentCulture.TextInfo.ListSeparator, Resources.HashBase64);
                        foreach (HashFileModel file in FilesWithHash)
                        {
                            writer.WriteLine(pattern, file.FileName, CultureInfo.CurrentCulture.TextInfo.ListSeparator, file.Path, CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                                             file.StringState, CultureInfo.CurrentCulture.TextInfo.ListSeparator, file.HashHex, CultureInfo.CurrentCulture.TextInfo.ListSeparator, file.HashBase64);
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    Logger.Error(ex);
                    string message = ex.Message;
                    // The path is taken from between the first two single quotes of the message.
                    // The cut includes the opening quote and stops before the closing one.
                    int start = message.IndexOf('\'');
                    int end = message.IndexOf('\'', start + 1);
                    // If a quote is at index 0 or the message has fewer than two quotes, the full
                    // message is shown instead.
                    if (start > 0 && end > 0 && end > start)
                    {
                        WpfMessageHelper.ShowError(Resources.Error, Resources.AccessToPath + " " + message.Substring(start, end - start) + " " + Resources.Deny);
                    }
                    else
                    {
                        WpfMessageHelper.ShowError(Resources.Error, message);
                    }
                }
                catch (Exception ex)
                {
                    // Other failures are only logged, and nothing is shown to the user.
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Подготовка к получению хеша
        /// </summary>
        private void BeginGetHash()
        {
            // The results collection is created only once, so a later run adds its results to the
            // existing ones.
            if(FilesWithHash == null)
                FilesWithHash = new BindableCollection<HashFileModel>();
            GetHash();
        }

        /// <summary>
        /// Открытие папки содержащей обработанные файлы
        /// </summary>
        /// 
        public void OpenFilesFolder()
        {
            if (!string.IsNullOrEmpty(SeparateCatalog))
            {
                // The folder path goes straight to Process.Start, which opens it in the shell.
                Process.Start(SeparateCatalog);
            }
        }
        #endregion

        /// <summary>
        /// Закрытие окна
        /// </summary>
        /// 
        public void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            // KeepAlive is false, so the next activation loads a new file list and hashes it
            // again.
            KeepAlive = false;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }
        #region Прочее
        /// <summary>
        /// When a particular screen is closed (in whole or in part).
        /// </summary>
        /// <param name="close">Inidicates whether or not this instance is being closed.</param>
        /// <param name="item">ViewModel</param>
        public override void DeactivateItem(IScreen item, bool close)
        {
            base.DeactivateItem(item, close);
            // Asks the runtime not to run a finalizer for this instance, then forces a collection.
            GC.SuppressFinalize(this);
            GC.Collect();
        }
        #endregion
    }
}
