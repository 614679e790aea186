using System.Windows;
using System.Windows.Controls;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.View.Views
{
    /// <summary>
    /// The dashboard, the first screen.
    /// </summary>
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Creates the view; its view model comes from the locator.
        /// </summary>
        public DashboardView() => InitializeComponent();

        /// <summary>
        /// Hands the Loaded event on to the view model, which starts watching the connections.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) => ((DashboardViewModel)DataContext).OnLoaded();
    }
}
