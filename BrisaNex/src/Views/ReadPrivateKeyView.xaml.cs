/*
 * Code-behind that only loads the markup of the key-reading page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class ReadPrivateKeyView : UserControl
    {
        public ReadPrivateKeyView()
        {
            InitializeComponent();
        }
    }
}
