/*
 * WPF user control; the constructor only loads its XAML markup, with no other code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace BrisaNex.Views.EncryptionFiles
{
    public partial class EncryptionFilesView : UserControl
    {
        public EncryptionFilesView()
        {
            InitializeComponent();
        }
    }
}
