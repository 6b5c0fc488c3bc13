using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using BrisaNex.Models.Common;
using BrisaNex.Models.VerifySignedFiles;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.Base
{
    /// <summary>
    /// The result page of a file job: on its first activation it reads what the page before
    /// stored (Load) and works through the files on a task, one row each in Files.
    /// </summary>
    public abstract class ResultViewModelBase : ViewModelBase
    {
        private bool _isBusy;

        protected ResultViewModelBase()
        {
            Files = new BindableCollection<VerifySignedFileModel>();
        }

        public BindableCollection<VerifySignedFileModel> Files { get; private set; }

        public string SeparateCatalog { get; set; }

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
        /// Reads the repository; the rows are made as they are enumerated, on the task.
        /// </summary>
        protected abstract IEnumerable<VerifySignedFileModel> Load();

        protected override void OnActivate()
        {
            base.OnActivate();
            if (KeepAlive)
                return;
            KeepAlive = true;

            var rows = Load();
            IsBusy = true;
            EventAggregator?.Publish(IsBusy);
            Task.Run(() =>
            {
                foreach (var row in rows)
                {
                    var file = row;
                    Execute.OnUIThread(() => Files.Add(file));
                }
                Execute.OnUIThread(() =>
                {
                    IsBusy = false;
                    EventAggregator?.Publish(IsBusy);
                });
            });
        }

        /// <summary>
        /// One file's work; a failure gives an error row.
        /// </summary>
        protected VerifySignedFileModel Run(string path, Func<VerifySignedFileModel> work)
        {
            try
            {
                return work();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new VerifySignedFileModel { Path = path, State = FileState.Error, ErrorMessage = Resources.MSG11 + ex.Message };
            }
        }

        /// <summary>
        /// A row of a CryptoCore call: its state, or on failure the error's text.
        /// </summary>
        protected static VerifySignedFileModel Row(string path, string errKey, string errMessage, string method, FileState state)
        {
            return string.IsNullOrEmpty(errKey)
                ? new VerifySignedFileModel { Path = path, State = state }
                : new VerifySignedFileModel { Path = path, State = FileState.Error, ErrorMessage = ErrorText(errKey, errMessage, method) };
        }

        /// <summary>
        /// Where a file's result goes: the chosen folder, else the file's own.
        /// </summary>
        protected string OutputFolder(string path)
        {
            return string.IsNullOrWhiteSpace(SeparateCatalog) ? Path.GetDirectoryName(path) : Directory.CreateDirectory(SeparateCatalog).FullName;
        }

        public void OpenFilesFolder()
        {
            if (!string.IsNullOrEmpty(SeparateCatalog))
                Process.Start(SeparateCatalog);
        }

        public void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
