/*
 * Shows the program's settings page, with save and close both returning to the navigation panel.
 */
using BrisaNex.ViewModels.Base;

namespace BrisaNex.ViewModels.Configuration
{
    /// <summary>
    /// The settings page: the parameters (ShellViewModel.ConfigurationParametersViewModel) with
    /// save and close.
    /// </summary>
    public class ConfigurationMainViewModel : ViewModelBase
    {
        public ConfigurationMainViewModel()
        {
            SenderView = ViewPageType.ConfigurationMainView;
            ReceiverView = ViewPageType.NavigationPanelView;
            // The same parameters object is also stored on ShellViewModel, so each new page
            // replaces the one held there.
            ConfigurationParameters = ShellViewModel.ConfigurationParametersViewModel = new ConfigurationParametersViewModel();
        }

        public ConfigurationParametersViewModel ConfigurationParameters { get; private set; }

        public void ExecuteSaveCommand()
        {
            ConfigurationParameters.Save();
            // Close follows the save, so the page leaves only after the settings are written.
            ExecuteCloseCommand();
        }

        public void ExecuteCloseCommand()
        {
            KeepAlive = false;
            EventAggregator?.Publish(this);
        }
    }
}
