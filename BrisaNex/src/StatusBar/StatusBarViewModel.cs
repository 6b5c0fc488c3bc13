using Caliburn.Micro;

namespace BrisaNex.StatusBar
{
    /// <summary>
    /// The status line of the window: whether the update server offers a newer version.
    /// </summary>
    public class StatusBarViewModel : PropertyChangedBase
    {
        private bool _isUpdatesAvailable;

        public bool IsUpdatesAvailable
        {
            get { return _isUpdatesAvailable; }
            set
            {
                _isUpdatesAvailable = value;
                NotifyOfPropertyChange(() => IsUpdatesAvailable);
            }
        }
    }
}
