// Stand-in for Caliburn.Micro 1.x: the window manager. It finds the view of a view model, puts it
// in a window (unless the view is one), binds it by name, and ties the screen's life cycle to the
// window: shown activates it, closed closes it, TryClose closes the window.
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel);
    }

    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel)
        {
            return CreateWindow(rootModel).ShowDialog();
        }

        /// <summary>
        /// Shows the root view model's window without waiting for it (the bootstrapper's start).
        /// </summary>
        internal void ShowWindow(object rootModel)
        {
            CreateWindow(rootModel).Show();
        }

        private static Window CreateWindow(object rootModel)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, null);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            ViewModelBinder.Bind(rootModel, window);

            var screen = rootModel as Screen;
            if (screen != null)
            {
                if (window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                    window.SetBinding(Window.TitleProperty, new Binding("DisplayName"));
                screen.CloseView = window.Close;
                window.Closed += (sender, e) =>
                {
                    screen.CloseView = null;
                    ((IScreen)screen).Deactivate(true);
                };
                ((IScreen)screen).Activate();
            }

            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != window &&
                Application.Current.MainWindow.IsVisible)
                window.Owner = Application.Current.MainWindow;
            return window;
        }
    }
}
