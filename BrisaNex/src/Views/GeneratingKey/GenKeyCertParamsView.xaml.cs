/*
 * WPF user control whose constructor does nothing beyond loading its XAML-defined elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.GeneratingKey
{
    public partial class GenKeyCertParamsView : UserControl
    {
        public GenKeyCertParamsView()
        {
            InitializeComponent();
        }
    }
}
