/*
 * Ties an AnalysisResultFilter value to a predicate over analysis-result entries, handing both and
 * the language service unchanged to the generic base filter.
 */
using AbLanguage.Interface;
using EasyFirewall.Model.Enums;
using System;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class AnalysisResultFilterViewModel : EntryFilterViewModel<AnalysisResultFilter, AnalysisResultEntryViewModel>
    {
        public AnalysisResultFilterViewModel(AnalysisResultFilter filterType, Predicate<AnalysisResultEntryViewModel> predicate, ILanguage language)
            : base(filterType, predicate, language)
        {
        }
    }
}
