/*
 * Code-behind that only loads the markup of the certificate check page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class VerifyCertificateView : UserControl
    {
        public VerifyCertificateView()
        {
            InitializeComponent();
        }
    }
}
