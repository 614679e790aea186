using System.Windows.Controls;

namespace EasyFirewall.View.Views
{
    /// <summary>
    /// Confirmation dialog of panic mode, showing the countdown of CountdownDialogViewModel.
    /// </summary>
    public partial class PanicModeCountdownDialog : UserControl
    {
        /// <summary>
        /// Loads the markup; the view model comes from the locator.
        /// </summary>
        public PanicModeCountdownDialog() => InitializeComponent();
    }
}
