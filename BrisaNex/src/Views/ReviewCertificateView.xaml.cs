/*
 * WPF user control whose constructor just builds its XAML-defined element tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class ReviewCertificateView : UserControl
    {
        public ReviewCertificateView()
        {
            InitializeComponent();
        }
    }
}
