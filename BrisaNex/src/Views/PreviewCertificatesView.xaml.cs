/*
 * WPF user control; the constructor only loads its XAML, with no other code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace BrisaNex.Views
{
    public partial class PreviewCertificatesView : UserControl
    {
        public PreviewCertificatesView()
        {
            InitializeComponent();
        }
    }
}
