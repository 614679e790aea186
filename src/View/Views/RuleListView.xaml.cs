/*
 * Code-behind for a WPF user control; layout and behaviour come entirely from the paired XAML.
 */
using System.Windows.Controls;

namespace EasyFirewall.View.Views
{
    public partial class RuleListView : UserControl
    {
        public RuleListView()
        {
            InitializeComponent();
        }
    }
}
