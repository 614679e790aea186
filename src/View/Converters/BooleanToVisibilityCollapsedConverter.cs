/*
 * Maps a bool to Visible or Collapsed for one-way bindings, and ConvertBack throws. A null or
 * non-bool value fails at the unboxing cast.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace EasyFirewall.View.Converters;

public class BooleanToVisibilityCollapsedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (bool)value ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
