/*
 * Code-behind that only loads the markup of the file-signing page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.SigningFiles
{
    public partial class SigningFilesView : UserControl
    {
        public SigningFilesView()
        {
            InitializeComponent();
        }
    }
}
