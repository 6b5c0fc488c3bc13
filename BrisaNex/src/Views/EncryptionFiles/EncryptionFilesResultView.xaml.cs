/*
 * WPF user control whose entire behavior is its XAML; the constructor loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.EncryptionFiles
{
    public partial class EncryptionFilesResultView : UserControl
    {
        public EncryptionFilesResultView()
        {
            InitializeComponent();
        }
    }
}
