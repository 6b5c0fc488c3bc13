/*
 * WPF user control that only loads its XAML markup on construction.
 */
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class ExportPrivateKeyView : UserControl
    {
        public ExportPrivateKeyView()
        {
            InitializeComponent();
        }
    }
}
