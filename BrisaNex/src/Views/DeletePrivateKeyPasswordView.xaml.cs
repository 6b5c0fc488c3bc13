/*
 * Code-behind that only loads the markup of the delete-key-password page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class DeletePrivateKeyPasswordView : UserControl
    {
        public DeletePrivateKeyPasswordView()
        {
            InitializeComponent();
        }
    }
}
