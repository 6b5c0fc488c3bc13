/*
 * Code-behind that only loads the markup of the change-key-password page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class ChangePrivateKeyPasswordView : UserControl
    {
        public ChangePrivateKeyPasswordView()
        {
            InitializeComponent();
        }
    }
}
