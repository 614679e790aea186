using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Xaml.Behaviors;


namespace EasyFirewall.View.Behaviors
{
    /// <summary>
    /// Turns the measured column widths into star widths in the same proportions, so columns keep
    /// their content-driven ratios when the grid resizes.
    /// </summary>
    public class AutoStarSizeColumnsBehavior : Behavior<DataGrid>
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Can only be called when AssociatedObject != null
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += DataGrid_Loaded;
        }

        // wait until the Grid has been initialized and at least one item is in the ItemsSource
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached only after Loaded, so measurements are taken from a grid that
            // has been laid out. Removing them first keeps one subscription each when the grid is
            // loaded again.
            AssociatedObject.LoadingRow -= DataGrid_LoadingRow;
            AssociatedObject.LoadingRow += DataGrid_LoadingRow;
            AssociatedObject.SizeChanged -= DataGrid_SizeChanged;
            AssociatedObject.SizeChanged += DataGrid_SizeChanged;
        }

        private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                SetStarSizes();
            }

            // Removing before adding keeps at most one LoadingRow subscription however many
            // resizes occur. This lets the next loaded row recompute the sizes again.
            AssociatedObject.LoadingRow -= DataGrid_LoadingRow;
            AssociatedObject.LoadingRow += DataGrid_LoadingRow;
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Loaded += DataGrid_LoadedRow;
        }

        private void DataGrid_LoadedRow(object sender, RoutedEventArgs e)
        {
            ((DataGridRow)sender).Loaded -= DataGrid_LoadedRow;
            // Only the first row that loads after a (re)subscription triggers sizing. After that,
            // the handler is removed again.
            AssociatedObject.LoadingRow -= DataGrid_LoadingRow;

            SetStarSizes();
        }

        /// <summary>
        /// Bases column star size and the available width on what their texts need.
        /// So instead of star sizes of 1/8, 1/4, 2/8, 4/8; if possible it shows the text fully.
        /// </summary>
        private void SetStarSizes()
        {
            // _lock is static and shared by all instances.
            lock (_lock)
            {
                // UpdateLayout forces a measure pass so ActualWidth holds current values before
                // the ratios are taken.
                AssociatedObject.UpdateLayout();

                var columnWidths = new double[AssociatedObject.Columns.Count];
                var i = 0;
                foreach (DataGridColumn column in AssociatedObject.Columns)
                {
                    columnWidths[i++] = column.ActualWidth;
                }

                // If every ActualWidth is 0 (the grid is not measured yet or hidden), there are no
                // ratios to take and the widths are left as they are.
                var sumWidth = columnWidths.Sum();
                if (sumWidth == 0)
                    return;

                i = 0;
                foreach (DataGridColumn column in AssociatedObject.Columns)
                {
                    // For example, widths of 100, 200 and 100 give star values of 0.25, 0.5 and
                    // 0.25.
                    var ratio = columnWidths[i++] / sumWidth;
                    column.Width = new DataGridLength(ratio, DataGridLengthUnitType.Star);
                }
            }
        }
    }
}
