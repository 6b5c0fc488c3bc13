/*
 * WPF user control whose constructor only instantiates its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.GeneratingKey
{
    public partial class GenKeyView : UserControl
    {
        public GenKeyView()
        {
            InitializeComponent();
        }
    }
}
