/*
 * Defines the main window as a shared MEF export that hides to a notify icon instead of closing.
 * Its tray menu binds to the shell view model. A menu item flips a flag so that a requested
 * shutdown suppresses the balloon tip.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using BrisaNex.Infrastructure;
using BrisaNex.Infrastructure.TaskBar;
using Caliburn.Micro;
using ILog = Caliburn.Micro.ILog;

namespace BrisaNex
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ShellView : Window
    {
        /// <summary>
        /// Set only by PrepareForShutdown and never reset.
        /// </summary>
        private bool _willBeShutDown;

        public ShellView()
        {
            this.InitializeComponent();

            // Resolved through the bootstrapper's GetInstance. If the export is not a
            // ShellViewModel, the as-cast yields null and the menu keeps no DataContext.
            var vm = IoC.GetInstance(typeof(IShellViewModel), null) as ShellViewModel;
            if(vm != null)
                this.NotifyIcon.ContextMenu.DataContext = vm;   
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Предупреждаем закрытие окна
            e.Cancel = true;

            // Cancel is always set, so this override never lets the window close; it only hides
            // it.
            Hide();

            // показываем всплывающее сообщение, если закрытие окна не инициировано из меню
            if (_willBeShutDown != true)
                NotifyIcon.ShowBalloonTip(Properties.Resources.BalloonTipText, " ", BalloonIcon.Info);
        }

        // Добавлен, чтобы минимизировать зависимости кода
        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            PrepareForShutdown();
        }

        public void PrepareForShutdown()
        {
            _willBeShutDown = true;
        }
    }
}
