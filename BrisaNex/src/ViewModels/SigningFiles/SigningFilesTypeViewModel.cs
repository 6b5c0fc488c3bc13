using System;
using System.Collections.Generic;
using System.Linq;
using BrisaNex.Models.SigningFiles;
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels.SigningFiles
{
    /// <summary>
    /// The kind of signature: inner or outer .p7s, an ASiC-S or ASiC-E container, or XAdES in an
    /// XML document. Next stores it with the files for the result page.
    /// </summary>
    public class SigningFilesTypeViewModel : ViewModelBase
    {
        public SigningFilesTypeViewModel()
        {
            SenderView = ViewPageType.SigningFilesTypeView;
            SignTypes = Enum.GetValues(typeof(SignTypeEnum)).Cast<SignTypeEnum>().ToList();
            SelectedSignType = SignTypeEnum.Inner;
        }

        public List<SignTypeEnum> SignTypes { get; private set; }

        public SignTypeEnum SelectedSignType { get; set; }

        public void ExecuteBackCommand()
        {
            ReceiverView = ViewPageType.SigningFilesView;
            KeepAlive = true;
            EventAggregator?.Publish(this);
        }

        public void ExecuteNextCommand()
        {
            var files = Repository.GetRepositoryItem<Tuple<List<string>, string>>(ShellViewModel.RepositoryKey).Value;
            ShellViewModel.RepositoryKey = Repository.AddRepositoryItem(Tuple.Create(files.Item1, files.Item2, SelectedSignType)).RepositoryKey;
            ReceiverView = ViewPageType.SigningFilesResultView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }

        public void ExecuteCloseCommand()
        {
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
