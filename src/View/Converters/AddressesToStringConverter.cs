/*
 * Converts an IAddress array to text and back for two-way WPF bindings, handing both directions to
 * AddressHelper. If AddressHelper throws, the converter returns Binding.DoNothing, so the binding
 * keeps its current value. An input of the wrong type throws ArgumentException instead.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WindowsFirewallHelper;
using System.Text.RegularExpressions;
using WindowsFirewallHelper.InternalHelpers;

namespace EasyFirewall.View.Converters;

[ValueConversion(typeof(IAddress[]), typeof(string))]
public class AddressesToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null)
            return null;

        if (value is IAddress[] addresses)
        {
            try
            {
                return AddressHelper.AddressesToString(addresses);
            }
            catch
            {
                return Binding.DoNothing;
            }
        }
        else
        {
            throw new ArgumentException("Value must be IAddress[]");
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null)
            return null;

        if (value is string str)
        {
            try
            {
                return Regex.IsMatch(str, @"[,-]\s*$") ? Binding.DoNothing : AddressHelper.StringToAddresses(str);
            }
            catch
            {
                return Binding.DoNothing;
            }
        }
        else
        {
            throw new ArgumentException("Value must be String");
        }
    }
}
