/*
 * Code-behind for a WPF user control; its constructor only loads the compiled XAML markup.
 */
using System.Windows.Controls;

namespace EasyFirewall.View.Views
{
    public partial class AnalysisListView : UserControl
    {
        public AnalysisListView() => InitializeComponent();
    }
}
