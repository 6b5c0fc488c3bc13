// Stand-in for Caliburn.Micro 1.x: PropertyChangedBase and Execute, as BrisaNex calls them.
// Change notices and publications run on the UI thread once a bootstrapper has set it up, and
// in place before that (or where there is no UI, as in the tests).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// A base for objects that tell their bindings about changed properties.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                Execute.OnUIThread(() => handler(this, new PropertyChangedEventArgs(propertyName)));
        }

        /// <summary>
        /// The property named by the expression, e.g. () => IsBusy.
        /// </summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            NotifyOfPropertyChange(member.Member.Name);
        }
    }

    /// <summary>
    /// Runs work on the UI thread.
    /// </summary>
    public static class Execute
    {
        private static Action<Action> _executor = action => action();

        /// <summary>
        /// Takes the calling thread's dispatcher as the UI thread: work from other threads is
        /// handed to it and waited for.
        /// </summary>
        public static void InitializeWithDispatcher()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            _executor = action =>
            {
                if (dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.Invoke(action);
            };
        }

        public static void OnUIThread(this Action action)
        {
            _executor(action);
        }
    }
}
