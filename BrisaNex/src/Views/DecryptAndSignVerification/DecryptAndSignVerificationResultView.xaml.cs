/*
 * Code-behind that only loads the markup of the page with decryption and signature-check results.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.DecryptAndSignVerification
{
    public partial class DecryptAndSignVerificationResultView : UserControl
    {
        public DecryptAndSignVerificationResultView()
        {
            InitializeComponent();
        }
    }
}
