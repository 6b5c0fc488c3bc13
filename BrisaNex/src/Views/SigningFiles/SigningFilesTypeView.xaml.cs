/*
 * Code-behind that only loads the markup of the signature-kind page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.SigningFiles
{
    public partial class SigningFilesTypeView : UserControl
    {
        public SigningFilesTypeView()
        {
            InitializeComponent();
        }
    }
}
