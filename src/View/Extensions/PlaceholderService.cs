/*
 * Shows the PlaceholderContent value over an empty TextBox by adding a PlaceholderAdorner to the
 * box's adorner layer. Setting a non-null value subscribes to Loaded, TextChanged and
 * mouse-capture events. Setting it back to null unsubscribes and removes the adorner. Text edits
 * add or remove the adorner, and capturing the mouse in an empty box hides it. Losing capture or
 * loading adds it back if the box is still empty.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyFirewall.View.Extensions;

public static class PlaceholderService
{
    public static readonly DependencyProperty PlaceholderContentProperty =
        DependencyProperty.RegisterAttached(
            "PlaceholderContent",
            typeof(object),
            typeof(PlaceholderService),
            new FrameworkPropertyMetadata(null, OnPlaceholderContentChanged));

    public static object GetPlaceholderContent(DependencyObject obj)
    {
        return obj.GetValue(PlaceholderContentProperty);
    }

    public static void SetPlaceholderContent(DependencyObject obj, object value)
    {
        obj.SetValue(PlaceholderContentProperty, value);
    }

    private static void OnPlaceholderContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBox textBox)
        {
            if (e.NewValue is not null)
            {
                textBox.Loaded += InitControlPlaceholder;
                textBox.GotMouseCapture += InvalidateControlPlaceholder;
                textBox.LostMouseCapture += InitControlPlaceholder;
                textBox.TextChanged += TextChanged;
            }
            else
            {
                textBox.Loaded -= InitControlPlaceholder;
                textBox.GotMouseCapture -= InvalidateControlPlaceholder;
                textBox.LostMouseCapture -= InitControlPlaceholder;
                textBox.TextChanged -= TextChanged;
                RemovePlaceholder(textBox);
            }
        }
    }

    /// <summary>
    /// Null or empty text means the placeholder should show. PasswordBox is handled here, but only
    /// TextBox instances get subscribed, and any other control never shows one.
    /// </summary>
    private static bool ShouldShowPlaceholder(Control control)
    {
        if (control is TextBox textBox)
        {
            return string.IsNullOrEmpty(textBox.Text);
        }

        if (control is PasswordBox passwordBox)
        {
            return string.IsNullOrEmpty(passwordBox.Password);
        }

        return false;
    }

    private static void InitControlPlaceholder(object sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            if (ShouldShowPlaceholder(control))
            {
                ShowPlaceholder(control);
            }
        }
    }

    /// <summary>
    /// Clicking into an empty box removes the placeholder. When the box already has text, no
    /// placeholder is present, so nothing happens.
    /// </summary>
    private static void InvalidateControlPlaceholder(object sender, MouseEventArgs e)
    {
        if (sender is Control control)
        {
            if (ShouldShowPlaceholder(control))
            {
                RemovePlaceholder(control);
            }
        }
    }

    /// <summary>
    /// Runs on every edit. Emptying the box adds an adorner, and the first typed character removes
    /// it.
    /// </summary>
    private static void TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            if (ShouldShowPlaceholder(textBox))
            {
                ShowPlaceholder(textBox);
            }
            else
            {
                RemovePlaceholder(textBox);
            }
        }
    }

    private static void ShowPlaceholder(Control control)
    {
        // GetAdornerLayer returns null when no adorner layer exists above the control, for example
        // before it is in a window. In that case nothing is shown, and the Loaded handler tries
        // again later.
        var layer = AdornerLayer.GetAdornerLayer(control);
        layer?.Add(new PlaceholderAdorner(control, GetPlaceholderContent(control)));
    }

    private static void RemovePlaceholder(Control control)
    {
        var layer = AdornerLayer.GetAdornerLayer(control);
        // Removes every PlaceholderAdorner on the control, so several added by repeated calls all
        // go at once. A missing layer yields an empty array, which makes the loop a no-op.
        Adorner[] adorners = layer?.GetAdorners(control) ?? [];
        var adornersToRemove = adorners.OfType<PlaceholderAdorner>();
        foreach (var adorner in adornersToRemove)
        {
            adorner.Visibility = Visibility.Hidden;
            layer?.Remove(adorner);
        }
    }
}
