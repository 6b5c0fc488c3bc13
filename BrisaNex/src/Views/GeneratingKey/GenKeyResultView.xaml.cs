/*
 * WPF user control that loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.GeneratingKey
{
    public partial class GenKeyResultView : UserControl
    {
        public GenKeyResultView()
        {
            InitializeComponent();
        }
    }
}
