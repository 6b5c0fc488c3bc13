/*
 * Code-behind that only loads the markup of the main configuration page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.Configuration
{
    public partial class ConfigurationMainView : UserControl
    {
        public ConfigurationMainView()
        {
            InitializeComponent();
        }
    }
}
