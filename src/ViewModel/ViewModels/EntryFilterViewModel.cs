using System;
using System.ComponentModel;
using System.Windows;
using AbLanguage.Interface;

namespace EasyFirewall.ViewModel.ViewModels
{
    /// <summary>
    /// The view model for an entry filter in the UI.
    /// </summary>
    /// <typeparam name="TFilterType">The type of the filter enum.</typeparam>
    /// <typeparam name="TSubject">The type of the subject the filter can be applied to.</typeparam>
    public class EntryFilterViewModel<TFilterType, TSubject> : INotifyPropertyChanged where TFilterType : Enum
                                                                                      where TSubject : class
    {
        private readonly ILanguage _language;
        private readonly string _captionResKey;

        /// <summary>
        /// The caption to use to display this filter in the UI.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The type of this filter.
        /// </summary>
        public TFilterType FilterType { get; }

        /// <summary>
        /// The predicate that will determine whether a subject is to be included after filtering.
        /// </summary>
        public Predicate<TSubject> Predicate { get; }

        /// <summary>
        /// Called when a property was changed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Creates a new instance from the given arguments.
        /// </summary>
        /// <param name="filterType">The type of filter to create this view model off.</param>
        /// <param name="predicate">The predicate to use to filter subjects.</param>
        /// <param name="language">The current UI language.</param>
        public EntryFilterViewModel( TFilterType filterType, Predicate<TSubject> predicate, ILanguage language )
        {
            FilterType = filterType;
            Predicate  = predicate;

            _language        = language;
            // The resource key is the enum member's name appended to a fixed prefix, so renaming
            // an enum member needs a matching translation key.
            _captionResKey   = "EasyFirewall.Filters." + filterType;

            // The caption is set before the language subscription so it is never null, even if the
            // language never changes.
            ResetCaption();

            // The handler keeps this view model reachable through the language object for as long
            // as that object lives; nothing here unsubscribes.
            _language.LanguageChanged += args => ResetCaption();
        }

        public override string ToString()
        {
            return FilterType.ToString();
        }

        private void ResetCaption()
        {
            Caption = _language.GetTranslation( _captionResKey );

            // Raised on every reset, including from the constructor, where no handler can be
            // attached yet.
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( Caption ) ) );
        }
    }
}
