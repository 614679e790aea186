using System.Windows.Controls;

namespace EasyFirewall.View.Controls
{
    /// <summary>
    /// Dialog content for a GeneralMessageBoxViewModel, which is set as DataContext in code.
    /// </summary>
    public partial class GeneralMessageBoxControl : UserControl
    {
        /// <summary>
        /// Loads the markup.
        /// </summary>
        public GeneralMessageBoxControl() => InitializeComponent();
    }
}
