// Stand-in for Caliburn.Micro 1.x: IScreen, Screen and Conductor<T> (one active item, activated
// and deactivated synchronously), as BrisaNex calls them.
using System;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public interface IScreen : INotifyPropertyChanged
    {
        string DisplayName { get; set; }

        bool IsActive { get; }

        void Activate();

        void Deactivate(bool close);

        void TryClose();
    }

    /// <summary>
    /// A view model with a life cycle: activated when shown, deactivated (and maybe closed) when
    /// it leaves.
    /// </summary>
    public class Screen : PropertyChangedBase, IScreen
    {
        private string _displayName;
        private bool _isActive;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        /// <summary>
        /// The conductor that holds this screen.
        /// </summary>
        internal IConductor Parent { get; set; }

        /// <summary>
        /// Closes the window that shows this screen, when a window manager opened one.
        /// </summary>
        internal Action CloseView { get; set; }

        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange("DisplayName");
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                _isActive = value;
                NotifyOfPropertyChange("IsActive");
            }
        }

        void IScreen.Activate()
        {
            if (IsActive)
                return;

            IsActive = true;
            OnActivate();
        }

        void IScreen.Deactivate(bool close)
        {
            if (!IsActive && !close)
                return;

            IsActive = false;
            OnDeactivate(close);
        }

        /// <summary>
        /// Leaves the conductor that holds this screen, or else closes its window.
        /// </summary>
        public virtual void TryClose()
        {
            if (Parent != null)
                Parent.CloseItem(this);
            else if (CloseView != null)
                CloseView();
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }

    internal interface IConductor
    {
        void CloseItem(object item);
    }

    /// <summary>
    /// A screen that shows one item at a time: activating an item closes the one before it, and
    /// the active item follows the conductor's own activation.
    /// </summary>
    public class Conductor<T> : Screen, IConductor where T : class
    {
        private T _activeItem;

        public T ActiveItem
        {
            get { return _activeItem; }
        }

        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(_activeItem))
            {
                if (IsActive)
                    Activate(item);
                return;
            }

            if (_activeItem != null)
                Deactivate(_activeItem, true);

            _activeItem = item;
            var screen = item as Screen;
            if (screen != null)
                screen.Parent = this;
            if (IsActive)
                Activate(item);
            NotifyOfPropertyChange("ActiveItem");
        }

        /// <summary>
        /// Deactivates the active item; closing it also leaves the conductor without one. Any
        /// other item is left as it is.
        /// </summary>
        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null || !item.Equals(_activeItem))
                return;

            Deactivate(item, close);
            if (close)
            {
                _activeItem = null;
                NotifyOfPropertyChange("ActiveItem");
            }
        }

        void IConductor.CloseItem(object item)
        {
            DeactivateItem(item as T, true);
        }

        protected override void OnActivate()
        {
            Activate(_activeItem);
        }

        protected override void OnDeactivate(bool close)
        {
            Deactivate(_activeItem, close);
        }

        private static void Activate(T item)
        {
            var screen = item as IScreen;
            if (screen != null)
                screen.Activate();
        }

        private static void Deactivate(T item, bool close)
        {
            var screen = item as IScreen;
            if (screen != null)
                screen.Deactivate(close);
        }
    }
}
