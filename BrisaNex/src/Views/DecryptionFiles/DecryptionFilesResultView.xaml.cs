/*
 * WPF user control whose constructor only loads its XAML-defined content and layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.DecryptionFiles
{
    public partial class DecryptionFilesResultView : UserControl
    {
        public DecryptionFilesResultView()
        {
            InitializeComponent();
        }
    }
}
