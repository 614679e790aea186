/*
 * Code-behind with a constructor that only runs InitializeComponent to build the XAML-defined user
 * control.
 */
using System.Windows.Controls;

namespace EasyFirewall.View.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView() => InitializeComponent();
    }
}
