/*
 * WPF user control whose only code loads its XAML markup on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNex.Views.GetHash
{
    public partial class GetHashView : UserControl
    {
        public GetHashView()
        {
            InitializeComponent();
        }
    }
}
