/*
 * Binds one flag of a flags enum to a bool. Convert tests the bound enum for the flag given as
 * parameter and keeps that enum. ConvertBack sets or clears the same flag on the kept value and
 * returns the result.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(Enum), typeof(bool), ParameterType = typeof(Enum))]
	public class FlagEnumToBoolConverter : IValueConverter
	{
		#region Fields ............................................................................

		/// <summary>
		/// Last enum seen by Convert. ConvertBack starts from it, so Convert must have run on this
		/// instance before ConvertBack.
		/// </summary>
		private Enum _target;

		#endregion

		#region IValueConverter interface .......................................................

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var enumParameter = parameter as Enum;
			_target = value as Enum;

			// A value that is not an Enum makes this null, and UnsetValue is returned.
			var result = _target?.HasFlag(enumParameter);
			if (!result.HasValue)
			{
				return DependencyProperty.UnsetValue;
			}

			return result.GetValueOrDefault();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			long targetValue = System.Convert.ToInt64(_target);
			long flagValue = System.Convert.ToInt64(parameter);

			if ((bool)value)
			{
				// With a stored value of 0b0101 and a flag of 0b0010, checking gives 0b0111 and
				// unchecking leaves 0b0101. The result takes the parameter's enum type.
				_target = (Enum)Enum.ToObject(parameter.GetType(), targetValue | flagValue);
			}
			else
			{
				_target = (Enum)Enum.ToObject(parameter.GetType(), targetValue & ~flagValue);
			}

			return _target;
		}

		#endregion
	}
}
