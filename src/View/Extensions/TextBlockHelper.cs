/*
 * Detects when a TextBlock's text does not fit and exposes the result as the read-only IsTrimmed
 * attached property. The static constructor registers a class handler that sees SizeChanged for
 * every TextBlock, including events already marked handled. On a width change, the handler
 * measures the text with FormattedText using the block's font, DPI and padding, then compares the
 * result with the block's actual size. When AutoToolTipWhenTrimmed is true and the text is
 * trimmed, the text becomes the tooltip. That flag inherits, so it can be set once on a container.
 */
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Windows.Controls;

namespace EasyFirewall.View.Extensions;

public static class TextBlockHelper
{
    /// <summary>
    /// A static constructor runs only when this class is first accessed, for example when an
    /// attached property is read or set. Until then, no TextBlock is tracked.
    /// </summary>
    static TextBlockHelper()
    {
        EventManager.RegisterClassHandler(
            typeof(TextBlock),
            FrameworkElement.SizeChangedEvent,
            new SizeChangedEventHandler(TextBlock_SizeChanged),
            true);
    }


    [AttachedPropertyBrowsableForType(typeof(TextBlock))]
    public static bool GetAutoToolTipWhenTrimmed(DependencyObject obj)
    {
        return (bool)obj.GetValue(AutoToolTipWhenTrimmedProperty);
    }

    public static void SetAutoToolTipWhenTrimmed(DependencyObject obj, bool value)
    {
        obj.SetValue(AutoToolTipWhenTrimmedProperty, value);
    }

    public static readonly DependencyProperty AutoToolTipWhenTrimmedProperty =
        DependencyProperty.RegisterAttached(
            "AutoToolTipWhenTrimmed",
            typeof(bool),
            typeof(TextBlockHelper),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Only holders of this key can write the value. DetectTextTrimmed can set IsTrimmed, while
    /// bindings and XAML can only read it.
    /// </summary>
    private static readonly DependencyPropertyKey IsTrimmedPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly(
            "IsTrimmed",
            typeof(bool),
            typeof(TextBlockHelper),
            new PropertyMetadata(false));

    public static readonly DependencyProperty IsTrimmedProperty =
        IsTrimmedPropertyKey.DependencyProperty;


    [AttachedPropertyBrowsableForType(typeof(TextBlock))]
    public static bool GetIsTrimmed(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsTrimmedProperty);
    }

    /// <summary>
    /// Lays out the text with the block's font, wraps it at the available width, and reports true
    /// if a run cannot wrap within that width or the text is too tall. It returns false when
    /// explicit empty text is passed, and before the block has a valid arrange, because ActualWidth
    /// and ActualHeight would not yet describe the real layout.
    /// </summary>
    public static bool NeedsTrim(TextBlock textBlock, string? text = null, double? maxWidth = null, double? maxHeight = null)
    {
        if (text == string.Empty)
            return false;

        if (!textBlock.IsArrangeValid)
            return false;

        text ??= textBlock.Text;
        maxWidth ??= textBlock.ActualWidth;
        maxHeight ??= textBlock.ActualHeight;

        var typeface = new Typeface(
            textBlock.FontFamily,
            textBlock.FontStyle,
            textBlock.FontWeight,
            textBlock.FontStretch);

        var formattedText = new FormattedText(
            text,
            Thread.CurrentThread.CurrentCulture,
            textBlock.FlowDirection,
            typeface,
            textBlock.FontSize,
            textBlock.Foreground,
            VisualTreeHelper.GetDpi(textBlock).PixelsPerDip)
        {
            MaxTextWidth = (double)maxWidth - textBlock.Padding.Left -
                           textBlock.Padding.Right + (1d / 2d)
        };

        // MinWidth is the widest piece of text that cannot wrap. If it exceeds the width, the line
        // has to be cut.
        if (formattedText.MinWidth > formattedText.MaxTextWidth) return true;

        // Text taller than the height left after vertical padding by 0.5 or more counts as
        // trimmed. For example, text height 40 in 32 units exceeds it by 8.
        if (formattedText.Height -
            ((double)maxHeight - textBlock.Padding.Top - textBlock.Padding.Bottom) >= (1d / 2d)) return true;

        return false;
    }

    private static void DetectTextTrimmed(TextBlock? textBlock)
    {
        // With TextTrimming set to None, the text is never reported as trimmed and the tooltip is
        // left untouched.
        if (textBlock!.TextTrimming == TextTrimming.None)
        {
            textBlock.SetValue(IsTrimmedPropertyKey, false);
        }
        else
        {
            // Measuring runs synchronously on the block's dispatcher at DataBind priority, and the
            // result is then stored.
            bool trimmed = textBlock.Dispatcher.Invoke(
                () => NeedsTrim(textBlock), System.Windows.Threading.DispatcherPriority.DataBind);

            textBlock.SetValue(IsTrimmedPropertyKey, trimmed);

            if (trimmed && textBlock.GetValue(AutoToolTipWhenTrimmedProperty).Equals(true))
            {
                ToolTipService.SetToolTip(textBlock, textBlock.Text);
            }
            else if (textBlock.Text == textBlock.ToolTip as string)
            {
                ToolTipService.SetToolTip(textBlock, null);
            }
        }
    }


    private static void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Height-only changes return early, so growing taller alone never re-evaluates trimming.
        if (e.WidthChanged is false)
            return;

        DetectTextTrimmed(sender as TextBlock);
    }
}
