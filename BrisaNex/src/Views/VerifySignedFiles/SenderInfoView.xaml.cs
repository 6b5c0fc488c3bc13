/*
 * Code-behind that only loads the markup of the signer details page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.VerifySignedFiles
{
    public partial class SenderInfoView : UserControl
    {
        public SenderInfoView()
        {
            InitializeComponent();
        }
    }
}
