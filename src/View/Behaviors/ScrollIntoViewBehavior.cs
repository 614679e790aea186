/*
 * Keeps the selected item of a ListBox or DataGrid in view. On each selection change that leaves a
 * non-null selection, it queues a layout update and a ScrollIntoView call on the control's
 * dispatcher. The handler is hooked when the behavior attaches and unhooked when it detaches.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EasyFirewall.View.Behaviors
{
    public class ScrollIntoViewBehavior : Behavior<Selector>
	{
        protected override void OnAttached()
        {
            // Only these two control types expose ScrollIntoView, so any other Selector is
            // rejected when the behavior attaches instead of being silently ignored by the
            // handler.
            if (!(AssociatedObject is ListBox) && !(AssociatedObject is DataGrid))
			{
                throw new InvalidOperationException("ScrollIntoViewBehavior can only be attached to `ListBox` or `DataGrid` controls or descendants.");
			}

            base.OnAttached();
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
		{
			base.OnDetaching();
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
		}

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (sender is Selector selector && selector.SelectedItem != null)
			{
                var selectedItem = selector.SelectedItem;
				// BeginInvoke defers the scroll until the current selection change has finished.
				// UpdateLayout then runs first so item containers are measured. The item captured
				// above is used rather than a fresh read of SelectedItem.
				selector.Dispatcher.BeginInvoke((Action)(() =>
				{
                    selector.UpdateLayout();
                    if(selector is ListBox listBox)
					{
						listBox.ScrollIntoView(selectedItem);
					}
					else if(selector is DataGrid dataGrid)
					{
						dataGrid.ScrollIntoView(selectedItem);
					}
				}));
			}
		}
    }
}
