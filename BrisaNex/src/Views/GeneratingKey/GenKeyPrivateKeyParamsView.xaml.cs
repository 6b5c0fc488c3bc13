/*
 * WPF user control; construction only builds the element tree declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.GeneratingKey
{
    public partial class GenKeyPrivateKeyParamsView : UserControl
    {
        public GenKeyPrivateKeyParamsView()
        {
            InitializeComponent();
        }
    }
}
