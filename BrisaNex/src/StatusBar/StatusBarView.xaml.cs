/*
 * Code-behind of the status bar view, which only loads its markup.
 */
using System.Windows.Controls;

namespace BrisaNex.StatusBar
{
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
