/*
 * Gives bindable items an IsSelected flag that raises Caliburn.Micro change notification for views
 * bound to it.
 */
using Caliburn.Micro;
using BrisaNex.Infrastructure.GeneratingKey;

namespace BrisaNex.Infrastructure
{
    public class ObservableItem : PropertyChangedBase , ISelectable
    {
        private bool _isSelected;


        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Equal values are skipped, so bindings get no redundant notifications.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    NotifyOfPropertyChange(() => IsSelected);
                }
            }
        }
      
    }
}
