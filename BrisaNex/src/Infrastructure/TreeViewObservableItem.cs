/*
 * Tree-view item state that holds selection and expansion flags and raises change notifications
 * through Caliburn.Micro's PropertyChangedBase, but only when a flag actually changes.
 */
using Caliburn.Micro;

namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// Пункт списка
    /// </summary>
    public class TreeViewObservableItem : PropertyChangedBase, ISelectable, IExpandable
    {
        #region поля
        
        private bool _isSelected;
        private bool _isExpanded;

        #endregion

        #region свойства

        /// <summary>
        /// Выбран ли?
        /// </summary>
        public bool IsSelected { 
            get
            {
                return _isSelected;
            }
            set
            {
                // Comparing first means assigning the current value again raises no notification.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    // The field is updated before notifying, so handlers reading IsSelected see
                    // the new value.
                    NotifyOfPropertyChange(()=>IsSelected);
                }
            }
        }
        /// <summary>
        /// Развернут ли?
        /// </summary>
        public bool IsExpanded { 
            get
            {
                return _isExpanded;
            }
            set
            {
                // Same guard as IsSelected: an unchanged value stays silent.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    NotifyOfPropertyChange(()=>IsExpanded);
                }
            }
        }

        #endregion
    }
}
