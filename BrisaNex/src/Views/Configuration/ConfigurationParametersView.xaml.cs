/*
 * Code-behind that only loads the markup of the configuration parameters page.
 */
using System.Windows.Controls;

namespace BrisaNex.Views.Configuration
{
    public partial class ConfigurationParametersView : UserControl
    {
        public ConfigurationParametersView()
        {
            InitializeComponent();
        }
    }
}
