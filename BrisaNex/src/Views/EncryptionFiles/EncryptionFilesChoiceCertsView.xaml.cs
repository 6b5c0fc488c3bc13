/*
 * WPF user control with no code-behind logic; the constructor only loads its XAML-declared
 * elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.EncryptionFiles
{
    public partial class EncryptionFilesChoiceCertsView : UserControl
    {
        public EncryptionFilesChoiceCertsView()
        {
            InitializeComponent();
        }
    }
}
