/*
 * Provides an attached flag, HasDialogs, that reports whether message-box panels inside an element
 * hold dialogs. Setting Attached to true waits for the element's Loaded event, because the visual
 * tree must exist before it can be searched. It then finds each AbMessageBoxPanel below the
 * element. Whenever that panel's MainPanel children change, it copies the panel's HasChildren into
 * HasDialogs on the element. Bindings or triggers can watch HasDialogs to react when dialogs
 * appear or close.
 */
using System.Windows;
using EasyFirewall.Helpers;
using AbGui.Controls.Dialogs.AbMessageBox.View;

namespace EasyFirewall.View.Extensions;

public static class AbMessageBoxHelper
{
    public static readonly DependencyProperty HasDialogsProperty =
        DependencyProperty.RegisterAttached("HasDialogs", typeof(bool), typeof(AbMessageBoxHelper), new PropertyMetadata(false));

    public static bool GetHasDialogs(DependencyObject obj)
    {
        return (bool)obj.GetValue(HasDialogsProperty);
    }

    public static void SetHasDialogs(DependencyObject obj, bool value)
    {
        obj.SetValue(HasDialogsProperty, value);
    }

    public static readonly DependencyProperty AttachedProperty =
        DependencyProperty.RegisterAttached(
            "Attached",
            typeof(bool),
            typeof(AbMessageBoxHelper),
            new PropertyMetadata(false, OnAttachedChanged));

    public static bool GetAttached(DependencyObject obj )
    {
        return (bool)obj.GetValue(AttachedProperty);
    }

    public static void SetAttached(DependencyObject obj, bool value)
    {
        obj.SetValue(AttachedProperty, value);
    }

    private static void OnAttachedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element && (bool)e.NewValue)
        {
            // Only a change to true subscribes. The element must be a FrameworkElement, because
            // Loaded is declared there.
            element.Loaded += OnLoaded;
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is DependencyObject associatedObject)
        {
            // Panels are searched on Loaded because visual children are only in place once the
            // element is loaded; once is enough, as the handlers stay when it is loaded again.
            ((FrameworkElement)associatedObject).Loaded -= OnLoaded;
            foreach (var panel in associatedObject.FindVisualChildren<AbMessageBoxPanel>())
            {
                panel.MainPanel.ChildrenChanged += (_, _) =>
                {
                    // With several panels, each change writes only that panel's own HasChildren,
                    // so the flag reflects whichever panel changed last.
                    SetHasDialogs(associatedObject, panel.HasChildren);
                };
            }
        }
    }
}
