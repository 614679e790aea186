/*
 * Code-behind holding no logic; the constructor builds the control from its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace EasyFirewall.View.Views
{
    public partial class RuleCreationWizardView : UserControl
    {
        public RuleCreationWizardView() => InitializeComponent();
    }
}
