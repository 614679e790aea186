/*
 * Draws placeholder content over a control through the control's adorner layer. A single
 * ContentPresenter is the adorner's only visual child. It is offset by the control's left and top
 * margin plus padding so the content lines up with the text area, and it is measured to the
 * control's rendered size. The adorner's visibility follows the control's IsVisible.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EasyFirewall.View.Extensions;

internal class PlaceholderAdorner : Adorner
{
    private readonly ContentPresenter _contentPresenter;

    public PlaceholderAdorner(UIElement adornedElement, object placeholderContent) : base(adornedElement)
    {
        // Makes clicks pass through to the control underneath instead of stopping on the
        // placeholder.
        IsHitTestVisible = false;

        _contentPresenter = new ContentPresenter
        {
            Content = placeholderContent,
            Margin = new Thickness(
                AdornedControl.Margin.Left + AdornedControl.Padding.Left,
                AdornedControl.Margin.Top + AdornedControl.Padding.Top, 0, 0)
        };
        // This registration, together with VisualChildrenCount and GetVisualChild, is what lets
        // the presenter render and take part in layout.
        AddVisualChild(_contentPresenter);

        var binding = new Binding("IsVisible")
        {
            Source = adornedElement,
            Converter = new BooleanToVisibilityConverter()
        };

        SetBinding(VisibilityProperty, binding);
    }

    /// <summary>
    /// Throws InvalidCastException when the adorned element is not a Control. The constructor reads
    /// this property, so construction fails in that case as well.
    /// </summary>
    public Control AdornedControl => (Control)AdornedElement;
    protected override int VisualChildrenCount => 1;

    protected override Size ArrangeOverride(Size finalSize)
    {
        _contentPresenter.Arrange(new Rect(finalSize));
        return finalSize;
    }

    protected override Visual GetVisualChild(int index)
    {
        return _contentPresenter;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        _contentPresenter.Measure(AdornedControl.RenderSize);
        return AdornedControl.RenderSize;
    }
}
