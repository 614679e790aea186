using System;
using System.Windows.Data;
using System.Text.RegularExpressions;
using WindowsFirewallHelper.InternalHelpers;

namespace EasyFirewall.View.Converters
{
	/// <summary>
	/// PortsToStringConverter
	/// Converts a ushort input into a string with ',' as seperator and '-' as range operator.
	/// Input type: ushort
	/// </summary>
	[ValueConversion(typeof(ushort[]), typeof(string))]
	public class PortsToStringConverter : IValueConverter
	{
		#region Methods ...........................................................................

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value converts to null in both directions.
			if (value == null) return null;

			var pArray = value as ushort[];
			if (pArray != null)
			{
				try
				{
					return PortHelper.PortsToString(pArray);
				}
				catch // by default, WPF supresses all exceptions during binding
				{
					// DoNothing leaves the target unchanged when the port array cannot be
					// formatted.
					return Binding.DoNothing;
				}
			}

			// Non-null values of any other type throw.
			throw new ArgumentException("Value must be ushort[]");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) return null;

			var pStr = value as string;
			if (pStr != null)
			{
				try
				{
					// if there is , at the end of the string, do nothing.
					if (Regex.IsMatch(pStr, @"[,-]\s*$"))
					{
						return Binding.DoNothing;
					}
					return PortHelper.StringToPorts(pStr);
				}
				catch
				{
					return Binding.DoNothing;
				}
			}

			throw new ArgumentException("Value must be String");
		}

		#endregion
	}
}
