/*
 * Adds a parameter to a bound number, using an increment of 1 when the parameter is missing or
 * unusable. Doubles and ints are added directly. A string is parsed into the numeric type the
 * target accepts, then passed through this same method again.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
	/// <summary>
	/// IncreaseNumberConverter
	/// Takes an integer and a parameter to increase the integer by.
	/// Includes parsing of string to integer or double values.
	/// Input types: int, doube, string
	/// </summary>
	[ValueConversion(typeof(int), typeof(int), ParameterType = typeof(int))]
	public class IncreaseNumberConverter : IValueConverter
	{
		#region Methods ...........................................................................

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double)
			{
				var doubleValue = (double)value;
				// Only a double or a parsable string counts as the increment here. An int
				// parameter such as 2 falls back to 1, so 3.0 becomes 4.0.
				var paramDouble = ObjectToDoubleDef(parameter, 1);

				return doubleValue + paramDouble;
			}

			if (value is int)
			{
				var intValue = (int)value;
				var paramInt = ObjectToIntDef(parameter, 1);

				return intValue + paramInt;
			}

			if (value is string)
			{
				// This check comes first, so an object or double target takes the double path: "5"
				// with parameter "2" gives 7.0. An unparsable string becomes 0, then 1 with the
				// default increment.
				if (targetType.IsAssignableFrom(typeof(double)))
				{
					return Convert(ObjectToDoubleDef(value, 0), targetType, parameter, culture);
				}

				if (targetType.IsAssignableFrom(typeof(int)))
				{
					return Convert(ObjectToIntDef(value, 0), targetType, parameter, culture);
				}
			}

			// Null, other types, and strings whose target accepts neither double nor int end here.
			throw new ArgumentException("Value must be either int or double or parseable as such");
		}

		private double ObjectToDoubleDef(object value, double defaultValue)
		{
			double ret;
			if (value is double)
			{
				return (double)value;
			}

			var valueAsString = value as string;
			// TryParse without a provider uses the current thread culture, not the culture
			// argument of Convert.
			if (valueAsString != null && double.TryParse(valueAsString, out ret))
			{
				return ret;
			}

			return defaultValue;
		}

		private int ObjectToIntDef(object value, int defaultValue)
		{
			int ret;
			if (value is int)
			{
				return (int)value;
			}

			var valueAsString = value as string;
			if (valueAsString != null && int.TryParse(valueAsString, out ret))
			{
				return ret;
			}

			return defaultValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
