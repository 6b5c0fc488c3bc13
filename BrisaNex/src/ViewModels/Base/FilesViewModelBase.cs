using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Models.Common;
using BrisaNex.Properties;
using BrisaNex.Repository;
using Caliburn.Micro;
using Microsoft.Win32;

namespace BrisaNex.ViewModels.Base
{
    /// <summary>
    /// The first page of a file job: the files (chosen here, or the paths a launch stored under
    /// ShellViewModel.RepositoryKey) and the folder for the results (empty: beside each file).
    /// ExecuteNextCommand hands them to the next page through MoveOn.
    /// </summary>
    public abstract class FilesViewModelBase<TFile> : ViewModelBase where TFile : FileModelBase
    {
        private string _separateCatalog;
        private string _argumentsKey;

        protected FilesViewModelBase()
        {
            Files = new BindableCollection<TFile>();
        }

        public BindableCollection<TFile> Files { get; private set; }

        public TFile SelectedFile { get; set; }

        public string SeparateCatalog
        {
            get { return _separateCatalog; }
            set
            {
                _separateCatalog = value;
                NotifyOfPropertyChange(() => SeparateCatalog);
            }
        }

        protected abstract TFile NewFile(string path);

        /// <summary>
        /// Stores what the next page reads and sets ReceiverView.
        /// </summary>
        protected abstract void MoveOn();

        /// <summary>
        /// Paths that a launch stored for this page are added once, and no later page takes them.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            var key = ShellViewModel.RepositoryKey;
            if (key == null || key == _argumentsKey || Repository == null)
                return;
            _argumentsKey = key;
            var paths = Repository.GetRepositoryItem<List<string>>(key);
            if (paths == null)
                return;
            AddPaths(paths.Value);
            ShellViewModel.RepositoryKey = null;
        }

        /// <summary>
        /// A folder adds the files in it and its subfolders; a path already listed is skipped.
        /// </summary>
        public void AddPaths(IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                var files = Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : File.Exists(path) ? new[] { path } : new string[0];
                foreach (var file in files.Where(f => Files.All(o => o.Path != f)))
                    Files.Add(NewFile(file));
            }
        }

        public void OpenFileExplorer()
        {
            var dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == true)
                AddPaths(dialog.FileNames);
        }

        public void OpenFolderExplorer()
        {
            var folder = ChooseFolder();
            if (folder != null)
                AddPaths(new[] { folder });
        }

        public void ChangeSeparateCatalog()
        {
            var folder = ChooseFolder();
            if (folder != null)
                SeparateCatalog = folder;
        }

        public void DeleteFile()
        {
            if (SelectedFile != null)
                Files.Remove(SelectedFile);
        }

        public void ExecuteNextCommand()
        {
            if (Files.Count == 0)
            {
                WpfMessageHelper.ShowError(Resources.Error, Resources.InvalidArgsFile);
                return;
            }
            MoveOn();
            EventAggregator?.Publish(this);
        }

        public void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }

        /// <summary>
        /// The files and the folder, as the result pages read them.
        /// </summary>
        protected string StoreFiles()
        {
            return Repository.AddRepositoryItem(System.Tuple.Create(Files.Select(o => o.Path).ToList(), SeparateCatalog)).RepositoryKey;
        }

        private static string ChooseFolder()
        {
            var dialog = new Infrastructure.VistaFolderBrowserDialog.VistaFolderBrowserDialog { Description = Resources.Open, UseDescriptionForTitle = true, ShowNewFolderButton = true };
            return dialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true ? dialog.SelectedPath : null;
        }
    }
}
