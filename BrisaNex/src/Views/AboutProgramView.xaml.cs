/*
 * Dialog code-behind that, on a mouse-up, an Escape key or a button click, re-enables the shell's
 * context menu and closes itself. The shell view model is taken from the IoC container in the
 * constructor, and closing clears the shell's reference to the dialog's view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BrisaNex.Infrastructure;
using Caliburn.Micro;

namespace BrisaNex.Views
{
    /// <summary>
    ///     Interaction logic for AboutProgramView.xaml
    /// </summary>
    public partial class AboutProgramView
    {
        private readonly ShellViewModel _viewModel;

        public AboutProgramView()
        {
            // The result is cast to the concrete ShellViewModel, whose properties the handlers
            // set.
            var shell = IoC.GetInstance(typeof (IShellViewModel), null) as ShellViewModel;
            if (shell != null)
            {
                _viewModel = shell;
            }
            InitializeComponent();
        }

        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.IsContextMenuEnabled = true;
            Close();
        }

        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys are ignored, so only Escape dismisses the dialog.
            if (e.Key == Key.Escape)
            {
                _viewModel.IsContextMenuEnabled = true;
                Close();
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.IsContextMenuEnabled = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // This runs on every close, including closes not made by the handlers above.
            _viewModel.AboutProgramViewModel = null;
        }
    }
}
