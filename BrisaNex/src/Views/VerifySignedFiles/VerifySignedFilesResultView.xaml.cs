/*
 * Code-behind that only loads the markup of the page with signed-file check results.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.VerifySignedFiles
{
    public partial class VerifySignedFilesResultView : UserControl
    {
        public VerifySignedFilesResultView()
        {
            InitializeComponent();
        }
    }
}
