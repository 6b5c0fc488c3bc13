/*
 * Code-behind that only loads the markup of the decrypt-and-verify file selection page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.DecryptAndSignVerification
{
    public partial class DecryptAndSignVerificationView : UserControl
    {
        public DecryptAndSignVerificationView()
        {
            InitializeComponent();
        }
    }
}
