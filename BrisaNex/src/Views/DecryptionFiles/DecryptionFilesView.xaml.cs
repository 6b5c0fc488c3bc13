/*
 * WPF user control; its constructor just builds the visual tree from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.DecryptionFiles
{
    public partial class DecryptionFilesView : UserControl
    {
        public DecryptionFilesView()
        {
            InitializeComponent();
        }
    }
}
