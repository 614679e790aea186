/*
 * Lets an element open its ContextMenu with a left click while EnableLeftClick is true. Buttons
 * subscribe to Click, because ButtonBase marks mouse button events as handled and a plain
 * MouseLeftButtonUp handler would not run. Other elements subscribe to MouseLeftButtonUp. Setting
 * the flag to false removes the same handler.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EasyFirewall.View.Extensions;

public static class ContextMenuHelper
{
    public static readonly DependencyProperty EnableLeftClickProperty = DependencyProperty.RegisterAttached(
        "EnableLeftClick", typeof(bool), typeof(ContextMenuHelper),
        new UIPropertyMetadata(false, OnEnableLeftClickChanged));

    private static void OnEnableLeftClickChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is UIElement element)
        {
            if ((bool)e.NewValue)
            {
                if (element is ButtonBase buttonBase)
                    buttonBase.Click += OnMouseClick;
                else
                    element.MouseLeftButtonUp += OnMouseClick;
            }
            else
            {
                if (element is ButtonBase buttonBase)
                    buttonBase.Click -= OnMouseClick;
                else
                    element.MouseLeftButtonUp -= OnMouseClick;
            }
        }
    }

    private static void OnMouseClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // A ContextMenu sits in its own popup tree and does not inherit the element's
            // DataContext. It is therefore bound once here, to the DataContext object present at
            // the first click. A later change to the element's DataContext is not followed.
            if (element.ContextMenu.DataContext is null)
            {
                element.ContextMenu.SetBinding(FrameworkElement.DataContextProperty, new Binding(){Source = element.DataContext});
            }
            // Placing the menu at the clicked element before opening makes it appear beside that
            // element rather than at the mouse.
            element.ContextMenu.PlacementTarget = element;
            element.ContextMenu.IsOpen = true;
        }
    }

    public static bool GetEnableLeftClick(DependencyObject obj)
    {
        return (bool)obj.GetValue(EnableLeftClickProperty);
    }

    public static void SetEnableLeftClick(DependencyObject obj, bool value)
    {
        obj.SetValue(EnableLeftClickProperty, value);
    }
}
