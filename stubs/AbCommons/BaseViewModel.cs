// Stand-in for the AbCommons library: a view model base with change notification and DataAnnotations validation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AbCommons.ViewModels
{
    /// <summary>Raises PropertyChanged and keeps the validation errors of its properties.</summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc/>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <inheritdoc/>
        public bool HasErrors => _errors.Count > 0;

        /// <inheritdoc/>
        public IEnumerable GetErrors(string propertyName)
        {
            return _errors.TryGetValue(propertyName ?? string.Empty, out var errors) ? errors : Enumerable.Empty<string>();
        }

        /// <summary>Validates every public property that has validation attributes.</summary>
        public void ValidateAll()
        {
            foreach (var property in GetType().GetProperties())
            {
                if (property.CanRead && property.IsDefined(typeof(ValidationAttribute), true))
                {
                    Validate(property.GetValue(this), property.Name);
                }
            }
        }

        /// <summary>Runs the validation attributes of <paramref name="propertyName"/> on <paramref name="value"/> and stores the errors.</summary>
        protected void Validate(object value, string propertyName)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            if (results.Count > 0)
            {
                _errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
            }
            else
            {
                _errors.Remove(propertyName);
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>Sets <paramref name="field"/> and raises PropertyChanged when the value differs; returns whether it did.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            InvokePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Like SetProperty, and on a change also raises PropertyChanged for each of <paramref name="dependents"/>.</summary>
        protected bool SetPropertyAndNotifyDependents<T>(ref T field, T value, string[] dependents, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, propertyName))
            {
                return false;
            }
            foreach (var dependent in dependents)
            {
                InvokePropertyChanged(dependent);
            }
            return true;
        }

        /// <summary>Raises PropertyChanged for <paramref name="propertyName"/>.</summary>
        protected void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
