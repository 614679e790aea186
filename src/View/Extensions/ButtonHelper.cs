/*
 * Holds glyph and indicator settings as attached properties that button styles and templates can
 * read. No property has a change callback, so setting a value has an effect only where a template
 * binds to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyFirewall.View.Extensions;

internal static class ButtonHelper
{
    /// <summary>
    /// DataTemplate that renders the glyph. It is null when unset, which leaves nothing to
    /// template.
    /// </summary>
    public static readonly DependencyProperty GlyphTemplateProperty =
        DependencyProperty.RegisterAttached("GlyphTemplate", typeof(DataTemplate), typeof(ButtonHelper), new PropertyMetadata(null));

    /// <summary>
    /// Returns object, but the registration only accepts DataTemplate values, so the cast yields a
    /// template or null.
    /// </summary>
    public static object GetGlyphTemplate(DependencyObject obj)
    {
        return (DataTemplate)obj.GetValue(GlyphTemplateProperty);
    }

    public static void SetGlyphTemplate(DependencyObject obj, DataTemplate value)
    {
        obj.SetValue(GlyphTemplateProperty, value);
    }

    /// <summary>
    /// Side of the button the glyph docks to. It defaults to Dock.Left when never set.
    /// </summary>
    public static readonly DependencyProperty GlyphDockProperty =
        DependencyProperty.RegisterAttached("GlyphDock", typeof(Dock), typeof(ButtonHelper), new PropertyMetadata(Dock.Left));

    public static Dock GetGlyphDock(DependencyObject obj)
    {
        return (Dock)obj.GetValue(GlyphDockProperty);
    }

    public static void SetGlyphDock(DependencyObject obj, Dock value)
    {
        obj.SetValue(GlyphDockProperty, value);
    }

    /// <summary>
    /// Transform for the glyph, such as a rotation or scale. It is null by default.
    /// </summary>
    public static readonly DependencyProperty GlyphTransformProperty =
        DependencyProperty.RegisterAttached("GlyphTransform", typeof(Transform), typeof(ButtonHelper), new PropertyMetadata(null));

    public static Transform GetGlyphTransform(DependencyObject obj)
    {
        return (Transform)obj.GetValue(GlyphTransformProperty);
    }

    public static void SetGlyphTransform(DependencyObject obj, Transform value)
    {
        obj.SetValue(GlyphTransformProperty, value);
    }

    /// <summary>
    /// DataTemplate for the indicator, which the IsIndicatorVisible flag is meant to accompany.
    /// </summary>
    public static readonly DependencyProperty IndicatorTemplateProperty =
        DependencyProperty.RegisterAttached("IndicatorTemplate", typeof(DataTemplate), typeof(ButtonHelper), new PropertyMetadata(null));

    /// <summary>
    /// As with the glyph template, the registration type guarantees the cast succeeds or yields
    /// null.
    /// </summary>
    public static object GetIndicatorTemplate(DependencyObject obj)
    {
        return (DataTemplate)obj.GetValue(IndicatorTemplateProperty);
    }

    public static void SetIndicatorTemplate(DependencyObject obj, DataTemplate value)
    {
        obj.SetValue(IndicatorTemplateProperty, value);
    }

    /// <summary>
    /// Whether the indicator is shown. It defaults to false.
    /// </summary>
    public static readonly DependencyProperty IsIndicatorVisibleProperty =
        DependencyProperty.RegisterAttached("IsIndicatorVisible", typeof(bool), typeof(ButtonHelper), new PropertyMetadata(false));

    /// <summary>
    /// Returns the boxed bool, which is false for any element where the value was never set.
    /// </summary>
    public static object GetIsIndicatorVisible(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsIndicatorVisibleProperty);
    }

    public static void SetIsIndicatorVisible(DependencyObject obj, bool value)
    {
        obj.SetValue(IsIndicatorVisibleProperty, value);
    }
}
