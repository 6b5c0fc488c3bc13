/*
 * Code-behind that only loads the markup of the signed-file selection page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.VerifySignedFiles
{
    public partial class VerifySignedFilesView : UserControl
    {
        public VerifySignedFilesView()
        {
            InitializeComponent();
        }
    }
}
