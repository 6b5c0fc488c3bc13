/*
 * Code-behind that only loads the markup of the navigation panel.
 */
using System.Windows.Controls;

namespace BrisaNex.Views
{
    public partial class NavigationPanelView : UserControl
    {
        public NavigationPanelView()
        {
            InitializeComponent();
        }
    }
}
