/*
 * Wraps delegates as a WPF value converter, so a conversion can be supplied inline. Both
 * directions use one handler signature: the incoming value is cast to TInput and the parameter to
 * TParameter before the handler is called. The shorter generic variants and the non-generic
 * variant only fix the remaining type arguments to object.
 */
using System;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    public class RelayConverter<TInput, TTarget, TParameter> : IValueConverter
    {
        #region Delegate ...........................................................................

        /// <summary>
        /// Serves both directions, so a back-conversion also receives a TInput and must return a
        /// TTarget.
        /// </summary>
        public delegate TTarget ConvertHandler(TInput input, Type targetType, TParameter parameter, System.Globalization.CultureInfo culture);

        #endregion

        #region Fields .............................................................................

        private readonly ConvertHandler _convert;

        private readonly ConvertHandler _convertBack;

        #endregion

        #region Constructor & Destructor ...........................................................

        /// <summary>
        /// convert is called by Convert. convertBack may stay null.
        /// </summary>
        public RelayConverter(ConvertHandler convert, ConvertHandler convertBack = null)

        {
            _convert = convert;
            _convertBack = convertBack;
        }

        #endregion

        #region IValueConverter interface .........................................................

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws for a value of another type, and for null when TInput is a
            // value type.
            return _convert((TInput)value, targetType, GetTypedParameterOrDefault(parameter, culture), culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a back handler the source receives default(TTarget), which is null for
            // reference types.
            return _convertBack == null ?
                default(TTarget) :
                _convertBack((TInput)value, targetType, GetTypedParameterOrDefault(parameter, culture), culture);
        }

        #endregion

        #region Utils ..............................................................................

        private TParameter GetTypedParameterOrDefault(object parameter, IFormatProvider provider)
        {
            // A null parameter fails this test and goes on to ChangeType.
            if (parameter is TParameter)
            {
                return (TParameter)parameter;
            }

            // ChangeType uses the binding culture as format provider, so with TParameter int the
            // string "5" gives 5. A null parameter yields null, turned into default, only when
            // TParameter is a reference type. Values that cannot be converted throw.
            return (TParameter)(System.Convert.ChangeType(parameter, typeof(TParameter), provider) ?? default(TParameter));
        }

        #endregion
    }

    /// <summary>
    /// With TParameter object, a non-null parameter passes the type test and reaches the handler
    /// unchanged.
    /// </summary>
    public class RelayConverter<TInput, TTarget> : RelayConverter<TInput, TTarget, object>
    {
        #region Constructor & Destructor ...........................................................

        public RelayConverter(ConvertHandler convert, ConvertHandler convertBack = null)
            : base(convert, convertBack) { }

        #endregion
    }

    public class RelayConverter<TInput> : RelayConverter<TInput, object, object>
    {
        #region Constructor & Destructor ...........................................................

        public RelayConverter(ConvertHandler convert, ConvertHandler convertBack = null)
            : base(convert, convertBack) { }

        #endregion
    }

    /// <summary>
    /// Value, result and parameter are all object, so only the handlers interpret them.
    /// </summary>
    public class RelayConverter : RelayConverter<object, object, object>
    {
        #region Constructor & Destructor ...........................................................

        public RelayConverter(ConvertHandler convert, ConvertHandler convertBack = null)
            : base(convert, convertBack) { }

        #endregion
    }
}
