/*
 * Code-behind that only loads the markup of the signing results page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.SigningFiles
{
    public partial class SigningFilesResultView : UserControl
    {
        public SigningFilesResultView()
        {
            InitializeComponent();
        }
    }
}
